/*
 * Data-access services that each pair one repository with one entity type through the inherited
 * EntityService and return rows wrapped in typed aggregate collections. Every service caches a
 * full-table aggregate lazily in MyAggregates. Each also offers LoadByQuery, which opens the
 * repository connection only when it is closed, closes only what it opened, and turns any failure
 * into a logged null. Several services add static helpers that open a fresh MySqlConnection per
 * call, so callers need only a connection string. ASInstCodeService also writes an XML info box
 * file, and ASShopArticleService resolves single shop articles from untyped string input.
 */
using System;
using MySql.Data.MySqlClient;
using System.Reflection;
using CaltaLia.NET;
using SelvaLix.service;
using SelvaLix.DataAccess.Repositories;
using System.Data;

using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Aggregates;

namespace SelvaLix.Domain.Services
{
	/// <summary>
	/// Wraps ASHistoryTmpRepository results in ASHistoryTmpAggregate collections; it has no static
	/// helpers, so callers construct it with a connection of their own.
	/// </summary>
	public class ASHistoryTmpService : EntityService<ASHistoryTmpRepository, ASHistoryTmp>
    {
		/// <summary>
		/// One logger per class, named after the type that GetCurrentMethod reports from the static
		/// field initializer, so each service logs under its own name.
		/// </summary>
		private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Backing cache for MyAggregates; it stays null until the first read and is never reset,
		/// so rows written later are not seen through the same service instance.
		/// </summary>
		private ASHistoryTmpAggregate _myAggregates = null;
		
        /// <summary>
        /// The repository keeps the passed connection; the constructor does not open it, and
        /// LoadByQuery decides per call whether to open it.
        /// </summary>
        public ASHistoryTmpService(IDbConnection con)
            : base(new ASHistoryTmpRepository(con))
        { }

        /// <summary>
        /// The first get calls the inherited LoadAll and wraps its result; every later get returns
        /// that same aggregate object without touching the database.
        /// </summary>
        public ASHistoryTmpAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    _myAggregates = new ASHistoryTmpAggregate(LoadAll());
                }

                return _myAggregates;
            }
        }

        /// <summary>
        /// Runs the given SQL text unchanged through the repository and wraps the rows. Any
        /// exception becomes a null result, which callers must tell apart from an empty aggregate
        /// meaning no rows matched.
        /// </summary>
        public ASHistoryTmpAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
			ASHistoryTmpAggregate myEntities = null;
			bool ownConnectionUsed = false;
            try
            {
                // Only a closed connection is opened here; a connection the caller already opened,
                // for example one carrying the transaction in trans, is used as is and left open
                // afterwards.
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    // The flag is set before Open, so if Open itself throws, the finally block
                    // still calls Close on the connection this method tried to open.
                    ownConnectionUsed = true;
                    this.Repository.Connection.Open();
                }

                myEntities = new ASHistoryTmpAggregate(this.Repository.LoadByQuery(qry, trans));
            }
            catch (System.Exception myException)
            {    
                // Logged and not rethrown, so myEntities stays null and the caller gets no
                // exception.
                log.Error("Error loading ASHistory by query", myException);
            }
            finally
            {
                      //just close connection if there was created one in this method
                    if (ownConnectionUsed)
                    {
                        // Restores the connection to the closed state it had on entry, so repeated
                        // calls on a closed connection each open and close it once.
                        this.Repository.Connection.Close();
                    }
            }

            
            // null after a failure, otherwise an aggregate that may hold zero rows.
            return myEntities;
        }
    }

	/// <summary>
	/// Besides the shared load pattern, this service renders inst codes into an XML info box file
	/// and offers static helpers that open their own connection per call.
	/// </summary>
	public class ASInstCodeService : EntityService<ASInstCodeRepository, ASInstCode>
    {
		/// <summary>
		/// Separate logger for this class; getUsedInstCodeType and the static helpers write to it
		/// too.
		/// </summary>
		private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Cache for MyAggregates, filled once on first read like in the other services.
		/// </summary>
		private ASInstCodeAggregate _myAggregates = null;
		
        /// <summary>
        /// Used directly by callers or by getByQuery and save, which pass in a connection they have
        /// already opened.
        /// </summary>
        public ASInstCodeService(IDbConnection con)
            : base(new ASInstCodeRepository(con))
        { }

        /// <summary>
        /// Full-table load happens only on first access; callers needing fresh data should use
        /// LoadByQuery instead.
        /// </summary>
        public ASInstCodeAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    _myAggregates = new ASInstCodeAggregate(LoadAll());
                }

                return _myAggregates;
            }
        }

        /// <summary>
        /// Same open-only-if-closed and null-on-failure behaviour as
        /// ASHistoryTmpService.LoadByQuery, here producing an ASInstCodeAggregate.
        /// </summary>
        public ASInstCodeAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
			ASInstCodeAggregate myEntities = null;
			bool ownConnectionUsed = false;
            try
            {
                // When reached through getByQuery the connection is already open, so this branch
                // is skipped and the using block there does the closing.
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    ownConnectionUsed = true;
                    this.Repository.Connection.Open();
                }

                myEntities = new ASInstCodeAggregate(this.Repository.LoadByQuery(qry, trans));
            }
            catch (System.Exception myException)
            {    
                // A null result here also reaches getByQuery, which passes it on unchanged.
                log.Error("Error loading ASInstCode by query", myException);
            }
            finally
            {
                      //just close connection if there was created one in this method
                    if (ownConnectionUsed)
                    {
                        // Closed only when this method opened it, leaving caller-opened
                        // connections alone.
                        this.Repository.Connection.Close();
                    }
            }

            
            // null signals a failed load; an empty aggregate means the query matched nothing.
            return myEntities;
        }

	
		
//Erzeugt InfoBox für InstCode
		public string WriteInfoBoxXMLFile(ASInstCodeAggregate instcodes, string id, string language, string path)
        {
			// Builds the info box file and returns its path relative to the pagecontent folder; an
			// empty instcodes leaves myPath as "" and writes no file, while a null instcodes
			// throws on Count.
			string myPath = "";
	
			if (instcodes.Count > 0)
			{
				// The file name is appended without a separator, so path must already end in one;
				// with path "C:\site\pagecontent\box\" and id "42" the file becomes
				// "C:\site\pagecontent\box\R42.xml".
				path += "R" + id + ".xml";
				// Cuts everything before the first "pagecontent" and turns backslashes into
				// slashes, so the example yields "pagecontent/box/R42.xml"; if path does not
				// contain "pagecontent", IndexOf returns -1 and Substring throws
				// ArgumentOutOfRangeException.
				myPath = path.Substring(path.IndexOf("pagecontent")).Replace('\\', '/');

                // false makes the writer overwrite an existing file of the same name; StreamWriter
                // writes UTF-8 by default, matching the declared encoding.
                System.IO.StreamWriter sw = new System.IO.StreamWriter(path, false); 
				sw.WriteLine("<?xml version='1.0' encoding='utf-8' ?>");
				sw.WriteLine("<InfoBoxes>");
				sw.WriteLine("<InfoBox>");

				sw.WriteLine("<table class='InfoBoxTable'>");
				sw.WriteLine("<thead class='InfoBoxHeader'>");
				// The header cell text comes from the language text table for the given language,
				// so the same file layout serves every language.
				sw.WriteLine("<tr><td colspan='2'>" + SelvaLix.Impl.LanguageCollection.getTextForID(language, 306) + "</td></tr>");
				sw.WriteLine("</thead>");
				sw.WriteLine("<tbody class='InfoBoxDetail'>");

				// -1 stands for no known used type; unless an inst code has Code -1, no row is
				// highlighted.
				int usedInstCodeType = -1;

				for (int i = 0; i < instcodes.Count; i++)
				{
					ASInstCode instcode = instcodes[i];
					
					// The used type is read once, from the first entry's request id, so one
					// database query serves the whole file and all entries are treated as
					// belonging to that request.
					if (i == 0)
					{
						usedInstCodeType = this.getUsedInstCodeType(instcode.idxWASRequest);
					}
					
					// The entry whose Code equals the request's UsedInstcodeType gets a red
					// background row, marking which inst code the request uses.
					if (usedInstCodeType == instcode.Code)
					{
						sw.WriteLine("<tr style=\"background-color: #fa5858;\">");
					}
					else
					{
						sw.WriteLine("<tr>");
					}
					
					sw.WriteLine("<td>InstCode " + instcode.Code + ":</td>");
					sw.WriteLine("<td>" + instcode.Instcode + "</td>");
					sw.WriteLine("</tr>");
					// An empty spacer row follows every entry, including the last one.
					sw.WriteLine("<tr class='InfoBoxLine'><td colspan='2'></td></tr>");

                } // for

			    sw.WriteLine("</tbody>");
				sw.WriteLine("</table>");
				sw.WriteLine("</InfoBox>");
				sw.WriteLine("</InfoBoxes>");
				// Close flushes the buffered lines to disk; until then the file may be incomplete.
				sw.Close();
			
            } // if			
			
			// "" when nothing was written, otherwise the slash-separated relative path computed
			// above.
			return myPath;
	
		}
		
		
		/// <summary>
		/// Reads tblWASRequest.UsedInstcodeType for one request through SWUtilMySql and
		/// ASConfiguration.ConnectionString, so it uses its own connection and not the one held by
		/// this service's repository.
		/// </summary>
		private int getUsedInstCodeType(int requestId)
		{
			int instcodeType = -1;
			
			try
			{
				
				// ifnull turns a NULL column into -1, and -1 is also passed to the helper;
				// requestId is an int, so only a number is formatted into the SQL text.
				instcodeType = SWUtilMySql.getIntegerByQuery(ASConfiguration.ConnectionString, string.Format("select ifnull(UsedInstcodeType, -1) as UsedInstcodeType from tblWASRequest where idWASRequest = {0}", requestId), "UsedInstcodeType", -1);
			}
			catch (Exception ex)
			{
				// On failure the value stays -1, so WriteInfoBoxXMLFile writes every row without
				// highlighting instead of failing.
				log.Error(string.Format("Unable to determine the used inst code type for request {0}", requestId), ex);
			}						
			
			
			return instcodeType;
		}


        #region Static helper methods

        /// <summary>
        /// Creates a connection from the string, opens it and hands it to a temporary service; the
        /// using block closes and disposes it after the query, whether or not LoadByQuery
        /// succeeded.
        /// </summary>
        public static ASInstCodeAggregate getByQuery(string connectionString, string qry)
        {
            ASInstCodeAggregate myEntities = null;

            try
            {
                using (MySqlConnection myConnection = new MySqlConnection(connectionString))
                {
                    // Opening before LoadByQuery means that method sees an open connection and
                    // does not close it itself, so the using block alone owns its lifetime.
                    myConnection.Open();
                    ASInstCodeService service = new ASInstCodeService(myConnection);
                    // No transaction is passed, so the query runs on the fresh connection without
                    // one.
                    myEntities = service.LoadByQuery(qry, null);
                }
            }
            catch (System.Exception myException)
            {
                // Catches connection and open failures; query failures are already swallowed
                // inside LoadByQuery, so both end as a null return.
                log.Error(string.Format("Error getting ASInstCode by query"), myException);
            }

            return myEntities;
        }

        /** save object in database */
        public static bool save(string connectionString, ASInstCode obj)
        {
            // false is returned when the connection or the save throws; otherwise the result of
            // the inherited Save is passed through.
            bool ret = false;
            try
            {
                using (MySqlConnection myConnection = new MySqlConnection(connectionString))
                {
                    myConnection.Open();
                    ASInstCodeService service = new ASInstCodeService(myConnection);
                    // Save runs without a transaction on a connection that exists only for this
                    // call.
                    ret = service.Save(obj, null);
                }
            }
            catch (System.Exception myException)
            {
                log.Error(string.Format("Error saving ASInstCode"), myException);
            }

            return ret;
        }

        #endregion
    }

	/// <summary>
	/// Same structure as ASInstCodeService without the file writer: lazy cache, query loading and
	/// static per-call connection helpers for ASLPM rows.
	/// </summary>
	public class ASLPMService : EntityService<ASLPMRepository, ASLPM>
    {
		/// <summary>
		/// Logger dedicated to this class.
		/// </summary>
		private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private ASLPMAggregate _myAggregates = null;
		
        public ASLPMService(IDbConnection con)
            : base(new ASLPMRepository(con))
        { }

        /// <summary>
        /// Cached after the first LoadAll, never refreshed.
        /// </summary>
        public ASLPMAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    _myAggregates = new ASLPMAggregate(LoadAll());
                }

                return _myAggregates;
            }
        }

        /// <summary>
        /// Opens the repository connection only if closed and returns null after logging on any
        /// error.
        /// </summary>
        public ASLPMAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
			ASLPMAggregate myEntities = null;
			bool ownConnectionUsed = false;
            try
            {
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    ownConnectionUsed = true;
                    this.Repository.Connection.Open();
                }

                // The aggregate wraps whatever the repository returns for the raw query text.
                myEntities = new ASLPMAggregate(this.Repository.LoadByQuery(qry, trans));
            }
            catch (System.Exception myException)
            {    
                log.Error("Error loading ASLPM by query", myException);
            }
            finally
            {
                      //just close connection if there was created one in this method
                    if (ownConnectionUsed)
                    {
                        // Closes only the connection this call opened.
                        this.Repository.Connection.Close();
                    }
            }

            
            return myEntities;
        }

        #region Static helper methods

        /// <summary>
        /// Each call opens and disposes its own MySqlConnection; a null return covers both
        /// connection and query failures.
        /// </summary>
        public static ASLPMAggregate getByQuery(string connectionString, string qry)
        {
            ASLPMAggregate myEntities = null;

            try
            {
                using (MySqlConnection myConnection = new MySqlConnection(connectionString))
                {
                    myConnection.Open();
                    ASLPMService service = new ASLPMService(myConnection);
                    myEntities = service.LoadByQuery(qry, null);
                }
            }
            catch (System.Exception myException)
            {
                log.Error(string.Format("Error getting ASLPM by query"), myException);
            }

            return myEntities;
        }

        /** save object in database */
        public static bool save(string connectionString, ASLPM obj)
        {
            // Starts as false, so any exception yields false.
            bool ret = false;
            try
            {
                using (MySqlConnection myConnection = new MySqlConnection(connectionString))
                {
                    myConnection.Open();
                    ASLPMService service = new ASLPMService(myConnection);
                    // Whatever Save reports is returned unchanged.
                    ret = service.Save(obj, null);
                }
            }
            catch (System.Exception myException)
            {
                log.Error(string.Format("Error saving ASLPM"), myException);
            }

            return ret;
        }

        #endregion
    }

	/// <summary>
	/// Query and cache service for ASProject rows; it offers no static helpers.
	/// </summary>
	public class ASProjectService : EntityService<ASProjectRepository, ASProject>
    {
		private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private ASProjectAggregate _myAggregates = null;
		
        public ASProjectService(IDbConnection con)
            : base(new ASProjectRepository(con))
        { }

        public ASProjectAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    // Full load on first access only.
                    _myAggregates = new ASProjectAggregate(LoadAll());
                }

                return _myAggregates;
            }
        }

        /// <summary>
        /// Same open-only-if-closed pattern; errors give null.
        /// </summary>
        public ASProjectAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
			ASProjectAggregate myEntities = null;
			bool ownConnectionUsed = false;
            try
            {
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    ownConnectionUsed = true;
                    this.Repository.Connection.Open();
                }

                // Raw query rows wrapped into an ASProjectAggregate.
                myEntities = new ASProjectAggregate(this.Repository.LoadByQuery(qry, trans));
            }
            catch (System.Exception myException)
            {    
                log.Error("Error loading ASProject by query", myException);
            }
            finally
            {
                      //just close connection if there was created one in this method
                    if (ownConnectionUsed)
                    {
                        // Closes only a connection opened here.
                        this.Repository.Connection.Close();
                    }
            }

            
            return myEntities;
        }
    }

	/// <summary>
	/// Query and cache service for ASProjectUser rows, without static helpers.
	/// </summary>
	public class ASProjectUserService : EntityService<ASProjectUserRepository, ASProjectUser>
    {
		private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private ASProjectUserAggregate _myAggregates = null;
		
        public ASProjectUserService(IDbConnection con)
            : base(new ASProjectUserRepository(con))
        { }

        public ASProjectUserAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    // Loaded once per service instance and then reused.
                    _myAggregates = new ASProjectUserAggregate(LoadAll());
                }

                return _myAggregates;
            }
        }

        /// <summary>
        /// Returns null after logging if opening or querying fails.
        /// </summary>
        public ASProjectUserAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
			ASProjectUserAggregate myEntities = null;
			bool ownConnectionUsed = false;
            try
            {
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    ownConnectionUsed = true;
                    this.Repository.Connection.Open();
                }

                // Wraps the repository rows for the raw query text.
                myEntities = new ASProjectUserAggregate(this.Repository.LoadByQuery(qry, trans));
            }
            catch (System.Exception myException)
            {    
                log.Error("Error loading ASProjectUser by query", myException);
            }
            finally
            {
                      //just close connection if there was created one in this method
                    if (ownConnectionUsed)
                    {
                        // Leaves caller-opened connections open.
                        this.Repository.Connection.Close();
                    }
            }

            
            return myEntities;
        }
    }

	/// <summary>
	/// Query and cache service for ASRequestActivationLink rows, without static helpers.
	/// </summary>
	public class ASRequestActivationLinkService : EntityService<ASRequestActivationLinkRepository, ASRequestActivationLink>
    {
		private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private ASRequestActivationLinkAggregate _myAggregates = null;
		
        public ASRequestActivationLinkService(IDbConnection con)
            : base(new ASRequestActivationLinkRepository(con))
        { }

        public ASRequestActivationLinkAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    // Filled on first read and not refreshed afterwards.
                    _myAggregates = new ASRequestActivationLinkAggregate(LoadAll());
                }

                return _myAggregates;
            }
        }

        /// <summary>
        /// Opens the connection only if closed; a failure yields null.
        /// </summary>
        public ASRequestActivationLinkAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
			ASRequestActivationLinkAggregate myEntities = null;
			bool ownConnectionUsed = false;
            try
            {
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    ownConnectionUsed = true;
                    this.Repository.Connection.Open();
                }

                // Repository rows for the query text wrapped into the aggregate.
                myEntities = new ASRequestActivationLinkAggregate(this.Repository.LoadByQuery(qry, trans));
            }
            catch (System.Exception myException)
            {    
                log.Error("Error loading ASRequestActivationLink by query", myException);
            }
            finally
            {
                      //just close connection if there was created one in this method
                    if (ownConnectionUsed)
                    {
                        // Closing mirrors the opening decision above.
                        this.Repository.Connection.Close();
                    }
            }

            
            return myEntities;
        }
    }

	/// <summary>
	/// Query and cache service for ASRequest rows with static helpers that each open their own
	/// connection.
	/// </summary>
	public class ASRequestService : EntityService<ASRequestRepository, ASRequest>
    {
		private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private ASRequestAggregate _myAggregates = null;
		
        public ASRequestService(IDbConnection con)
            : base(new ASRequestRepository(con))
        { }

        public ASRequestAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    // First access triggers the one full-table load.
                    _myAggregates = new ASRequestAggregate(LoadAll());
                }

                return _myAggregates;
            }
        }

        /// <summary>
        /// Same open-only-if-closed and null-on-failure behaviour as the other services.
        /// </summary>
        public ASRequestAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
			ASRequestAggregate myEntities = null;
			bool ownConnectionUsed = false;
            try
            {
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    ownConnectionUsed = true;
                    this.Repository.Connection.Open();
                }

                // Raw query rows wrapped into an ASRequestAggregate.
                myEntities = new ASRequestAggregate(this.Repository.LoadByQuery(qry, trans));
            }
            catch (System.Exception myException)
            {    
                log.Error("Error loading ASRequest by query", myException);
            }
            finally
            {
                      //just close connection if there was created one in this method
                    if (ownConnectionUsed)
                    {
                        // Only a connection opened by this call is closed.
                        this.Repository.Connection.Close();
                    }
            }

            
            return myEntities;
        }

        #region Static helper methods

        /// <summary>
        /// Opens a dedicated connection for one query and disposes it via using; failures end as
        /// null.
        /// </summary>
        public static ASRequestAggregate getByQuery(string connectionString, string qry)
        {
            ASRequestAggregate myEntities = null;

            try
            {
                using (MySqlConnection myConnection = new MySqlConnection(connectionString))
                {
                    myConnection.Open();
                    ASRequestService service = new ASRequestService(myConnection);
                    myEntities = service.LoadByQuery(qry, null);
                }
            }
            catch (System.Exception myException)
            {
                log.Error(string.Format("Error getting ASRequest by query"), myException);
            }

            return myEntities;
        }

        /** save object in database */
        public static bool save(string connectionString, ASRequest obj)
        {
            // Any exception leaves this false.
            bool ret = false;
            try
            {
                using (MySqlConnection myConnection = new MySqlConnection(connectionString))
                {
                    myConnection.Open();
                    ASRequestService service = new ASRequestService(myConnection);
                    // The inherited Save's result is returned as is.
                    ret = service.Save(obj, null);
                }
            }
            catch (System.Exception myException)
            {
                log.Error(string.Format("Error saving ASRequest"), myException);
            }

            return ret;
        }

        #endregion
    }

	/// <summary>
	/// Adds lookups that turn string ids into a single ASShopArticle, throwing when the input or
	/// the load fails and returning null when nothing matches.
	/// </summary>
	public class ASShopArticleService : EntityService<ASShopArticleRepository, ASShopArticle>
    {
		private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private ASShopArticleAggregate _myAggregates = null;
		
        public ASShopArticleService(IDbConnection con)
            : base(new ASShopArticleRepository(con))
        { }

        public ASShopArticleAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    // Cached full-table load on first access.
                    _myAggregates = new ASShopArticleAggregate(LoadAll());
                }

                return _myAggregates;
            }
        }

        /// <summary>
        /// Same open-only-if-closed and null-on-failure behaviour as the other LoadByQuery methods.
        /// </summary>
        public ASShopArticleAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
			ASShopArticleAggregate myEntities = null;
			bool ownConnectionUsed = false;
            try
            {
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    ownConnectionUsed = true;
                    this.Repository.Connection.Open();
                }

                // Raw query rows wrapped into an ASShopArticleAggregate.
                myEntities = new ASShopArticleAggregate(this.Repository.LoadByQuery(qry, trans));
            }
            catch (System.Exception myException)
            {    
                log.Error("Error loading ASShopArticle by query", myException);
            }
            finally
            {
                      //just close connection if there was created one in this method
                    if (ownConnectionUsed)
                    {
                        // Closes only a connection opened here.
                        this.Repository.Connection.Close();
                    }
            }

            
            return myEntities;
        }

        #region Static helper methods

        /// <summary>
        /// Used by both loadShopArticle overloads; its null return on failure is what makes them
        /// throw.
        /// </summary>
        public static ASShopArticleAggregate getByQuery(string connectionString, string qry)
        {
            ASShopArticleAggregate myEntities = null;

            try
            {
                using (MySqlConnection myConnection = new MySqlConnection(connectionString))
                {
                    myConnection.Open();
                    ASShopArticleService service = new ASShopArticleService(myConnection);
                    myEntities = service.LoadByQuery(qry, null);
                }
            }
            catch (System.Exception myException)
            {
                log.Error(string.Format("Error getting ASShopArticle by query"), myException);
            }

            return myEntities;
        }

        /** save object in database */
        public static bool save(string connectionString, ASShopArticle obj)
        {
            // Exceptions give false instead of propagating.
            bool ret = false;
            try
            {
                using (MySqlConnection myConnection = new MySqlConnection(connectionString))
                {
                    myConnection.Open();
                    ASShopArticleService service = new ASShopArticleService(myConnection);
                    // Save runs without a transaction.
                    ret = service.Save(obj, null);
                }
            }
            catch (System.Exception myException)
            {
                log.Error(string.Format("Error saving ASShopArticle"), myException);
            }

            return ret;
        }

       /** get a shop article by idShopArticle  */
        public static ASShopArticle loadShopArticle(string connectionString, String id)
        {
            // Result stays null when the query succeeds but finds no row.
            ASShopArticle shopArticle = null;

            log.Debug(string.Format("Loading ShopArticle for id {0}", id));

            //only numeric ids are accepted
            long articleId;
            // Non-numeric input such as "12a" throws before any query; " 0042 " parses to 42,
            // because surrounding whitespace is allowed, and only the parsed number is formatted
            // into the SQL text.
            if (!long.TryParse(id, out articleId))
            {
                throw new Exception("Unable to load shop article!");
            }

            //load shop article for id
            string qry = string.Format("select * from tblShopArticle where idShopArticle = {0}", articleId);
            // A null aggregate means the connection or query failed, which is turned into an
            // exception below, unlike an empty aggregate.
            ASShopArticleAggregate shopArticleAggregate = getByQuery(connectionString, qry);

            //aggregate was loaded
            if (shopArticleAggregate != null)
            {
                //shop article was found
                if (shopArticleAggregate.Count > 0)
                {
                    // Only the first row is used if the query returns several.
                    shopArticle = shopArticleAggregate[0];
                }
                else
                {
                    // A missing article is logged at debug level and the method returns null.
                    log.Debug(string.Format("No shop article with id {0} found!", id));
                }

            }
            else
            {
                // Load failure is reported with the same message as bad input, so callers cannot
                // tell the two apart by message.
                throw new Exception("Unable to load shop article!");
            }


            return shopArticle;
        }
		
       /** get a shop article by idShop, project name, module id  */
        public static ASShopArticle loadShopArticle(string connectionString, WebProjects projects, String shopId, String project, String module)
        {
            // Stays null when the project, module and shop combination has no article.
            ASShopArticle shopArticle = null;
			
            log.Debug(string.Format("Loading ShopArticle for shopId {0}, project {1} and module {2}", shopId, project, module));
			
			// Project and module are resolved through WebProjects first, and the SQL uses the
			// resolved Projectname and ModuleID rather than the raw strings, so callers may pass
			// either form the lookups accept.
			WebProject myProject = projects.getProjectByIdOrDesc(project);
			if (myProject == null) throw new Exception("Unable to determine project information!");
			
			LPModule myModule = myProject.getModuleByIdOrName(module);
			if (myModule == null) throw new Exception("Unable to determine module information!");			
			
            //only numeric shop ids are accepted
            long shopIdValue;
            // Same numeric rule as the id overload: non-numeric shopId throws before any query
            // runs.
            if (!long.TryParse(shopId, out shopIdValue))
            {
                throw new Exception("Unable to load shop article!");
            }

            // The two string values are escaped and placed inside single quotes; the shop id is a
            // parsed long and goes in unquoted.
            string qry = "select SA.* from tblShopArticle SA inner join tblProject P on P.idProject = SA.idxProject where P.Projectname = '" + EscapeSqlValue(myProject.Projectname) + "' and SA.ModuleId = '" + EscapeSqlValue(myModule.ModuleID) + "' and SA.idxShop = " + shopIdValue;
            ASShopArticleAggregate shopArticleAggregate = getByQuery(connectionString, qry);

            //aggregate was loaded
            if (shopArticleAggregate != null)
            {
                //shop article was found
                if (shopArticleAggregate.Count > 0)
                {
                    // If several articles match, the first row returned is used.
                    shopArticle = shopArticleAggregate[0];
                }
                else
                {
                    log.Debug("No shop article found!");
                }

            }
            else
            {
                // A null aggregate from getByQuery becomes an exception here.
                throw new Exception("Unable to load shop article!");
            }


            return shopArticle;
        }

        /** escape a value for use inside a quoted sql string literal */
        private static string EscapeSqlValue(object value)
        {
            // A null value becomes an empty string, which in the query produces the empty literal
            // ''.
            if (value == null)
            {
                return "";
            }

            // ToString lets non-string values be escaped too; MySqlHelper.EscapeString escapes
            // quotes and backslashes, so the result is only meant to sit inside a quoted literal.
            return MySqlHelper.EscapeString(value.ToString());
        }
		
        #endregion
    }

	/// <summary>
	/// Query and cache service for ASShop rows, without static helpers.
	/// </summary>
	public class ASShopService : EntityService<ASShopRepository, ASShop>
    {
		private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private ASShopAggregate _myAggregates = null;
		
        public ASShopService(IDbConnection con)
            : base(new ASShopRepository(con))
        { }

        public ASShopAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    // Loaded once on first read.
                    _myAggregates = new ASShopAggregate(LoadAll());
                }

                return _myAggregates;
            }
        }

        /// <summary>
        /// Opens the connection only if closed and returns null after any error.
        /// </summary>
        public ASShopAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
			ASShopAggregate myEntities = null;
			bool ownConnectionUsed = false;
            try
            {
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    ownConnectionUsed = true;
                    this.Repository.Connection.Open();
                }

                // Repository rows for the query text wrapped into the aggregate.
                myEntities = new ASShopAggregate(this.Repository.LoadByQuery(qry, trans));
            }
            catch (System.Exception myException)
            {    
                log.Error("Error loading ASShop by query", myException);
            }
            finally
            {
                      //just close connection if there was created one in this method
                    if (ownConnectionUsed)
                    {
                        // Matches the opening decision made above.
                        this.Repository.Connection.Close();
                    }
            }

            
            return myEntities;
        }
    }

	/// <summary>
	/// Query and cache service for ASUserNotification rows with static per-call connection helpers.
	/// </summary>
	public class ASUserNotificationService : EntityService<ASUserNotificationRepository, ASUserNotification>
    {
		private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private ASUserNotificationAggregate _myAggregates = null;
		
        public ASUserNotificationService(IDbConnection con)
            : base(new ASUserNotificationRepository(con))
        { }

        public ASUserNotificationAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    // One full-table load, reused on later reads.
                    _myAggregates = new ASUserNotificationAggregate(LoadAll());
                }

                return _myAggregates;
            }
        }

        /// <summary>
        /// Same open-only-if-closed and null-on-failure behaviour.
        /// </summary>
        public ASUserNotificationAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
			ASUserNotificationAggregate myEntities = null;
			bool ownConnectionUsed = false;
            try
            {
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    ownConnectionUsed = true;
                    this.Repository.Connection.Open();
                }

                // Raw query rows wrapped into an ASUserNotificationAggregate.
                myEntities = new ASUserNotificationAggregate(this.Repository.LoadByQuery(qry, trans));
            }
            catch (System.Exception myException)
            {    
                log.Error("Error loading ASUserNotification by query", myException);
            }
            finally
            {
                      //just close connection if there was created one in this method
                    if (ownConnectionUsed)
                    {
                        // Only closes a connection opened by this call.
                        this.Repository.Connection.Close();
                    }
            }

            
            return myEntities;
        }

        #region Static helper methods

        /// <summary>
        /// Opens and disposes a dedicated connection; null covers every failure.
        /// </summary>
        public static ASUserNotificationAggregate getByQuery(string connectionString, string qry)
        {
            ASUserNotificationAggregate myEntities = null;

            try
            {
                using (MySqlConnection myConnection = new MySqlConnection(connectionString))
                {
                    myConnection.Open();
                    ASUserNotificationService service = new ASUserNotificationService(myConnection);
                    myEntities = service.LoadByQuery(qry, null);
                }
            }
            catch (System.Exception myException)
            {
                log.Error(string.Format("Error getting ASUserNotification by query"), myException);
            }

            return myEntities;
        }

        /** save object in database */
        public static bool save(string connectionString, ASUserNotification obj)
        {
            // Stays false when any step throws.
            bool ret = false;
            try
            {
                using (MySqlConnection myConnection = new MySqlConnection(connectionString))
                {
                    myConnection.Open();
                    ASUserNotificationService service = new ASUserNotificationService(myConnection);
                    // Returns whatever the inherited Save reports.
                    ret = service.Save(obj, null);
                }
            }
            catch (System.Exception myException)
            {
                log.Error(string.Format("Error saving ASUserNotification"), myException);
            }

            return ret;
        }

        #endregion
    }

	/// <summary>
	/// Query and cache service for ASUser rows, without static helpers.
	/// </summary>
	public class ASUserService : EntityService<ASUserRepository, ASUser>
    {
		private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private ASUserAggregate _myAggregates = null;
		
        public ASUserService(IDbConnection con)
            : base(new ASUserRepository(con))
        { }

        public ASUserAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    // Full-table load on first access only.
                    _myAggregates = new ASUserAggregate(LoadAll());
                }

                return _myAggregates;
            }
        }

        /// <summary>
        /// Opens the connection only if closed; a failure is logged and yields null.
        /// </summary>
        public ASUserAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
			ASUserAggregate myEntities = null;
			bool ownConnectionUsed = false;
            try
            {
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    ownConnectionUsed = true;
                    this.Repository.Connection.Open();
                }

                // Repository rows for the raw query wrapped into an ASUserAggregate.
                myEntities = new ASUserAggregate(this.Repository.LoadByQuery(qry, trans));
            }
            catch (System.Exception myException)
            {    
                log.Error("Error loading ASUser by query", myException);
            }
            finally
            {
                      //just close connection if there was created one in this method
                    if (ownConnectionUsed)
                    {
                        // Leaves a caller-opened connection open.
                        this.Repository.Connection.Close();
                    }
            }

            
            return myEntities;
        }
    }


}
