using System;
using System.Collections;
using log4net;

namespace CaltaLia.NET
{
    /// <summary>
    /// A special list capable of managing prepared instances of PelteLinObject. Even the subclasses prepared on runtime.
    /// </summary>
	public class PelteLinObjects : ArrayList
	{
		/// <summary>
		/// -1 means not set, so Listsize reports Count.
		/// </summary>
		private int listsize = -1;
		private string sSortfield = "";
		private bool bSortAscending = true;
		private string partQuery = "";
		private string countQuery = "";
		/// <summary>
		/// -1 means the count statement has not been run yet for the current part statement.
		/// </summary>
		private int totalAtParts = -1;

		/// <summary>
		/// Object name.
		/// (must be a subclass of PelteLinObject)
		/// </summary>
		public string sObjectname;
		/// <summary>
		/// When set, this takes precedence over sObjectname in every read.
		/// </summary>
		public Type tObjectname;
		/// <summary>
		/// Field defintions for objects in sObj and as template for new objects.
		/// </summary>
		private SWDataFieldDefs fFieldDefs;
		/// <summary>
		/// Timestamp of reading.
		/// </summary>
		private DateTime fTSread;
		/// <summary>
		/// Timestamp of refresh read.
		/// </summary>
		private DateTime fTSrefresh;
		/// <summary>
		/// Timestamp of last storing to database.
		/// </summary>
		private DateTime fTSstored;
		/// <summary>
		/// Reference to parent object, maybe null.
		/// </summary>
		private PelteLinObject fParentObj;
		/// <summary>
		/// used SQL-statement.
		/// </summary>
		private string fSQL;
		/// <summary>
		/// Number of objects deleted with last storeing.
		/// </summary>
		private int lastdel;
		/// <summary>
		/// Number of objects inserted with last storeing.
		/// </summary>
		private int lastins;
		/// <summary>
		/// Number of objects updated with last storeing.
		/// </summary>
		private int lastupd;
		/// <summary>
		/// start position for multiple pages of data
		/// </summary>
		private int listpos;
		/// <summary>
		/// length for multiple pages of data, that means: page length for listview
		/// </summary>
		private int listlen;
		/// <summary>
		/// for use of selection objects
		/// </summary>
		private bool fUseSelection;

        /// <summary>
        /// small logging-object.
        /// </summary>
        private static ILog log =
			LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="theObjectname"> Object name of objects to be handled in collection (is a subclass of PelteLinObject )</param>
		public PelteLinObjects(string theObjectname)
		{
			InitBlock();
			// Only sObjectname is set, so reads resolve the type from this name.
			this.sObjectname = theObjectname;
			this.fFieldDefs = new SWDataFieldDefs();
			this.fTSread = new DateTime(0);
			this.fTSrefresh = new DateTime(0);
			this.fTSstored = new DateTime(0);
			this.fSQL = "";
			this.fParentObj = null;
			this.fUseSelection = false;
		}

		/// <summary>
		/// Only tObjectname is set, and sObjectname stays null.
		/// </summary>
		public PelteLinObjects(Type theObjectname)
		{
			InitBlock();
			this.tObjectname = theObjectname;
			this.fFieldDefs = new SWDataFieldDefs();
			this.fTSread = new DateTime(0);
			this.fTSrefresh = new DateTime(0);
			this.fTSstored = new DateTime(0);
			this.fSQL = "";
			this.fParentObj = null;
			this.fUseSelection = false;
		}

		private void InitBlock()
		{
		}

		/// <summary>
		/// part statement to reread next or prev parts (have to be set only at the start).
		/// </summary>
		public virtual string PartQuery
		{
			get { return this.partQuery; }
			set
			{
				log.Debug("called PelteLinObjects.setPartQuery('" + value + "')...");
				// A new part statement drops the cached total, so the next getTotalRecords runs
				// the count statement again.
				this.totalAtParts = -1;
				this.partQuery = value;
			}
		}

		/// <summary>
		/// count statement to get # of all records (have to be set only at the start).
		/// </summary>
		public virtual string CountQuery
		{
			get { return this.countQuery; }
			set
			{
				log.Debug("called PelteLinObjects.setCountQuery('" + value + "')...");
				// This setter does not reset the cached total. Changing only the count statement
				// keeps a total already read by getTotalRecords.
				this.countQuery = value;
			}
		}

		/// <summary>
		/// Create a new object of a type that is not defined on compiletime but on runtime. CaltaLia also
		/// handles and extends such objects to receive automatically all db-related functions.
		/// </summary>
		/// <param name="classType">the type of the new object.</param>
		/// <returns>the new object</returns>
		public object CreateNewInstance(Type classType)
		{
			object theObject = null;
			Type[] ctorArgsTypes = new Type[0];
			object[] ctorArgsValues = new object[0];

			System.Reflection.ConstructorInfo[] c = null;
			c = classType.GetConstructors();
			// GetConstructors returns public instance constructors only. A type with none throws
			// here.
			if (c.Length == 0) throw new System.UnauthorizedAccessException();
			for (int cNr = 0; cNr < c.Length; cNr++)
			{
				if (c[cNr].GetParameters().Length == 0)
				{
					theObject = classType.GetConstructor(ctorArgsTypes).Invoke(ctorArgsValues);
					break;
				}
				else
				{
					// This is reached only when no public constructor is parameterless. The type
					// therefore needs a public parameterless constructor.
					if (cNr == c.Length - 1) throw new System.MethodAccessException();
				}
			}

			// This is never null when the method returns normally.
			return theObject;
		}

		/// <summary>
		/// Getter for instance of SWDataFieldDefs that describes the object.
		/// </summary>
		public virtual SWDataFieldDefs FieldDefs
		{
			get
			{
				return this.fFieldDefs;
			}
		}

        /// <summary>
        /// Max entries to read. <= 0: count of ArrayList.<br>
        /// Used for paging....
        /// </summary>
        public virtual int Listsize
        {
            get
            {
                int ret;
                // Only a negative value falls back to Count. A stored 0 is returned as 0.
                if (this.listsize >= 0)
                {
                    ret = this.listsize;
                }
                else
                {
                    ret = this.Count;
                }
                return ret;
            }

            set
            {
                this.listsize = value;
            }
        }

        /// <summary>
        /// start position for multiple pages of data.
        /// </summary>
        public virtual int Listpos
        {
            get
            {
                return this.listpos;
            }

            set
            {
                log.Debug("called PelteLinObjects.setListpos(" + value + ")...");
                this.listpos = value;
            }
        }

        /// <summary>
        /// length for multiple pages of data, that means: page length for listview
        /// </summary>
        public virtual int Listlen
        {
            get
            {
                return this.listlen;
            }

            set
            {
                log.Debug("called PelteLinObjects.setListlen(" + value + ")...");
                this.listlen = value;
            }
        }

        public virtual string Sortfield
        {
            get
            {
                return this.sSortfield;
            }

            set
            {
                this.sSortfield = value;
            }
        }

        public virtual bool SortAscending
        {
            get
            {
                return this.bSortAscending;
            }

            set
            {
                this.bSortAscending = value;
            }
        }

        public virtual int ListposPageStart
        {
            get
            {
                int ret;
                // This is a 1-based display start clamped to Count. Example: listpos 0 with Count
                // 25 gives 1, and listpos 30 gives 25.
                if (this.listpos + 1 < this.Count)
                {
                    ret = this.listpos + 1;
                }
                else
                {
                    ret = this.Count;
                }
                log.Debug("leaving PelteLinObjects.getListposPageStart() returning " + ret);
                return ret;
            }
        }

        public virtual int ListposPageEnd
        {
            get
            {
                int ret;
                // Example: listpos 20, listlen 10 and Count 25 give 25.
                if (this.listpos + this.listlen < this.Count)
                {
                    ret = this.listpos + this.listlen;
                }
                else
                {
                    ret = this.Count;
                }
                log.Debug("leaving PelteLinObjects.getListposPageEnd() returning " + ret);
                return ret;
            }
        }

        public virtual bool EndReached
        {
            get
            {
                // This is also true for an empty list.
                bool ret = (this.ListposPageEnd == this.Count);
                log.Debug("leaving PelteLinObjects.isEndReached() returning " + ret);
                return ret;
            }
        }

        public virtual bool AtStart
        {
            get
            {
                bool ret = (this.listpos == 0);
                log.Debug("leaving PelteLinObjects.isAtStart() returning " + ret);
                return ret;
            }
        }

        public virtual bool AtStartPart
        {
            get
            {
                // This is the same test as AtStart.
                bool ret = (this.listpos == 0);
                log.Debug("leaving PelteLinObjects.isAtStartPart() returning " + ret);
                return ret;
            }
        }

        /// <summary>
        /// gives maximum index of the read objects
        /// </summary>
        /// <returns>the maximum index</returns>
        public virtual int MaxIdx
        {
            get
            {
                int mIdx = -1;
                // This returns -1 for an empty list. Objects in U or D are included.
                for (int i = 0; i < this.Count; i++)
                {
                    if (((PelteLinObject)this[i]).Index > mIdx) mIdx = ((PelteLinObject)this[i]).Index;
                }
                return mIdx;
            }
        }

        /// <summary>
        /// Gives number of objects deleted with last storeInDB().
        /// </summary>
        public virtual int LastDel
        {
            get
            {
                return this.lastdel;
            }
        }

        /// <summary>
        /// Gives number of objects inserted with last storeInDB().
        /// </summary>
        public virtual int LastIns
        {
            get
            {
                return this.lastins;
            }
        }

        /// <summary>
        /// Gives number of objects updated with last storeInDB().
        /// </summary>
        public virtual int LastUpd
        {
            get
            {
                return this.lastupd;
            }
        }

        /// <summary>
        /// Gives total number of last stored objects.
        /// </summary>
        public virtual int LastModified
        {
            get
            {
                return this.lastdel + this.lastins + this.lastupd;
            }
        }

        /// <summary>
        /// Gives number of existing and nondeleted objects in collection.
        /// </summary>
        public virtual int RealSize
        {
            get
            {
                int ret = 0;
                for (int i = 0; i < this.Count; i++)
                {
                    PelteLinObject obj = (PelteLinObject)this[i];
                    // Objects in state U or D are not counted.
                    if (obj.State != PelteLinObject.U && obj.State != PelteLinObject.D)
                    {
                        ret++;
                    }
                }
                log.Debug("leaving PelteLinObjects.getRealSize() returning " + ret);
                return ret;
            }
        }

        /// <summary>
        /// Reads collection of PelteLinObjects from SQL-Statement.<br>
        /// Creates appropriate instances of PelteLinObject
        /// and adds new objects into ArrayList.

        /// </summary>
        /// <param name="dbp">Database connection properties.</param>
        /// <param name="sDoSQL">SQL statement to execute.</param>
        /// <returns>success</returns>
        public virtual bool readCollFromDB(SJDBProperty dbp, string sDoSQL)
        {
            return this.readCollFromDB(dbp, sDoSQL, -1);
        }
        /// <summary>
        /// Reads collection of PelteLinObjects from SQL-Statement.<br>
        /// Creates appropriate instances of PelteLinObject
        /// and adds new objects into ArrayList.

        /// </summary>
        /// <param name="dbp">Database connection properties.</param>
        /// <param name="sDoSQL">SQL statement to execute.</param>
        /// <param name="commandTimeout">Timeout in seconds</param>
        /// <returns>success</returns>
        public virtual bool readCollFromDB(SJDBProperty dbp, string sDoSQL, int commandTimeout)
        {
            log.Debug("called PelteLinObjects.readCollFromDB('" + sDoSQL + "')...");
            bool ret = false;
            if (dbp == null)
            {
                log.Error(" readCollFromDB() dbp is null!");
            }
            //precondition: empty list
            this.Clear();
            SJQuery sjQuery = dbp.SJQuery;
            if (sjQuery == null)
            {
                log.Error(" readCollFromDB() SJQuery is null!");
            }
            try
            {
                this.fSQL = sDoSQL;
                sjQuery.SQL = this.fSQL;
                // A negative timeout keeps the statement's default.
                if (commandTimeout >= 0) sjQuery.Statement.CommandTimeout = commandTimeout;
                sjQuery.open();
                bool dataError = false;
                while (sjQuery.ResultSet.Read())
                {
                    Type type;
                    // tObjectname takes precedence. sObjectname is resolved with Type.GetType,
                    // which without an assembly-qualified name searches only the calling assembly
                    // and mscorlib. With true, an unknown name throws and the catch returns false.
                    if(this.tObjectname != null)
                    {
                        type = this.tObjectname;
                    } else
                    {
                        type = Type.GetType(this.sObjectname, true);
                    }
                    PelteLinObject obj = (PelteLinObject)this.CreateNewInstance(type);
                    // Index is the list position at the time of adding, so a fresh read numbers
                    // the objects 0 to n-1.
                    obj.initObject(this, this.Count);

                    // A record that fails to read is still added. Only the return value reports
                    // the failure.
                    if (!obj.readFromRecord(dbp, sjQuery.ResultSet))
                    {
                        dataError = true;
                    }
                    this.Add(obj);
                }
                if (log.IsDebugEnabled)
                    log.Debug(" readCollFromDB() has read " + Convert.ToString(this.Count) + " objects.");
                this.fTSread = DateTime.Now;
                // A zero timestamp means nothing has been stored since this read.
                this.fTSstored = new DateTime(0);
                ret = !dataError;
            }
            catch (Exception e)
            {
                log.Error("Error in PelteLinObjects::readCollFromDB: " + e.Message, e);
                if (sjQuery != null)
                {
                    log.Error(" used statement: '" + sjQuery.SQL + "'");
                }
                ret = false;
            }
            if (sjQuery != null)
            {
                // setFree runs after both success and failure.
                sjQuery.setFree();
            }
            return ret;
        }

        /// <summary>
        /// get the total records number for a partQuery
        /// This method uses the countQuery and a count-field "anz"
        /// </summary>
        /// <param name="dbp">Database connection properties.</param>
        /// <returns>number of records on totalAtParts attribute</returns>
        public virtual int getTotalRecords(SJDBProperty dbp)
        {
            // The total is counted once and cached. -1 means not yet counted.
            if (this.totalAtParts < 0)
            {
                if (this.countQuery != null && !"".Equals(this.countQuery))
                {
                    try
                    {
                        // The count statement must return its number in a column named "anz".
                        this.totalAtParts = dbp.getInt(this.countQuery, "anz");
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error in PelteLinObjects::getTotalRecords: " + ex.Message, ex);
                        // A failed or missing count caches 0. It stays until PartQuery is set
                        // again.
                        this.totalAtParts = 0;
                    }
                }
                else
                {
                    log.Warn("  getTotalRecords has no countQuery");
                    this.totalAtParts = 0; //Kein funktionierendes SQL
                }
            }
            log.Debug("leaving PelteLinObjects.getTotalRecords() returning " + this.totalAtParts);
            return this.totalAtParts;
        }

        /// <summary>
        /// Seitenweise lesen nicht aus PartQuery, sondern aus beliebiger Tabelle mit order und where-Bedingung
        /// </summary>
        /// <param name="dbp">Database connection properties.</param>
        /// <param name="pos">Anfang der gelesenen Datenmenge.</param>
        /// <param name="cnt">Anzahl Datensätze die pro Seite gelesen werden.</param>
        /// <param name="tablename">Tabelle, aus der gelesen wird.</param>
        /// <param name="order">Sortierung.</param>
        /// <param name="where_with_where">where-Bedingung inklusive "where".</param>
        /// <returns>success</returns>
        public virtual bool readPagingFromDB(SJDBProperty dbp, int pos, int cnt, string tablename, string order, string where_with_where)
        {
            log.Debug("called PelteLinObjects.readPagingFromDB(pos=" + pos + ", cnt=" + cnt + ", tablename=" + tablename + ", order=" + order + ", where=" + where_with_where + "...");
            int lPos = pos;
            bool ret = false;
            // pos 0 and pos 1 both read from the first row.
            if (lPos == 0) lPos = 1;
            //precondition: empty list
            this.Clear();
            SJQuery sjQuery = dbp.SJQuery;
            if (sjQuery == null)
            {
                log.Error(" readPagingFromDB() SJQuery is null!");
            }
            try
            {
                // pos is 1-based, while the LIMIT offset is 0-based. Example: pos 21, cnt 20 gives
                // "LIMIT 20, 20". order must not be empty because ORDER BY is always emitted.
                // where_with_where is either empty or begins with the WHERE keyword.
                this.fSQL = "SELECT * FROM " + tablename + " " + where_with_where + " ORDER BY " + order + " LIMIT " + (lPos - 1) + ", " + cnt;

                sjQuery.SQL = this.fSQL;
                sjQuery.open();
                if (log.IsDebugEnabled)
                    log.Debug(" readPagingFromDB() query open: '" + fSQL + "'");
                bool dataError = false;
                while (sjQuery.ResultSet.Read())
                {
                    Type type;
                    if (this.tObjectname != null)
                    {
                        type = this.tObjectname;
                    }
                    else
                    {
                        type = Type.GetType(this.sObjectname, true);
                    }
                    PelteLinObject obj = (PelteLinObject)this.CreateNewInstance(type);
                    obj.initObject(this, this.Count);

                    if (!obj.readFromRecord(dbp, sjQuery.ResultSet))
                    {
                        dataError = true;
                    }
                    this.Add(obj);
                }
                if (log.IsDebugEnabled)
                    log.Debug(" readPagingFromDB() has read " + Convert.ToString(this.Count) + " objects.");
                this.fTSread = DateTime.Now;
                this.fTSstored = new DateTime(0);
                ret = !dataError;
            }
            catch (Exception e)
            {
                log.Error("Error in PelteLinObjects::readPagingFromDB: " + e.Message, e);
                if (sjQuery != null)
                {
                    log.Error(" used statement: '" + sjQuery.SQL + "'");
                }
                ret = false;
            }
            if (sjQuery != null)
            {
                sjQuery.setFree();
            }
            return ret;
        }


        /// <summary>
        /// Create a page for a collection using partQuery attribute<br>
        /// Reads a page of collection of PelteLinObjects from SQL-Statement.<br>
        /// for that the global partQuery and the parameters for start position and number of records are used.<br>
        /// Creates appropriate instances of PelteLinObject
        /// and adds new objects into ArrayList.
        /// </summary>
        /// <param name="dbp">Database connection properties.</param>
        /// <param name="pos">Anfang der gelesenen Datenmenge.</param>
        /// <param name="cnt">Anzahl Datensätze die pro Seite gelesen werden.</param>
        /// <returns>success</returns>
        public virtual bool readPartFromDB(SJDBProperty dbp, int pos, int cnt)
        {
            log.Debug("called PelteLinObjects.readPartFromDB(pos=" + pos + ", cnt=" + cnt + ")...");
            int lPos = pos;
            bool ret = false;
            if (lPos == 0) lPos = 1;
            //precondition: empty list
            this.Clear();
            SJQuery sjQuery = dbp.SJQuery;
            if (sjQuery == null)
            {
                log.Error(" readPartFromDB() SJQuery is null!");
            }
            try
            {
                // An empty part statement throws into the catch below, so the method returns
                // false.
                if ("".Equals(this.partQuery))
                {
                    throw new PelteLinException("readPartFromDB: no query set.");
                }
                // partQuery must not carry its own limit clause, because one is appended. Example:
                // pos 11, cnt 10 appends " limit 10, 10".
                this.fSQL = this.partQuery + " limit " + (lPos - 1) + ", " + cnt;

                sjQuery.SQL = this.fSQL;
                sjQuery.open();
                if (log.IsDebugEnabled)
                    log.Debug(" readPartFromDB() query open: '" + fSQL + "'");
                bool dataError = false;
                while (sjQuery.ResultSet.Read())
                {
                    Type type;
                    if (this.tObjectname != null)
                    {
                        type = this.tObjectname;
                    }
                    else
                    {
                        type = Type.GetType(this.sObjectname);
                    }
                    PelteLinObject obj = (PelteLinObject) this.CreateNewInstance(type);
                    obj.initObject(this, this.Count);

                    if (!obj.readFromRecord(dbp, sjQuery.ResultSet))
                    {
                        dataError = true;
                    }
                    this.Add(obj);
                }
                if (log.IsDebugEnabled)
                    log.Debug(" readPartFromDB() has read " + Convert.ToString(this.Count) + " objects.");
                this.fTSread = DateTime.Now;
                this.fTSstored = new DateTime(0);
                ret = !dataError;
            }
            catch (Exception e)
            {
                log.Error("Error in PelteLinObjects::readPartFromDB: " + e.Message, e);
                if (sjQuery != null)
                {
                    log.Error(" used statement: '" + sjQuery.SQL + "'");
                }
                ret = false;
            }
            if (sjQuery != null)
            {
                sjQuery.setFree();
            }
            return ret;
        }

        /// <summary>
        /// Read the first page of the collection using the given part- and count-statements
        /// </summary>
        /// <param name="dbp">database pool</param>
        /// <param name="partQry">partquery</param>
        /// <param name="countQry">countquery</param>
        /// <returns>Erfolg</returns>
        public virtual bool readCollFromDBasPart(SJDBProperty dbp, string partQry, string countQry)
        {
            log.Debug("called PelteLinObjects.readCollFromDBasPart('" + partQry + "', '" + countQry + "')...");
            this.PartQuery = partQry;
            this.CountQuery = countQry;
            // listpos 0 becomes pos 1 in readPartFromDB, which is offset 0.
            this.listpos = 0;
            // listlen is the page size here. At its default of 0 the statement becomes "limit 0,
            // 0" and reads no row, so Listlen has to be set before calling this.
            return this.readPartFromDB(dbp, this.listpos, this.listlen);
        }

        /// <summary>
        /// Liefert erste Objekt mit gewünschter ID.
        /// </summary>
        /// <param name="sID">ID nach der gesucht werden soll.</param>
        /// <returns>Das gefundene Objekt, null wenn nicht gefunden.</returns>
        public virtual PelteLinObject findObjectByID(string sID)
        {
            log.Debug("called PelteLinObjects.findObjectByID('" + sID + "')...");
            PelteLinObject ret = null;
            for (int i = 0; i < this.Count; i++)
            {
                // Objects in state U or D are skipped.
                if (((PelteLinObject)this[i]).State != PelteLinObject.U &&
                    ((PelteLinObject)this[i]).State != PelteLinObject.D &&
                    ((PelteLinObject)this[i]).Fields.ID.Equals(sID))
                {
                    ret = (PelteLinObject)this[i];
                    break;
                }
            }
            if (log.IsDebugEnabled)
            {
                if (ret == null)
                {
                    log.Debug("PelteLinObjects.findObjectByID found none.");
                }
                else
                {
                    log.Debug("PelteLinObjects.findObjectByID found an object.");
                }
            }
            return ret;
        }

        /// <summary>
        /// Liefert erste Objekt.
        /// </summary>
        /// <param name="obj">Objekt nach dem gesucht werden soll bzw. entfernt werden soll.</param>
        /// <returns>Das gefundene Objekt, null wenn nicht gefunden.</returns>
        public virtual PelteLinObject findObject(PelteLinObject obj)
        {
            PelteLinObject ret = null;
            for (int i = 0; i < this.Count; i++)
            {
                // The match is by reference identity and includes objects in U or D.
                if (this[i] == obj)
                {
                    ret = (PelteLinObject)this[i];
                    break;
                }
            }
            if (log.IsDebugEnabled)
            {
                if (ret == null)
                {
                    log.Debug("PelteLinObjects.findObject found none.");
                }
                else
                {
                    log.Debug("PelteLinObjects.findObject found an object.");
                }
            }
            return ret;
        }

        /// <summary>
        /// Liefert erste Objekt mit gewünschten Feldwert.
        /// </summary>
        /// <param name="sField">Feldname nach dem gesucht werden soll, bspw. ID.</param>
        /// <param name="sVal">Wert nach der gesucht werden soll, bspw. eine ID-Nummer.</param>
        /// <returns>Das gefundene Objekt, null wenn nicht gefunden.</returns>
        public virtual PelteLinObject findObjectByVal(string sField, string sVal)
        {
            PelteLinObject ret = null;
            for (int i = 0; i < this.Count; i++)
            {
                if (((PelteLinObject)this[i]).State != PelteLinObject.U &&
                    ((PelteLinObject)this[i]).State != PelteLinObject.D &&
                    ((PelteLinObject)this[i]).getFieldByName(sField).AsString.Equals(sVal))
                {
                    ret = (PelteLinObject)this[i];
                    break;
                }
            }
            if (log.IsDebugEnabled && ret == null)
            {
                log.Debug("No object found by looking for " + sField + " with '" + sVal + "'");
            }
            return ret;
        }

        /// <summary>
        /// Liefert erste Objekt mit gewünschostem Index.
        /// </summary>
        /// <param name="idx">Index nach dem gesucht werden soll.</param>
        /// <returns>Das gefundene Objekt, null wenn nicht gefunden.</returns>
        public virtual PelteLinObject findObjectByIndex(int idx)
        {
            log.Debug("called PelteLinObjects.findObjectByIndex(" + idx + ")...");
            PelteLinObject ret = null;
            for (int i = 0; i < this.Count; i++)
            {
                if (((PelteLinObject)this[i]).State != PelteLinObject.U &&
                    ((PelteLinObject)this[i]).State != PelteLinObject.D &&
                    ((PelteLinObject)this[i]).Index == idx)
                {
                    ret = (PelteLinObject)this[i];
                    break;
                }
            }
            if (log.IsDebugEnabled)
            {
                if (ret == null)
                {
                    log.Debug("PelteLinObjects.findObjectByIndex found none.");
                }
                else
                {
                    log.Debug("PelteLinObjects.findObjectByIndex found an object.");
                }
            }
            return ret;
        }

        /// <summary>
        /// Liefert erste Objekt mit Index idx bzw. letzten Objekt davor.
        /// </summary>
        /// <param name="idx">Index nach dem gesucht werden soll.</param>
        /// <returns>Das gefundene Objekt, null wenn nicht gefunden.</returns>
        public virtual PelteLinObject findObjectByIndexNext(int idx)
        {
            log.Debug("called PelteLinObjects.findObjectByIndexNext(" + idx + ")...");
            PelteLinObject ret = null;
            for (int i = 0; i < this.Count; i++)
            {
                if (((PelteLinObject)this[i]).State != PelteLinObject.U &&
                    ((PelteLinObject)this[i]).State != PelteLinObject.D &&
                    ((PelteLinObject)this[i]).Index > idx)
                {
                    // This takes the first live object in list order with a greater Index, not
                    // necessarily the smallest greater one. Example: live indexes 5, 2, 7 with idx
                    // 1 give 5.
                    ret = (PelteLinObject)this[i];
                    break;
                }
            }
            if (ret == null)
            {
                // The downward search starts at idx - 1, so idx itself is never returned. Example:
                // live indexes 0, 1 and 3 with idx 3 give object 1.
                for (int i = idx - 1; i >= 0; i--)
                {
                    PelteLinObject obj = findObjectByIndex(i);
                    if (obj != null)
                    {
                        ret = obj;
                        break;
                    }
                }
            }
            if (log.IsDebugEnabled)
            {
                if (ret == null)
                {
                    log.Debug("PelteLinObjects.findObjectByIndexNext found none.");
                }
                else
                {
                    log.Debug("PelteLinObjects.findObjectByIndexNext found an object.");
                }
            }
            return ret;
        }

        public virtual bool storeCollInDB(SJDBProperty dbp)
        {
            bool ret = true;
            // The counters start at zero for each store. addDel, addIns and addUpd raise them, and
            // LastModified sums them.
            lastdel = 0;
            lastins = 0;
            lastupd = 0;
            try
            {
                if (log.IsDebugEnabled)
                    log.Debug("StoreCollInDB: now storing necessary items out of " + Convert.ToString(this.Count));
                for (int i = 0; i < this.Count; i++)
                {
                    // Because of the &&, once one object fails, storeInRecord is not called for
                    // any later object and the method returns false.
                    ret = ret && ((PelteLinObject)this[i]).storeInRecord(dbp);
                }
                // The timestamp and removeDeleted run even when ret is false, so objects already
                // in state U leave the list either way.
                this.fTSstored = DateTime.Now;
                if (log.IsDebugEnabled) log.Debug($" Results --> out of {Count}: inserted={lastins}, updated={lastupd}, deleted={lastdel}");
                this.removeDeleted();
            }
            catch (Exception e)
            {
                log.Error("Error in PelteLinObjects.storeCollInDB.", e);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Prüft ob Objekt in Collection ist und nicht bereits gelöscht ist.
        /// </summary>
        /// <param name="obj">Objekt das untersucht wird.</param>
        /// <returns>true, wenn Objekt in Collection ist und nicht bereits gelöscht ist.</returns>
        public virtual bool isInCollAndNotDeleted(PelteLinObject obj)
        {
            bool ret = false;
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i] == obj)
                {
                    if (((PelteLinObject)this[i]).State == PelteLinObject.U ||
                            ((PelteLinObject)this[i]).State == PelteLinObject.D)
                    {
                        //ist in der Collection, aber bereits gelöscht - durchfallen lassen ret=false
                    }
                    else
                    {
                        ret = true;
                    }
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Löscht einen Records.<br>
        /// Ist das Object noch nicht in Datenbank gespeichert worden
        /// so reicht ein aus dem ArrayList nehmen, ansonsten Markierung auf delete
        /// und ein Abspeichern in Datenbank.
        /// </summary>
        /// <param name="obj">Zu löschender PelteLinObject.</param>
        /// <param name="dbp">Database connection properties.</param>
        /// <returns>Erfolg.</returns>
        public virtual bool deleteObject(SJDBProperty dbp, PelteLinObject obj)
        {
            bool ret = true;
            try
            {
                // A null obj throws here, is caught below and returns false.
                switch (obj.State)
                {
                    case PelteLinObject.I:
                        // Objekt ist neu, direkt aus Collection rauswerfen
                        log.Debug("Object to delete is new...");
                        this.Remove(obj);
                        break;
                    case PelteLinObject.G:
                        obj.State = PelteLinObject.D;
                        // Storing writes the whole collection, so pending changes of all other
                        // objects are stored along with this deletion.
                        if (!this.storeCollInDB(dbp))
                        {
                            log.Error("Saving data after deletion failed.");
                            ret = false;
                        }
                        else if (obj.State == PelteLinObject.U)
                        {
                            // storeCollInDB has already dropped objects in state U through
                            // removeDeleted. ArrayList.Remove of an absent item does nothing.
                            log.Debug("Remove deleted object from collection...");
                            this.Remove(obj);
                        }
                        break;
                    // Already deleted objects leave the method returning true without storing.
                    case PelteLinObject.D:
                    case PelteLinObject.U:
                        // already deleted!
                        log.Info("Object already deleted...");
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                log.Error("Error in PelteLinObjects::deleteObject.", e);
                ret = false;
            }
            log.Debug("leaving PelteLinObjects.deleteObject() returning " + ret);
            return ret;
        }

        /// <summary>
        /// Remove all objects that are marked as to deleted.
        /// </summary>
        public virtual void removeDeleted()
        {
            int i = 0;
            while (i < this.Count)
            {
                if (((PelteLinObject)this[i]).State == PelteLinObject.U)
                {
                    // The index advances only when nothing is removed, because RemoveAt shifts the
                    // later items down by one.
                    this.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// small method to integrate a value in a field of every member
        /// of the collection.
        /// </summary>
        /// <param name="sFieldname">field to be integrated.</param>
        /// <param name="sVal">value to occur at all record's field.</param>
        public virtual void integrateToFamily(string sFieldname, string sVal)
        {
            log.Debug("called PelteLinObjects.integrateToFamily(field='" + sFieldname + "', value='" + sVal + "')...");
            for (int i = 0; i < this.Count; i++)
            {
                // Only differing values are rewritten and flagged as changed. State is not
                // checked, so deleted objects are touched too.
                if (!((PelteLinObject)this[i]).getFieldByName(sFieldname).AsString.Equals(sVal))
                {
                    ((PelteLinObject)this[i]).getFieldByName(sFieldname).putAsString(sVal);
                    ((PelteLinObject)this[i]).setChanged(true);
                }
            }
        }

        /// <summary>
        /// small method to integrate a value in field1 of every member
        /// of the collection where field2 already contains a fixed value also.
        /// </summary>
        /// <param name="sFieldname1">field1 to be integrated.</param>
        /// <param name="sVal1">field1 value to occur at every record's field.</param>
        /// <param name="sFieldname2">field2 to be chacked to contain certain value.</param>
        /// <param name="sVal2">field2 value to ve sure it's equal for every record processed.</param>
        public virtual void integrateToFamily(string sFieldname1, string sVal1, string sFieldname2, string sVal2)
        {
            log.Debug("called PelteLinObjects.integrateToFamily(field1='" + sFieldname1 + "', value1='" + sVal1 + "', field2='" + sFieldname2 + "', value2='" + sVal2 + "')...");
            for (int i = 0; i < this.Count; i++)
            {
                // Only records whose field2 already equals sVal2 are changed.
                if (!((PelteLinObject)this[i]).getFieldByName(sFieldname1).AsString.Equals(sVal1) &&
                    ((PelteLinObject)this[i]).getFieldByName(sFieldname2).AsString.Equals(sVal2))
                {
                    ((PelteLinObject)this[i]).getFieldByName(sFieldname1).putAsString(sVal1);
                    ((PelteLinObject)this[i]).getFieldByName(sFieldname2).putAsString(sVal2);
                    ((PelteLinObject)this[i]).setChanged(true);
                }
            }
        }

        /// <summary>
        /// alle Elemente auswählen 
        /// </summary>
        public virtual void selectAll()
        {
            log.Debug("called PelteLinObjects.selectAll()...");
            for (int i = 0; i < this.Count; i++)
            {
                ((PelteLinObject)this[i]).Selected = true;
            }
        }

        /// <summary>
        /// alle Elemente abwählen 
        /// </summary>
        public virtual void unselectAll()
        {
            log.Debug("called PelteLinObjects.unselectAll()...");
            for (int i = 0; i < this.Count; i++)
            {
                ((PelteLinObject)this[i]).Selected = false;
            }
        }

        /// <summary>
        /// the record start position of the current page related to the total count
        /// </summary>
        /// <param name="dbp"></param>
        /// <returns>position</returns>
        public virtual int getListposPageStartPart(SJDBProperty dbp)
        {
            int ret;
            // The first call may run the count statement. Later calls use the cached total.
            if (this.listpos + 1 < this.getTotalRecords(dbp))
            {
                ret = this.listpos + 1;
            }
            else
            {
                ret = this.getTotalRecords(dbp);
            }
            log.Debug("leaving PelteLinObjects.getListposPageStartPart() returning " + ret);
            return ret;
        }

        /// <summary>
        /// the record end position of the current page related to the total count
        /// </summary>
        /// <param name="dbp"></param>
        /// <returns>position</returns>
        public virtual int getListposPageEndPart(SJDBProperty dbp)
        {
            int ret;
            if (this.listpos + this.listlen < this.getTotalRecords(dbp))
            {
                ret = this.listpos + this.listlen;
            }
            else
            {
                ret = this.getTotalRecords(dbp);
            }
            log.Debug("leaving PelteLinObjects.getListposPageEndPart() returning " + ret);
            return ret;
        }

        /// <summary>
        /// test if the list of records has all records
        /// identified by total = last record 
        /// </summary>
        /// <param name="dbp"></param>
        /// <returns></returns>
        public virtual bool isEndReachedPart(SJDBProperty dbp)
        {
            // This is also true when the total is 0, since the page end then clamps to 0.
            bool ret = (this.getListposPageEndPart(dbp) == this.getTotalRecords(dbp));
            log.Debug("leaving PelteLinObjects.isEndReachedPart() returning " + ret);
            return ret;
        }

        /// <summary>
        /// Set direct for next page of records
        /// </summary>
        /// <returns>false, if end is reached</returns>
        public virtual bool nextParts()
        {
            bool ret = false;
            // This only moves listpos in memory and is bounded by Listsize, not by the database
            // total. It returns true only when the position moved.
            if (this.listpos + this.listlen < this.Listsize)
            {
                this.listpos = this.listpos + this.listlen;
                ret = true;
            }
            if (this.listpos >= this.Listsize)
            {
                this.listpos = this.Listsize - this.listlen;
            }
            log.Debug("leaving PelteLinObjects.nextParts() returning " + ret);
            return ret;
        }

        /// <summary>
        /// Set direct for previous page of records
        /// </summary>
        /// <returns>false, if end is reached</returns>
        public virtual bool prevParts()
        {
            bool ret = false;
            // This returns true whenever listpos was positive, including when the step is clamped
            // to 0 below.
            if (this.listpos > 0)
            {
                this.listpos = this.listpos - this.listlen;
                ret = true;
            }
            if (this.listpos < 0)
            {
                this.listpos = 0;
            }
            log.Debug("leaving PelteLinObjects.prevParts() returning " + ret);
            return ret;
        }

        /// <summary>
        /// Get next page from database
        /// </summary>
        /// <param name="dbp"></param>
        /// <returns></returns>
        public virtual bool loadNextParts(SJDBProperty dbp)
        {
            bool ret = false;
            // Example with total 35 and listlen 10: listpos 20 moves to 30. At 30 it stays, and
            // the last page is read again.
            if (this.listpos + this.listlen < this.getTotalRecords(dbp))
            {
                this.listpos = this.listpos + this.listlen;
            }
            // This is reached only if listpos already lies at or past the total. It is pulled back
            // to one page before the total.
            if (this.listpos >= this.getTotalRecords(dbp))
            {
                this.listpos = this.getTotalRecords(dbp) - this.listlen;
            }

            try
            {
                // listpos is a 0-based offset and readPartFromDB expects a 1-based position, hence
                // the +1. Example: listpos 10, listlen 10 reads "limit 10, 10".
                ret = this.readPartFromDB(dbp, this.listpos + 1, this.listlen);
            }
            catch (Exception e)
            {
                log.Error("loadNextParts failed.", e);
            }
            log.Debug("leaving PelteLinObjects.loadNextParts() returning " + ret);
            return ret;
        }

        /// <summary>
        /// Get previous page from database
        /// </summary>
        /// <param name="dbp"></param>
        /// <returns></returns>
        public virtual bool loadPrevParts(SJDBProperty dbp)
        {
            bool ret = false;
            if (this.listpos > 0)
            {
                this.listpos = this.listpos - this.listlen;
            }
            // Example: listpos 5 and listlen 10 give -5, which is clamped to 0.
            if (this.listpos < 0)
            {
                this.listpos = 0;
            }
            try
            {
                ret = this.readPartFromDB(dbp, this.listpos + 1, this.listlen);
            }
            catch (Exception e)
            {
                log.Error("loadPrevParts failed.", e);
            }
            log.Debug("leaving PelteLinObjects.loadPrevParts() returning " + ret);
            return ret;
        }

        /// <summary>
        /// Increment number of deletings.
        /// </summary>
        public virtual void addDel()
        {
            this.lastdel += 1;
        }

        /// <summary>
        /// Increment number of insertings.
        /// </summary>
        public virtual void addIns()
        {
            this.lastins += 1;
        }

        /// <summary>
        /// Increment number of updatings.
        /// </summary>
        public virtual void addUpd()
        {
            this.lastupd += 1;
        }

        /// <summary>
        /// Mark all objects as NEW
        /// </summary>
        public virtual void setAllNew()
        {
            log.Debug("called PelteLinObjects.setAllNew()...");
            // Objects in U or D keep their state, and all others become I.
            for (int i = 0; i < this.Count; i++)
            {
                //nur wenn sie existieren
                if ((((PelteLinObject)this[i]).State != PelteLinObject.U)
                    && (((PelteLinObject)this[i]).State != PelteLinObject.D))
                {
                    ((PelteLinObject)this[i]).State = PelteLinObject.I;
                }
            }
        }

        /// <summary>
        /// Mark all objects as Del
        /// </summary>
        public virtual void setAllDel()
        {
            log.Debug("called PelteLinObjects.setAllDel()...");
            for (int i = 0; i < this.Count; i++)
            {
                int state = ((PelteLinObject)this[i]).State;
                if ((state == PelteLinObject.I) //new
                    || (state == PelteLinObject.U))
                {
                    ((PelteLinObject)this[i]).State = PelteLinObject.U;
                }
                else
                {
                    ((PelteLinObject)this[i]).State = PelteLinObject.D; //for deletion
                }
            }
        }

        public virtual void logObjects(bool showOrg)
        {
            if (this.Count > 0)
            {
                log.Info($"Logging all {Count} objects of {FieldDefs.Tablename}\n---------------------------");
                for (int i = 0; i < this.Count; i++)
                {
                    log.Info($"  item no {i}: ");
                    if (this[i] != null)
                    {
                        ((PelteLinObject)this[i]).logObject(showOrg);
                    }
                    else
                    {
                        log.Info("   object is null!");
                    }
                }
            }
            else
            {
                log.Info("No items of " + this.FieldDefs.Tablename);
            }
        }

        /// <summary>
        /// Ausgabe der Objekte im JSON-Format
        /// </summary>
        /// <returns>Das resultierende JSON-String</returns>
        public virtual string toJSON()
        {
            string ret = String.Empty;
            foreach (PelteLinObject obj in this)
            {
                // Example: two objects give "[{...},{...}]", and an empty list gives "[]".
                ret += (String.IsNullOrEmpty(ret) ? String.Empty : ",") + obj.toJSON();
            }
            return "[" + ret + "]";
        }

        public virtual void fromJSON<T>(string json) where T: PelteLinObject, new()
        {
            // Null, empty or "[]" means no row remains. setAllDel marks every element and nothing
            // is parsed.
            if (String.IsNullOrEmpty(json) || json == "[]")
            {
                setAllDel();
                return;
            }

            log.Debug($"{nameof(PelteLinObjects)}.{nameof(fromJSON)} called with: {json}");

            // The first field definition of type SWB_IO_FIELD is the id used for matching. Without
            // one nothing is merged and only an error is logged.
            String idField = String.Empty;
            foreach (SWDataFieldDef def in this.fFieldDefs)
            {
                if (def.Fieldtype == PelteLinException.SWB_IO_FIELD)
                {
                    idField = def.Fieldname;
                    break;
                }
            }
            if (!String.IsNullOrEmpty(idField))
            {
                // The text must start with "[{" and end with "}]". Both pairs are cut off and the
                // rest is split at every "},{", so a member object must not contain that sequence
                // itself. Example: [{"id":"1"},{"id":""}] gives the pieces "id":"1" and "id":"",
                // which get their braces back before parsing.
                String[] objects = json.Substring(2, json.Length - 4).Split(new[] { "},{" }, StringSplitOptions.RemoveEmptyEntries);
                ArrayList ids = new ArrayList();
                // Anlegen neuer Zeilen / Matchen bestehender Zeilen per "idField"
                foreach (String jsonObject in objects)
                {
                    T obj =  new T();
                    obj.initObject(this);
                    obj.fromJSON($"{{" + jsonObject + $"}}");
                    String id = obj.getFieldByName(idField).AsString;
                    ids.Add(id);
                    // An empty id appends the parsed object as a new element. A non-empty id only
                    // updates the first element carrying that id. A parsed object whose id matches
                    // no element is dropped and never added.
                    if (String.IsNullOrEmpty(id))
                    {
                        this.Add(obj);
                    }
                    else
                    {
                        for (int i = 0; i < Count; i++)
                        {
                            if ((this[i] as T).getFieldByName(idField).AsString == id)
                            {
                                (this[i] as T).fromJSON($"{{" + jsonObject + $"}}");
                                break;
                            }
                        }
                    }
                }
                // Nicht vorhandene Objekte als Del markieren
                for (int i = 0; i < Count; i++)
                {
                    // Every element whose id did not appear in the JSON is set to D, whatever its
                    // state was. Elements appended above survive this pass because their empty id
                    // was recorded in ids too.
                    bool found = false;
                    foreach (String id in ids)
                    {
                        if ((this[i] as T).getFieldByName(idField).AsString == id)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        (this[i] as T).State = PelteLinObject.D;
                    }
                }
            }
            else
            {
                log.Error("Unable to determine IDField!");
            }
        }
    }
}
