using System;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;
using log4net;

namespace CaltaLia.NET
{
	/// <summary>
	/// Summary description for PelteLinObject.
	/// </summary>
	[Serializable]
	public class PelteLinObject : System.IComparable
	{
		/// <summary>
		/// One row of a PelteLinObjects collection. It holds its fields, a state (new, loaded, to
		/// be deleted, deleted) and the result of its last database action.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// states as PelteLinObjects reads them: new, loaded, to be deleted, deleted (= ObjectStates)
		/// </summary>
		public const int I = ObjectStates.OS_NEW;
		public const int G = ObjectStates.OS_LOADED;
		public const int D = ObjectStates.OS_DELETE;
		public const int U = ObjectStates.OS_DELETED;

		/// <summary>
		/// returns the collection in which this PelteLinObject is contained. 
		/// </summary>
		public virtual PelteLinObjects Collection
		{
			get
			{
				return collection;
			}
			
			set
			{
				collection = value;
			}
			
		}
		private PelteLinObjects collection = null;
		
		
		/// <summary>
		/// returns field id as string 
		/// </summary>
		public virtual string IDString
		{
			get
			{
				return fFields.ID; 
			}
		}
		
		/// <summary>
		/// contains all fields of the object
		/// </summary>
		public virtual SWDataFields Fields
		{
			get
			{
				return fFields;
			}
			
		}
		
		
		/// <summary>
		/// Stays -1 until initObject assigns a slot.
		/// </summary>
		private int fIndex = - 1;
		private SWDataFields fFields;
		
		/// <summary>
		/// contains the state of the object
		/// </summary>
		public virtual int State
		{
			get
			{
				return fState;
			}
			
			set
			{
				fState = value;
			}
			
		}
		
		/// <summary>
		/// contains/sets index in collection-list
		/// </summary>
		public virtual int Index
		{
			get
			{
				return fIndex;
			}
			
			set
			{
				fIndex = value;
			}
		}
		
		private int fState;
		private bool fChanged;
		private bool fValid = true;
		private int fInfo;
		private bool fSelected;
		private string sLastInfo = "";
		
		/// <summary>
		/// selection flag of the object
		/// </summary>
		public virtual bool Selected
		{
			get
			{
				return fSelected;
			}
			
			set
			{
				fSelected = value;
			}
		}

		/// <summary>
		/// returns the message of the last action
		/// </summary>
		public virtual string LastInfo
		{
			get
			{
				return sLastInfo;
			}
		}
     

		/// <summary>
		/// Constructor for the PelteLinObject class
		/// </summary>
		public PelteLinObject()
		{
			InitBlock();
		}
		private void  InitBlock()
		{
			fState = ObjectStates.OS_NEW;
			fInfo = PelteLinConstants.INFO_NOINFO;
		}
		
		
		/// <summary>
		/// that initialises the object without any data for later loading
		/// </summary>
		public virtual void  initObject(PelteLinObjects coll)
		{
			// The object takes the slot after the collection's MaxIdx. initObject only records the
			// collection and does not add the object to it.
			initObject(coll, coll.MaxIdx + 1);
		}
		
		/// <summary> 
		/// inits the Object with the specified number to allow reloading within the collection 
		/// for example after a refresh! 
		/// </summary>
		public virtual void  initObject(PelteLinObjects coll, int theIndex)
		{
			collection = coll;
			fIndex = theIndex;
			// Fields are rebuilt from the collection's definitions, so values held before are
			// discarded. fFields.Object links them back to this object.
			fFields = new SWDataFields(collection.FieldDefs);
			fFields.createAll();
			fFields.Object = this;
		}

		/// <summary>
		/// read data from record/datasource 
		/// </summary>
		public virtual bool readFromRecord(SJDBProperty dbp, MySql.Data.MySqlClient.MySqlDataReader ds)
		{
			bool result = true;
			// A deleted object is never re-read, and the result stays true for it.
			if (fState != ObjectStates.OS_DELETED)
			{
				try
				{
					fFields.readFromRecord(ds);
					// State, flags and info change only after all fields were read. On an
					// exception they are left as they were.
					fState = ObjectStates.OS_LOADED;
					fChanged = false;
					fValid = true;
					fInfo = ObjectInfo.LASTINFO_read;
					sLastInfo = "";
				}
				catch (Exception e)
				{
					log.Error("Error in PelteLinObject.readFromRecord(table " + collection.FieldDefs.Tablename + ").", e);
					sLastInfo = e.Message;
					result = false;
					fInfo = PelteLinConstants.INFO_READ_FAILED;
				}
			}
			else
			{
				if(log.IsDebugEnabled) log.Debug("object is deleted: no read.");
			}
			return result;
		}
		
		/// <summary>
		/// store data in record/datasource 
		/// </summary>
		public virtual bool storeInRecord(SJDBProperty dbp)
		{
			bool result = true;
			bool doupdate = true;
			SJQuery ds = null;
			
			if (!fValid)
			{
				doupdate = false;
			}
			// Only new, to-be-deleted and changed loaded objects reach the database. Deleted and
			// unchanged loaded objects return true with no query, and ds stays null for them.
			if (fState == ObjectStates.OS_NEW ||
				fState == ObjectStates.OS_DELETE ||
				(fState == ObjectStates.OS_LOADED && (fChanged || fFields.hasChanges())))
			{
				doupdate = true;
				ds = dbp.SJQuery;
			}
			else
			{
				doupdate = false;
			}
			
			if (doupdate)
			{
				////// Insert //////
				if (fState == ObjectStates.OS_NEW)
				{
					// 20020301 Creator und Created werden automatisch gesetzt!
					if ((getFieldByName("CreatedBy") != null) && (!getFieldByName("CreatedBy").Changed))
					{
						fFields.setStringField("CreatedBy", dbp.CurrentUser);
					}
					// 20020301 Creator und Created werden automatisch gesetzt!
					if ((getFieldByName("Created") != null))
					{
						// Created is always overwritten with the local time, whereas CreatedBy is
						// kept if the caller changed it.
						fFields.setDateField("Created", DateTime.Now);
					}
					
					try
					{
						String sqlSTMT = "";
						// Return value 0 means a plain insert, and 1 means the statement returns
						// the generated id in a column named "id". Any other value means there
						// were no columns to insert.
						var type=fFields.buildInsertStmt(dbp, collection.FieldDefs.Tablename, ref sqlSTMT);
						ds.SQL=(sqlSTMT);
						if (type == 0)
						{
							ds.execSQL();
						}
						else if (type == 1)
						{
							ds.open();
							// A missing row or a null id only logs a warning at this point.
							ds.ResultSet.Read();
							if (!ds.ResultSet.HasRows) { log.Warn("no rows for identity!"); }
							if (ds.ResultSet.IsDBNull(0)) { log.Warn("identity value is null!"); }
							// The id is read by the name "id" but checked for null by ordinal 0,
							// so it must be the first column.
							int id = Convert.ToInt32(ds.ResultSet["id"]);
							if (!ds.ResultSet.IsDBNull(0)) { fFields.valueToIDField(id); }
							else { log.Warn("identity value is null!"); }
						}
						else { log.Warn("no fields for INSERT-Operation!"); }
                        // State, flags and the collection's insert count change even when no
                        // statement ran (type neither 0 nor 1).
                        fState = ObjectStates.OS_LOADED;
						fChanged = false;
						fValid = true;
						fInfo = ObjectInfo.LASTINFO_write;
						sLastInfo = "";
						collection.addIns();
					}
					catch (Exception e)
					{
						sLastInfo = e.Message;
						log.Error("Error in PelteLinObject.storeInRecord().", e);
						if(log.IsErrorEnabled)log.Error("Failed insert-query: " + ds.SQL);
						result = false;
						fInfo = PelteLinConstants.INFO_INSERT_FAILED;
					}
				}
				else if (fState == ObjectStates.OS_LOADED)
				{
					////// Update //////
					if (fChanged || fFields.hasChanges())
					{
						if (log.IsDebugEnabled)
						{
                            log.Debug(" storeInRecord() modifying..." + collection.FieldDefs.Tablename + " (" + fFields.getPKString(dbp) + ")");
                        }
						// Same audit rule as on insert: ModifiedBy is kept if the caller set it,
						// Modified is always set to now.
						if ((getFieldByName("ModifiedBy") != null) && (!getFieldByName("ModifiedBy").Changed))
						{
							fFields.setStringField("ModifiedBy", dbp.CurrentUser);
						}
						if ((getFieldByName("Modified") != null))
						{
							fFields.setDateField("Modified", DateTime.Now);
						}
						
						try
						{
							String sqlSTMT = fFields.buildUpdateStmt(dbp, collection.FieldDefs.Tablename);
							// An empty statement means no column needs writing. Nothing runs, and
							// the update count is not raised, but result stays true so the
							// original values are refreshed.
							if (!(sqlSTMT.Equals("")))
							{
								ds.SQL = sqlSTMT;
								ds.execSQL();

								fState = ObjectStates.OS_LOADED;
								fChanged = false;
								fInfo = ObjectInfo.LASTINFO_update;
								sLastInfo = "";
								collection.addUpd();
							}
						}
						catch (Exception e)
						{
							sLastInfo = e.Message;
							log.Error("Error in PelteLinObject.storeInRecord().", e);
							if (log.IsErrorEnabled) log.Error("Failed update-query: " + ds.SQL);
							result = false;
							fInfo = PelteLinConstants.INFO_UPDATE_FAILED;
						}
					}
				}
				else if (fState == ObjectStates.OS_DELETE)
				{
					if (log.IsDebugEnabled)
					{
                        log.Debug(" storeInRecord() deleting..." + collection.FieldDefs.Tablename + " (" + fFields.getPKString(dbp) + ")");
                    }
					////// Delete //////
					ds.SQL = "DELETE FROM " + collection.FieldDefs.Tablename + " WHERE " + fFields.getPKString(dbp);
					try
					{
						ds.execSQL();
						// OS_DELETED makes later storeInRecord calls skip the object and
						// readFromRecord ignore it.
						fState = ObjectStates.OS_DELETED;
						fInfo = ObjectInfo.LASTINFO_delete;
						fChanged = false;
						sLastInfo = "";
						collection.addDel();
					}
					catch (Exception e)
					{
						sLastInfo = e.Message;
						log.Error("Error in PelteLinObject.storeInRecord().", e);
						if(log.IsErrorEnabled)log.Error("Failed delete-query: " + ds.SQL);
						result = false;
						fInfo = PelteLinConstants.INFO_DELETE_FAILED;
					}
				}
			}
			// update org-values 
			if (result)
				setOrgData();
			
			// After a successful store the current values became the originals, so hasChanges
			// starts from a clean baseline. The query is freed whenever one was taken, also after
			// a failure.
			if (ds != null)
				ds.setFree();

			return result;
		}
		
		/// <summary>
		/// return field by name 
		/// </summary>
		public virtual SWDataField getFieldByName(String sFName)
		{
			// These only log. A null fFields still throws on the next line.
			if (sFName == null) log.Warn("getFieldByName(null) will fail!");
			if (fFields == null) log.Warn("getFieldByName(" + sFName + ") on null-fields will fail!");
			return fFields.getItemByName(sFName);
		}
		
		/// <summary>
		/// return field  as string by name  with default
		/// </summary>
		public virtual System.String getFieldValString(String sFName, String sDef)
		{
			return fFields.fieldValString(sFName, sDef);
		}
		
		/// <summary>
		/// return field  as date by name  with default
		/// </summary>
		public virtual System.DateTime getFieldValDate(String sFName, System.DateTime def)
		{
			return fFields.fieldValDate(sFName, def);
		}
		
		/// <summary>
		/// return field as double by name  with default 
		/// </summary>
		public virtual double getFieldValDouble(String sFName, double dDef)
		{
			return fFields.fieldValDouble(sFName, dDef);
		}

		/// <summary>
		/// return field as decimal by name  with default 
		/// </summary>
		public virtual decimal getFieldValDecimal(String sFName, decimal dDef)
		{
			return fFields.fieldValDecimal(sFName, dDef);
		}
		
		/// <summary>
		/// return field as boolean by name  with default 
		/// </summary>
		public virtual bool getFieldValBoolean(String sFName, bool bDef)
		{
			return fFields.fieldValBoolean(sFName, bDef);
		}
		
		/// <summary>
		/// return field as integer by name  with default 
		/// </summary>
		public virtual int getFieldValInteger(String sFName, int iDef)
		{
			return fFields.fieldValInteger(sFName, iDef);
		}
		
		/// <summary>
		/// set and updates original data s.o.
		/// </summary>
		public virtual void  setOrgData()
		{
			fFields.setOrgData();
		}
		
		/// <summary>
		/// reset current data of fields to last stored data s.o.
		/// </summary>
		public virtual void  resetData()
		{
			fFields.resetData();
		}
		
		/// <summary>
		/// is this field changed within this function?? 
		/// </summary>
		public virtual bool getChanged()
		{
			// Only the flag set through setChanged and cleared after a store or read. isChanged
			// asks the fields themselves.
			return fChanged;
		}
		
		/// <summary>
		/// set changed status 
		/// </summary>
		public virtual void  setChanged(bool hasChanged)
		{
			fChanged = hasChanged;
		}
		
		/// <summary>
		/// is this field changed within this or other functions?? 
		/// </summary>
		public virtual bool isChanged()
		{
			// the flag above is set only within this function after changing a field!!
			return fFields.hasChanges();
		}
		
		/// <summary>
		/// logs the object and all details 
		/// </summary>
		public virtual void  logObject(bool showOrg)
		{
			String headerText = "Object of " + collection.FieldDefs.Tablename + "\n" + "---------------------------\n" + " state is " + State + ", changed is " + getChanged() + ", index is " + Index + "\n";
			log.Info(headerText + fFields.getValuesToLog(showOrg) + "++++++++++++++++++++++++++++++++++");
		}
		
		/// <summary>
		/// delete the Object 
		/// </summary>
		public virtual void  deleteMe()
		{
			// A new object never stored goes straight to OS_DELETED, so no DELETE is sent. A
			// loaded one is marked for the next storeInRecord, and other states are left
			// unchanged.
			if (State == ObjectStates.OS_NEW)
			{
				State = ObjectStates.OS_DELETED;
				if (log.IsDebugEnabled) log.Debug("deleteMe() set idx " + Index + " to OS_DELETED");
			}
			if (State == ObjectStates.OS_LOADED)
			{
				State = ObjectStates.OS_DELETE;
				if (log.IsDebugEnabled) log.Debug("deleteMe() set idx " + Index + " to OS_DELETE");
			}
		}

		/// <summary>
		/// compare this instance with another PelteLinObject for sorting
		/// implements compareTo
		/// </summary>
		public virtual int CompareTo(Object o)
		{
			int i = 0;
			PelteLinObject other = (PelteLinObject) o;
			// An empty Sortfield or a missing field gives 0 (equal), and flipping the sign for
			// descending order leaves it 0.
			if (!collection.Sortfield.Equals(""))
			{
				SWDataField fld = getFieldByName(collection.Sortfield);
				if (fld != null)
				{
					switch (fld.DatatypeFromDef)
					{
						case SJDatatypes.DT_CHAR: 
						case SJDatatypes.DT_UC_CHAR:
							// Negating with swapped operands gives the same order as fld compared
							// with other, i.e. ascending.
							i = - other.getFieldByName(collection.Sortfield).AsString.CompareTo(fld.AsString);
							break;
						case PelteLinConstants.SMALLINT:
						case PelteLinConstants.INTEGER:
						case PelteLinConstants.BOOLEAN:
						case PelteLinConstants.TINYINT:
						case PelteLinConstants.BIGINT:
							i = fld.AsInteger - other.getFieldByName(collection.Sortfield).AsInteger;
							break;
						case SJDatatypes.DT_FLOAT:
						case SJDatatypes.DT_money:
						case SJDatatypes.DT_DOUBLE:
							// The difference is scaled by 1000 and truncated, so values closer
							// than 0.001 compare equal, e.g. (1.0004 - 1.0) * 1000 = 0.4 gives 0.
							i = (int) ((fld.AsDouble - other.getFieldByName(collection.Sortfield).AsDouble) * 1000);
							break;
						case SJDatatypes.DT_DECIMAL:
							i = (int) ((fld.AsDecimal - other.getFieldByName(collection.Sortfield).AsDecimal) * 1000);
							break;
						case SJDatatypes.DT_DATE:
						case SJDatatypes.DT_DATETIME:
						case SJDatatypes.DT_TIME:
							i = - other.getFieldByName(collection.Sortfield).AsDate.CompareTo(fld.AsDate);
							break;
						case SJDatatypes.DT_text:
							i = fld.AsString.CompareTo(other.getFieldByName(collection.Sortfield).AsString);
							break;
						default: 
							// Any type not listed, such as the library's own codes, throws while
							// sorting.
							throw new PelteLinException("compareTo: Datatype of field  " + fld.FieldnameFromDef + " is not supported yet.");
					}
				}
			}
			if (!(collection.SortAscending))
			{
				i = i * - 1;
			}
			return i;
		}

		/// <summary>
		/// convert this object to json string
		/// </summary>
		public virtual System.String toJSON()
		{
			String sJSON = string.Empty;
			//convert fields
			foreach (SWDataField fld in fFields)
			{
				// Every value is written as a JSON string, escaping only backslash and quote, e.g.
				// a"b becomes "a\"b". Numbers and booleans come out quoted.
				sJSON = sJSON + (string.IsNullOrEmpty(sJSON) ? string.Empty : ",") + "\"" + fld.FieldnameFromDef + "\":\"" + fld.AsString.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
			}
			return "{" + sJSON + "}";
		}

		/// <summary>
		/// get this object from a json string
		/// </summary>
		public virtual void fromJSON(System.String json)
		{
			// Matches a quoted name followed by either a quoted value (group 2) or a bare token up
			// to a comma, brace or whitespace (group 3). Nested objects and arrays are not parsed
			// as such.
			foreach (Match m in Regex.Matches(json, @"""((?:[^""\\]|\\.)*)""\s*:\s*(?:""((?:[^""\\]|\\.)*)""|([^,}\s]*))"))
			{
				String[] sPropValue = new string[2];
				sPropValue[0]=unescapeJSON(m.Groups[1].Value);
				sPropValue[1]=m.Groups[2].Success ? unescapeJSON(m.Groups[2].Value) : m.Groups[3].Value;
				//skip if date is empty
				int iDatatype = getFieldByName(sPropValue[0]).DatatypeFromDef;
				// An empty date, time or timestamp value is skipped, so the field keeps its
				// current value.
				if ((iDatatype==SJDatatypes.DT_DATE || iDatatype==SJDatatypes.DT_DATETIME || iDatatype==SJDatatypes.DT_TIME) && string.IsNullOrEmpty(sPropValue[1])) continue;
				getFieldByName(sPropValue[0]).AsString = sPropValue[1];
			}
		}

		private static string unescapeJSON(string s)
		{
			return Regex.Replace(s, @"\\(.)", "$1");
		}
    }
}
