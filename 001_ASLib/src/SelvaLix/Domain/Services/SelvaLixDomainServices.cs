using System;
using System.Linq;
using System.Data;
using System.Text;

using MySql.Data;
using MySql.Data.MySqlClient;

using SelvaLix.DataAccess.Repositories;
using PelteLin.NET.Dapper.Domain.Services;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Aggregates;
using System.Reflection;

using log4net;

using System.IO;

namespace SelvaLix.Domain.Services
{
    /// <summary>
    /// Defines a service layer wrapper for CompanyInformation entity
    /// </summary>
    public class CompanyInformationService : EntityService<CompanyInformationRepository, CompanyInformation>
    {
        /// <summary>
        /// Filled on the first read of MyAggregates and then reused for this instance's lifetime,
        /// so rows written after that first read do not show up through it.
        /// </summary>
        private CompanyInformationAggregate _myAggregates = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="con">connection used by the repository</param>
        public CompanyInformationService(IDbConnection con) : base(new CompanyInformationRepository(con)) { }

        /// <summary>
        /// loads and returns all the data into a CompanyInformationAggregate
        /// </summary>
        public CompanyInformationAggregate MyAggregates
        {
            get
            {
               if(_myAggregates == null) _myAggregates = new CompanyInformationAggregate(LoadAll());
               return _myAggregates;
            }
        }

        /// <summary>
        /// loads the CompanyInformationData according to a lookup query specified. Use the table's alias tblCompanyInformation as qry
        /// </summary>
        /// <param name="qry"></param>
        /// <returns>CompanyInformationAggregate</returns>
        public CompanyInformationAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            CompanyInformationAggregate agg = null;
            // Set only when this method opened the connection, so a connection the caller had
            // already opened, possibly with a transaction on it, is left open on return.
            bool doClose = false;
            try
            {
                {
                    if (Repository.Connection.State == System.Data.ConnectionState.Closed)
                    {
                        doClose = true;
                        Repository.Connection.Open();
                    }
                    // Any failure in opening or loading is logged and swallowed, leaving agg null,
                    // so callers get null rather than an exception.
                    agg = new CompanyInformationAggregate(Repository.LoadByQuery(qry, trans));
                }
            }
            catch (Exception e)
            {
                log.Error("Error loading CompanyInformation by query", e);
            }
            finally
            {
                if (doClose) Repository.Connection.Close();
            }
            return agg;
        }

        /// <summary>
        /// Issues an LoadByQuery query to CompanyInformationData service by means of a connection string passed
        /// </summary>
        /// <param name="qry"></param>
        /// <returns>CompanyInformationAggregate</returns>
        public static CompanyInformationAggregate getByQuery(string connectionString, string qry)
        {
            CompanyInformationAggregate rVal = null;
            try
            {
                // The connection is opened before the service sees it, so LoadByQuery finds it
                // open and leaves closing to this using block.
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    CompanyInformationService CompanyInformationService = new CompanyInformationService(conn);
                    // LoadByQuery logs its own failures and returns null, so the catch below
                    // mainly sees errors from building or opening the connection.
                    rVal = CompanyInformationService.LoadByQuery(qry);
                }
            }
            catch (Exception e)
            {
                log.Error(String.Format("Error getting CompanyInformation by query"), e);
            }
            return rVal;
        }

        /// <summary>
        /// Issues an INSERT/UPDATE query to CompanyInformationData service by means of a connection string passed
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>boolean</returns>
        public static bool save(string connectionString, CompanyInformation obj)
        {
            bool rVal = false;
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    CompanyInformationService CompanyInformationService = new CompanyInformationService(conn);
                    // False covers both a Save that reports failure and any exception, which is
                    // logged rather than rethrown.
                    rVal = CompanyInformationService.Save(obj);
                }
            }
            catch (Exception e)
            {
                log.Error(String.Format("Error saving CompanyInformation"), e);
            }
            return rVal;
        }

        
        /// <summary>
        /// reads a tblCompanyInformation.LogoImg BLOB value and stores it on a disk file
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="destPath">path to place the output file</param>
        /// <returns>Boolean</returns>
        public static bool getLogoInto(string connectionString, string destPath, CompanyInformation ci)
        {
           // True only when a row was found and its bytes were written. An existing file at
           // destPath is removed before the query runs, so a false result can leave no file at
           // all.
           bool rVal = false;
           try
           {
               //delete the file if it exists
               if (File.Exists(destPath))
               {
                   log.Debug(String.Format("File {0} already exists and will be removed...", destPath));
                   // The file is later opened with FileMode.OpenOrCreate, which does not truncate.
                   // Without this delete, a shorter logo written over a longer old file would keep
                   // the old trailing bytes.
                   File.Delete(destPath);
               }

               //now get the LogoImg BLOB
               using (MySqlConnection mycon = new MySqlConnection(connectionString))
               {
                   // With no ci, any row holding a logo qualifies, and only the first row the
                   // reader returns is written.
                   string qry = "SELECT LogoImg FROM tblCompanyInformation WHERE LogoImg IS NOT NULL;";
                   if (ci != null) qry = String.Format("SELECT LogoImg FROM tblCompanyInformation WHERE idCompanyInformation = {0} AND LogoImg IS NOT NULL;", ci.idCompanyInformation);

                   MySqlCommand myCommand = new MySqlCommand(qry, mycon);

                   long startIndex = 0;
                   // Also sets the length of outbyte; the loop below relies on the two being
                   // equal.
                   int chunkSize = 100;
                   long retval;

                   byte[] outbyte = new byte[chunkSize];

                   // Open connection.
                   mycon.Open();

                   // Create reader. CommandBehavior.SequentialAccess is required for streaming.
                   MySqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.SequentialAccess);

                   try
                   {
                       // Read first (and only) row.
                       if (myReader.Read())
                       {
                           // Open file stream and wrap in binary writer.
                           using (FileStream outfs = new FileStream(destPath, FileMode.OpenOrCreate, FileAccess.Write))
                           {
                               using (BinaryWriter output = new BinaryWriter(outfs))
                               {
                                   startIndex = 0;
                                   // Write in pieces of 100 bytes.
                                   retval = myReader.GetBytes(0, startIndex, outbyte, 0, chunkSize);
                                   // A null buffer makes GetBytes return the field's total length
                                   // instead of copying bytes.
                                   long fieldLength = myReader.GetBytes(0, 0, null, 0, 0);
                                   // Full chunks are written while another chunk still fits before
                                   // the end. For a 250-byte logo, the loop writes the chunks at 0
                                   // and 100, the read at 200 returns 50, and the final write adds
                                   // those 50, giving 250 bytes. For exactly 200 bytes the loop
                                   // writes one chunk and the final write adds the second.
                                   while (retval == chunkSize && startIndex + chunkSize < fieldLength)
                                   {
                                       output.Write(outbyte);
                                       output.Flush();
                                       startIndex += chunkSize;
                                       retval = myReader.GetBytes(0, startIndex, outbyte, 0, chunkSize);
                                   }
                                   // Writes only as many bytes as the last read returned, so a
                                   // short final chunk carries no stale bytes from the previous
                                   // one. An empty BLOB gives retval 0 and an empty file.
                                   output.Write(outbyte, 0, (int)retval);
                                   output.Flush();
                               }
                           }
                           // Reached only after both writers are disposed, so an error while
                           // flushing or closing the file goes to the catch and the result stays
                           // false.
                           rVal = true;
                       }
                       else
                       {
                           log.Debug(String.Format("No image found"));
                       }
                   }//try
                   finally
                   {
                       // Close reader.
                       if (myReader != null) myReader.Dispose();
                   }
               }//using
           }
           catch (Exception ex)
           {
               log.Error(String.Format("Error getting logo from database"), ex);
           }
           return rVal;
       }

       /// <summary>
       /// Stores an image in a tblCompanyInformation.LogoImg BLOB column value
       /// </summary>
       /// <param name="connectionString"></param>
       /// <param name="sourcePath"></param>
       /// <returns>Boolean</returns>
       public static bool storeLogo(string connectionString, string sourcePath, CompanyInformation ci)
       {
            bool rVal = false;
            try
            {
                int id;
                // With no ci, the row with the highest idCompanyInformation is the one updated.
                if (ci == null)
                {
                    string qry = String.Format("SELECT MAX(idCompanyInformation) AS maxid FROM tblCompanyInformation;");
                    id = CaltaLia.NET.SWUtilMySql.getIntegerByQuery(connectionString, qry, "maxid", -1);
                }
                else id = ci.idCompanyInformation;

               // Open file for reading bytes.
               using (FileStream sourcefs = new FileStream(sourcePath, FileMode.Open, FileAccess.Read))
               {
                   // Wrap file stream in binary reader.
                   using (BinaryReader br = new BinaryReader(sourcefs))
                   {
                       // Read entire file into a byte array.
                       byte[] blobAsByteArray = br.ReadBytes((int)sourcefs.Length);

                       // Open the connection.
                       using (MySqlConnection conn = new MySqlConnection(connectionString))
                       {
                           //create a command to update the LogoImg BLOB for a given idCompanyInformation
                           MySqlCommand cmd = new MySqlCommand(String.Format("UPDATE tblCompanyInformation SET LogoImg = @BlobFile WHERE idCompanyInformation = {0};", id), conn);

                           // The bytes travel as a typed Blob parameter rather than inside the SQL
                           // text, so binary content needs no escaping.
                           MySqlParameter param = new MySqlParameter("@BlobFile", MySqlDbType.Blob);
                           cmd.Parameters.Add(param);
                           param.Value = blobAsByteArray;

                           // Open connection and update row.
                           conn.Open();
                           // True only when exactly one row was updated. An id that matches no row
                           // gives false without an exception.
                           rVal = cmd.ExecuteNonQuery() == 1;
                       }
                   }
               }
            }
            catch (Exception e)
            {
                log.Error(String.Format("Error storing logo in the database"), e);
            }
            return rVal;
        }

       /// <summary>
       /// Removes content from BLOB column value
       /// </summary>
       /// <param name="connectionString"></param>
       /// <param name="ci"></param>
       /// <returns>Boolean</returns>
       public static bool clearLogo(string connectionString, CompanyInformation ci)
       {
           bool rVal = false;
           try
           {
               int id;
               
               // With no ci, the row with the highest idCompanyInformation is the one cleared, the
               // same rule storeLogo uses.
               if (ci == null)
               {
                   id = CaltaLia.NET.SWUtilMySql.getIntegerByQuery(connectionString, "SELECT MAX(idCompanyInformation) AS maxid FROM tblCompanyInformation;", "maxid", -1);
               }
               else id = ci.idCompanyInformation;

               // Setting NULL rather than an empty BLOB keeps the row out of getLogoInto, whose
               // queries skip NULL logos. True only when exactly one row changed.
               rVal = CaltaLia.NET.SWUtilMySql.execQuery(connectionString, String.Format("UPDATE tblCompanyInformation SET LogoImg = NULL WHERE idCompanyInformation = {0};", id)) == 1;
           }
           catch (Exception e)
           {
               log.Error(String.Format("Error clearing logo from database"), e);
           }
           return rVal;
       }

        /// <summary>
        /// declares a static logger to be used within the class
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }

    /// <summary>
    /// Defines a service layer wrapper for CustomerInfoReferenceId entity
    /// </summary>
    public class CustomerInfoReferenceIdService : EntityService<CustomerInfoReferenceIdRepository, CustomerInfoReferenceId>
    {
         /// <summary>
         /// Filled on the first read of MyAggregates and then reused, so later database changes are
         /// not seen through this instance.
         /// </summary>
         private CustomerInfoReferenceIdAggregate _myAggregates = null;

         /// <summary>
         /// Constructor
         /// </summary>
         /// <param name="con">connection used by the repository</param>
         public CustomerInfoReferenceIdService(IDbConnection con) : base(new CustomerInfoReferenceIdRepository(con)) { }

         /// <summary>
         /// loads and returns all the data into a CustomerInfoReferenceIdAggregate
         /// </summary>
         public CustomerInfoReferenceIdAggregate MyAggregates
         {
             get
             {
                 if(_myAggregates == null) _myAggregates = new CustomerInfoReferenceIdAggregate(LoadAll());
                 return _myAggregates;
             }
         }

        /// <summary>
         /// loads the CustomerInfoReferenceIdData according to a lookup query specified. Use the table's alias tblCustomerInfoReferenceId as qry
        /// </summary>
        /// <param name="qry"></param>
        /// <returns>CustomerInfoReferenceIdAggregate</returns>
        public CustomerInfoReferenceIdAggregate LoadByQuery(string qry, IDbTransaction trans=null)
        {
            CustomerInfoReferenceIdAggregate agg = null;
            // Set only when this method opened the connection, so a caller's open connection and
            // its transaction survive the call.
            bool doClose = false;
            try
            {
                {
                    if (Repository.Connection.State == System.Data.ConnectionState.Closed)
                    {
                        doClose = true;
                        Repository.Connection.Open();
                    }
                    // On any failure the error is logged and agg stays null, so callers must check
                    // for null.
                    agg = new CustomerInfoReferenceIdAggregate(Repository.LoadByQuery(qry, trans));
                }
            }
            catch (Exception e)
            {
                log.Error("Error loading CustomerInfoReferenceId by query", e);
            }
            finally
            {
                if (doClose) Repository.Connection.Close();
            }
            return agg;
        }

        /// <summary>
         /// Issues an LoadByQuery query to CustomerInfoReferenceIdData service by means of a connection string passed
        /// </summary>
        /// <param name="qry"></param>
        /// <returns>CustomerInfoReferenceIdAggregate</returns>
        public static CustomerInfoReferenceIdAggregate getByQuery(string connectionString, string qry)
         {
             CustomerInfoReferenceIdAggregate rVal = null;
             try
             {
                 using (MySqlConnection conn = new MySqlConnection(connectionString))
                 {
                     // Opened here so LoadByQuery leaves it open, and the using block closes it.
                     conn.Open();
                     CustomerInfoReferenceIdService CustomerInfoReferenceIdService = new CustomerInfoReferenceIdService(conn);
                     rVal = CustomerInfoReferenceIdService.LoadByQuery(qry);
                 }
             }
             catch (Exception e)
             {
                 log.Error(String.Format("Error getting CustomerInfoReferenceId by query"), e);
             }
             return rVal;
         }

         /// <summary>
         /// Issues an INSERT/UPDATE query to CustomerInfoReferenceIdData service by means of a connection string passed
         /// </summary>
         /// <param name="obj"></param>
         /// <returns>boolean</returns>
         public static bool save(string connectionString, CustomerInfoReferenceId obj)
         {
             bool rVal = false;
             try
             {
                 using (MySqlConnection conn = new MySqlConnection(connectionString))
                 {
                     conn.Open();
                     CustomerInfoReferenceIdService CustomerInfoReferenceIdService = new CustomerInfoReferenceIdService(conn);
                     // False covers both a failed Save and a logged exception.
                     rVal = CustomerInfoReferenceIdService.Save(obj);
                 }
             }
             catch (Exception e)
             {
                 log.Error(String.Format("Error saving CustomerInfoReferenceId"), e);
             }
             return rVal;
         }

        
        /// <summary>
        /// declares a static logger to be used within the class
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }


    /// <summary>
    /// Defines a service layer wrapper for FieldMapping entity
    /// </summary>
    public class FieldMappingService : EntityService<FieldMappingRepository, FieldMapping>
    {
         /// <summary>
         /// Loaded once on first access and cached; later changes need a new service instance.
         /// </summary>
         private FieldMappingAggregate _myAggregates = null;

         /// <summary>
         /// Constructor
         /// </summary>
         /// <param name="con">connection used by the repository</param>
         public FieldMappingService(IDbConnection con) : base(new FieldMappingRepository(con)) { }

         /// <summary>
         /// loads and returns all the data into a FieldMappingAggregate
         /// </summary>
         public FieldMappingAggregate MyAggregates
         {
             get
             {
                 if(_myAggregates == null) _myAggregates = new FieldMappingAggregate(LoadAll());
                 return _myAggregates;
             }
         }

        /// <summary>
         /// loads the FieldMappingData according to a lookup query specified. Use the table's alias tblFieldMapping as qry
        /// </summary>
        /// <param name="qry"></param>
        /// <returns>FieldMappingAggregate</returns>
        public FieldMappingAggregate LoadByQuery(string qry, IDbTransaction trans=null)
        {
            FieldMappingAggregate agg = null;
            // Only a connection this method opened is closed again, so one opened by the caller
            // stays usable.
            bool doClose = false;
            try
            {
                {
                    if (Repository.Connection.State == System.Data.ConnectionState.Closed)
                    {
                        doClose = true;
                        Repository.Connection.Open();
                    }
                    // Errors are logged, not thrown; a null result means the load failed.
                    agg = new FieldMappingAggregate(Repository.LoadByQuery(qry, trans));
                }
            }
            catch (Exception e)
            {
                log.Error("Error loading FieldMapping by query", e);
            }
            finally
            {
                if (doClose) Repository.Connection.Close();
            }
            return agg;
        }

        /// <summary>
         /// Issues an LoadByQuery query to FieldMappingData service by means of a connection string passed
        /// </summary>
        /// <param name="qry"></param>
        /// <returns>FieldMappingAggregate</returns>
        public static FieldMappingAggregate getByQuery(string connectionString, string qry)
         {
             FieldMappingAggregate rVal = null;
             try
             {
                 using (MySqlConnection conn = new MySqlConnection(connectionString))
                 {
                     // Opening first makes LoadByQuery leave the connection alone, so the using
                     // block owns closing it.
                     conn.Open();
                     FieldMappingService FieldMappingService = new FieldMappingService(conn);
                     rVal = FieldMappingService.LoadByQuery(qry);
                 }
             }
             catch (Exception e)
             {
                 log.Error(String.Format("Error getting FieldMapping by query"), e);
             }
             return rVal;
         }

         /// <summary>
         /// Issues an INSERT/UPDATE query to FieldMappingData service by means of a connection string passed
         /// </summary>
         /// <param name="obj"></param>
         /// <returns>boolean</returns>
         public static bool save(string connectionString, FieldMapping obj)
         {
             bool rVal = false;
             try
             {
                 using (MySqlConnection conn = new MySqlConnection(connectionString))
                 {
                     conn.Open();
                     FieldMappingService FieldMappingService = new FieldMappingService(conn);
                     // False means either Save reported failure or an exception was logged.
                     rVal = FieldMappingService.Save(obj);
                 }
             }
             catch (Exception e)
             {
                 log.Error(String.Format("Error saving FieldMapping"), e);
             }
             return rVal;
         }

        
        /// <summary>
        /// declares a static logger to be used within the class
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
    

    /// <summary>
    /// Defines a service layer wrapper for PConfig entity
    /// </summary>
    public class PConfigService : EntityService<PConfigRepository, PConfig>
    {
         /// <summary>
         /// Cached after the first LoadAll, so later database changes are not reflected through
         /// this instance.
         /// </summary>
         private PConfigAggregate _myAggregates = null;

         /// <summary>
         /// Constructor
         /// </summary>
         /// <param name="con">connection used by the repository</param>
         public PConfigService(IDbConnection con) : base(new PConfigRepository(con)) { }

         /// <summary>
         /// loads and returns all the data into a PConfigAggregate
         /// </summary>
         public PConfigAggregate MyAggregates
         {
             get
             {
                 if(_myAggregates == null) _myAggregates = new PConfigAggregate(LoadAll());
                 return _myAggregates;
             }
         }

        /// <summary>
         /// loads the PConfigData according to a lookup query specified. Use the table's alias tblPConfig as qry
        /// </summary>
        /// <param name="qry"></param>
        /// <returns>PConfigAggregate</returns>
        public PConfigAggregate LoadByQuery(string qry, IDbTransaction trans=null)
        {
            PConfigAggregate agg = null;
            // Closing is limited to connections this method opened, keeping a caller's connection
            // and transaction intact.
            bool doClose = false;
            try
            {
                {
                    if (Repository.Connection.State == System.Data.ConnectionState.Closed)
                    {
                        doClose = true;
                        Repository.Connection.Open();
                    }
                    // Failures are logged and leave agg null instead of propagating.
                    agg = new PConfigAggregate(Repository.LoadByQuery(qry, trans));
                }
            }
            catch (Exception e)
            {
                log.Error("Error loading PConfig by query", e);
            }
            finally
            {
                if (doClose) Repository.Connection.Close();
            }
            return agg;
        }
        
        /// <summary>
        /// declares a static logger to be used within the class
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }

    /// <summary>
    /// Defines a service layer wrapper for PKeyGenConf entity
    /// </summary>
    public class PKeyGenConfService : EntityService<PKeyGenConfRepository, PKeyGenConf>
    {
         /// <summary>
         /// Loaded once on first access and reused for this instance's lifetime.
         /// </summary>
         private PKeyGenConfAggregate _myAggregates = null;

         /// <summary>
         /// Constructor
         /// </summary>
         /// <param name="con">connection used by the repository</param>
         public PKeyGenConfService(IDbConnection con) : base(new PKeyGenConfRepository(con)) { }

         /// <summary>
         /// loads and returns all the data into a PKeyGenConfAggregate
         /// </summary>
         public PKeyGenConfAggregate MyAggregates
         {
             get
             {
                 if(_myAggregates == null) _myAggregates = new PKeyGenConfAggregate(LoadAll());
                 return _myAggregates;
             }
         }

        /// <summary>
         /// loads the PKeyGenConfData according to a lookup query specified. Use the table's alias tblPKeyGenConf as qry
        /// </summary>
        /// <param name="qry"></param>
        /// <returns>PKeyGenConfAggregate</returns>
        public PKeyGenConfAggregate LoadByQuery(string qry, IDbTransaction trans=null)
        {
            PKeyGenConfAggregate agg = null;
            // Only a connection opened here is closed here; a caller's open connection is left as
            // it was.
            bool doClose = false;
            try
            {
                {
                    if (Repository.Connection.State == System.Data.ConnectionState.Closed)
                    {
                        doClose = true;
                        Repository.Connection.Open();
                    }
                    // Any error is logged and swallowed, so null signals a failed load.
                    agg = new PKeyGenConfAggregate(Repository.LoadByQuery(qry, trans));
                }
            }
            catch (Exception e)
            {
                log.Error("Error loading PKeyGenConf by query", e);
            }
            finally
            {
                if (doClose) Repository.Connection.Close();
            }
            return agg;
        }


        /// <summary>
        /// reads a PKeyGenConf.FileContent BLOB value and stores it on a file
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="targetFile"></param>
        /// <returns>Boolean</returns>
        public static bool getFileContentFromDBIntoFile(string connectionString, string targetFile, PKeyGenConf kgc)
        {
            // kgc must not be null. The existing targetFile is deleted before kgc is read, so a
            // null kgc still removes the file and then ends in a logged error and false.
            bool rVal = false;
            try
            {
                //delete the file if it exists
                if (File.Exists(targetFile))
                {
                    log.Debug(String.Format("File {0} already exists and will be removed...", targetFile));
                    // Required because the file is reopened with FileMode.OpenOrCreate, which
                    // keeps any old bytes past the new length.
                    File.Delete(targetFile);
                }

                //now get FileContent
                using (MySqlConnection mycon = new MySqlConnection(connectionString))
                {
                    // Rows with a NULL FileContent are excluded, so a cleared entry falls to the
                    // "No FileContent found" branch and returns false.
                    MySqlCommand myCommand = new MySqlCommand(String.Format("SELECT FileContent FROM tblPKeyGenConf WHERE idKeyGenConf = {0} AND FileContent IS NOT NULL;", kgc.idKeyGenConf), mycon);

                    long startIndex = 0;
                    int chunkSize = 100;
                    long retval;

                    byte[] outbyte = new byte[chunkSize];

                    // Open connection.
                    mycon.Open();

                    // Create reader. CommandBehavior.SequentialAccess is required for streaming.
                    MySqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.SequentialAccess);

                    try
                    {
                        // Read first (and only) row.
                        if (myReader.Read())
                        {
                            // Open file stream and wrap in binary writer.
                            using (FileStream outfs = new FileStream(targetFile, FileMode.OpenOrCreate, FileAccess.Write))
                            {
                                using (BinaryWriter output = new BinaryWriter(outfs))
                                {
                                    startIndex = 0;
                                    // Write in pieces of 100 bytes.
                                    retval = myReader.GetBytes(0, startIndex, outbyte, 0, chunkSize);
                                    // A null buffer makes GetBytes report the field's full length.
                                    long fieldLength = myReader.GetBytes(0, 0, null, 0, 0);
                                    // A 100-byte value: the first read returns 100, 0 + 100 is not
                                    // below 100, so the loop is skipped and the final write adds
                                    // all 100. A 30-byte value returns 30 and also skips the loop.
                                    while (retval == chunkSize && startIndex + chunkSize < fieldLength)
                                    {
                                        output.Write(outbyte);
                                        output.Flush();
                                        startIndex += chunkSize;
                                        retval = myReader.GetBytes(0, startIndex, outbyte, 0, chunkSize);
                                    }
                                    // Only retval bytes are written, so the tail of a short last
                                    // chunk never repeats earlier data.
                                    output.Write(outbyte, 0, (int)retval);
                                    output.Flush();
                                }
                            }
                            // Set only after the file is fully written and closed.
                            rVal = true;
                        }
                        else
                        {
                            log.Debug(String.Format("No FileContent found"));
                        }
                    }//try
                    finally
                    {
                        // Close reader.
                        if (myReader != null) myReader.Dispose();
                    }
                }//using
            }
            catch (Exception ex)
            {
                log.Error(String.Format("Error getting FileContent from database"), ex);
            }
            return rVal;
        }

        /// <summary>
        /// Stores a file in a PKeyGenConf.FileContent BLOB column value
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="sourcePath"></param>
        /// <returns>Boolean</returns>
        public static bool storeFileContentInDB(string connectionString, string sourcePath, PKeyGenConf kgc)
        {
            // The whole file is read into memory before connecting, so a missing source file fails
            // without touching the database. This overload opens and closes its own connection.
            bool rVal = false;
            try
            {
                // Open file for reading bytes.
                using (FileStream sourcefs = new FileStream(sourcePath, FileMode.Open, FileAccess.Read))
                {
                    // Wrap file stream in binary reader.
                    using (BinaryReader br = new BinaryReader(sourcefs))
                    {
                        // Read entire file into a byte array.
                        byte[] blobAsByteArray = br.ReadBytes((int)sourcefs.Length);

                        // Open the connection.
                        using (MySqlConnection conn = new MySqlConnection(connectionString))
                        {
                            //create a command to update the FileContent BLOB for a given PKeyGenConf
                            MySqlCommand cmd = new MySqlCommand(String.Format("UPDATE tblPKeyGenConf SET FileContent = @BlobFile WHERE idKeyGenConf = {0};", kgc.idKeyGenConf), conn);

                            MySqlParameter param = new MySqlParameter("@BlobFile", MySqlDbType.Blob);
                            cmd.Parameters.Add(param);
                            param.Value = blobAsByteArray;

                            // Open connection and update row.
                            conn.Open();
                            // True only when exactly one row was updated; an unknown idKeyGenConf
                            // gives false.
                            rVal = cmd.ExecuteNonQuery() == 1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(String.Format("Error storing FileContent in the database"), e);
            }
            return rVal;
        }

        /// <summary>
        /// Stores a file in a PKeyGenConf.FileContent BLOB column value
        /// </summary>
        /// <param name="con">an open connection</param>
        /// <param name="sourcePath"></param>
        /// <returns>Boolean</returns>
        public bool storeFileContentInDB(MySqlConnection con, string sourcePath, PKeyGenConf kgc)
        {
            // Works on the caller's connection as given: it must already be open and is neither
            // opened nor closed here. This instance's Repository is not used.
            bool rVal = false;
            try
            {
                // Open file for reading bytes.
                using (FileStream sourcefs = new FileStream(sourcePath, FileMode.Open, FileAccess.Read))
                {
                    // Wrap file stream in binary reader.
                    using (BinaryReader br = new BinaryReader(sourcefs))
                    {
                        // Read entire file into a byte array.
                        byte[] blobAsByteArray = br.ReadBytes((int)sourcefs.Length);

                        //create a command to update the FileContent BLOB for a given PKeyGenConf
                        MySqlCommand cmd = new MySqlCommand(String.Format("UPDATE tblPKeyGenConf SET FileContent = @BlobFile WHERE idKeyGenConf = {0};", kgc.idKeyGenConf), con);

                        // Binary content goes in as a typed Blob parameter, not as SQL text.
                        MySqlParameter param = new MySqlParameter("@BlobFile", MySqlDbType.Blob);
                        cmd.Parameters.Add(param);
                        param.Value = blobAsByteArray;

                        // Update row.
                        rVal = cmd.ExecuteNonQuery() == 1;
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(String.Format("Error storing FileContent in the database"), e);
            }
            return rVal;
        }

        /// <summary>
        /// Removes content from FileContent BLOB column value
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="kgc"></param>
        /// <returns>Boolean</returns>
        public static bool clearFileContent(string connectionString, PKeyGenConf kgc)
        {
            // A null kgc ends in a logged error and false. NULL rather than an empty BLOB makes
            // getFileContentFromDBIntoFile treat the entry as having no content.
            bool rVal = false;
            try
            {

                rVal = CaltaLia.NET.SWUtilMySql.execQuery(connectionString, String.Format("UPDATE tblPKeyGenConf SET FileContent = NULL WHERE idKeyGenConf = {0};", kgc.idKeyGenConf)) == 1;
            }
            catch (Exception e)
            {
                log.Error(String.Format("Error clearing FileContent from database"), e);
            }
            return rVal;
        }

        /// <summary>
        /// declares a static logger to be used within the class
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
    

    /// <summary>
    /// Defines a service layer wrapper for PLicence entity
    /// </summary>
    public class PLicenceService : EntityService<PLicenceRepository, PLicence>
    {
         /// <summary>
         /// Cached after the first LoadAll; later database changes need a new instance to be seen.
         /// </summary>
         private PLicenceAggregate _myAggregates = null;

         /// <summary>
         /// Constructor
         /// </summary>
         /// <param name="con">connection used by the repository</param>
         public PLicenceService(IDbConnection con) : base(new PLicenceRepository(con)) { }

         /// <summary>
         /// loads and returns all the data into a PLicenceAggregate
         /// </summary>
         public PLicenceAggregate MyAggregates
         {
             get
             {
                 if(_myAggregates == null) _myAggregates = new PLicenceAggregate(LoadAll());
                 return _myAggregates;
             }
         }

        /// <summary>
         /// loads the PLicenceData according to a lookup query specified. Use the table's alias tblPLicence as qry
        /// </summary>
        /// <param name="qry"></param>
        /// <returns>PLicenceAggregate</returns>
        public PLicenceAggregate LoadByQuery(string qry, IDbTransaction trans=null)
        {
            PLicenceAggregate agg = null;
            // Closing is limited to a connection this method opened, so one opened by the caller
            // stays open.
            bool doClose = false;
            try
            {
                {
                    if (Repository.Connection.State == System.Data.ConnectionState.Closed)
                    {
                        doClose = true;
                        Repository.Connection.Open();
                    }
                    // Errors are logged and agg stays null, so null means the load failed.
                    agg = new PLicenceAggregate(Repository.LoadByQuery(qry, trans));
                }
            }
            catch (Exception e)
            {
                log.Error("Error loading PLicence by query", e);
            }
            finally
            {
                if (doClose) Repository.Connection.Close();
            }
            return agg;
        }

        /// <summary>
        /// reads a tblPLicence.FileContent BLOB value and stores it on a file
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="targetFile"></param>
        /// <returns>Boolean</returns>
        public static bool getFileContentFromDBIntoFile(string connectionString, string targetFile, PLicence plic)
        {
            // plic must not be null. The existing targetFile is deleted before plic is read, so a
            // missing row or a null plic leaves no file and returns false.
            bool rVal = false;
            try
            {
                //delete the file if it exists
                if (File.Exists(targetFile))
                {
                    log.Debug(String.Format("File {0} already exists and will be removed...", targetFile));
                    // The output is later opened with FileMode.OpenOrCreate, which does not
                    // truncate, so this delete keeps stale trailing bytes out of the new file.
                    File.Delete(targetFile);
                }

                //now get FileContent
                using (MySqlConnection mycon = new MySqlConnection(connectionString))
                {
                    // Rows with a NULL FileContent are excluded, so a cleared licence returns
                    // false here.
                    MySqlCommand myCommand = new MySqlCommand(String.Format("SELECT FileContent FROM tblPLicence WHERE idPLicence = {0} AND FileContent IS NOT NULL;", plic.idPLicence), mycon);

                    long startIndex = 0;
                    int chunkSize = 100;
                    long retval;

                    byte[] outbyte = new byte[chunkSize];

                    // Open connection.
                    mycon.Open();

                    // Create reader. CommandBehavior.SequentialAccess is required for streaming.
                    MySqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.SequentialAccess);

                    try
                    {
                        // Read first (and only) row.
                        if (myReader.Read())
                        {
                            // Open file stream and wrap in binary writer.
                            using (FileStream outfs = new FileStream(targetFile, FileMode.OpenOrCreate, FileAccess.Write))
                            {
                                using (BinaryWriter output = new BinaryWriter(outfs))
                                {
                                    startIndex = 0;
                                    // Write in pieces of 100 bytes.
                                    retval = myReader.GetBytes(0, startIndex, outbyte, 0, chunkSize);
                                    // A null buffer makes GetBytes return the total field length.
                                    long fieldLength = myReader.GetBytes(0, 0, null, 0, 0);
                                    // A 350-byte value writes chunks at 0, 100 and 200 in the
                                    // loop; the read at 300 returns 50 and the final write adds
                                    // them, giving 350 bytes.
                                    while (retval == chunkSize && startIndex + chunkSize < fieldLength)
                                    {
                                        output.Write(outbyte);
                                        output.Flush();
                                        startIndex += chunkSize;
                                        retval = myReader.GetBytes(0, startIndex, outbyte, 0, chunkSize);
                                    }
                                    // Writing only retval bytes keeps leftover data from the
                                    // previous chunk out of the file.
                                    output.Write(outbyte, 0, (int)retval);
                                    output.Flush();
                                }
                            }
                            // Reached only after the writers are disposed, so an error while
                            // closing the file leaves the result false.
                            rVal = true;
                        }
                        else
                        {
                            log.Debug(String.Format("No FileContent found"));
                        }
                    }//try
                    finally
                    {
                        // Close reader.
                        if (myReader != null) myReader.Dispose();
                    }
                }//using
            }
            catch (Exception ex)
            {
                log.Error(String.Format("Error getting FileContent from database"), ex);
            }
            return rVal;
        }

        /// <summary>
        /// Stores a file in a PLicence.FileContent BLOB column value
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="sourcePath"></param>
        /// <returns>Boolean</returns>
        public static bool storeFileContentInDB(string connectionString, string sourcePath, PLicence plic)
        {
            // Reads the whole source file before opening a connection; this overload owns its
            // connection from open to close.
            bool rVal = false;
            try
            {
                // Open file for reading bytes.
                using (FileStream sourcefs = new FileStream(sourcePath, FileMode.Open, FileAccess.Read))
                {
                    // Wrap file stream in binary reader.
                    using (BinaryReader br = new BinaryReader(sourcefs))
                    {
                        // Read entire file into a byte array.
                        byte[] blobAsByteArray = br.ReadBytes((int)sourcefs.Length);

                        // Open the connection.
                        using (MySqlConnection conn = new MySqlConnection(connectionString))
                        {
                            //create a command to update the FileContent BLOB for a given PLicence
                            MySqlCommand cmd = new MySqlCommand(String.Format("UPDATE tblPLicence SET FileContent = @BlobFile WHERE idPLicence = {0};", plic.idPLicence), conn);

                            MySqlParameter param = new MySqlParameter("@BlobFile", MySqlDbType.Blob);
                            cmd.Parameters.Add(param);
                            param.Value = blobAsByteArray;

                            // Open connection and update row.
                            conn.Open();
                            // True only when exactly one row was updated; an unknown idPLicence
                            // gives false.
                            rVal = cmd.ExecuteNonQuery() == 1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(String.Format("Error storing FileContent in the database"), e);
            }
            return rVal;
        }
        /// <summary>
        /// Stores a file in a PLicence.FileContent BLOB column value
        /// </summary>
        /// <param name="con">an open connection</param>
        /// <param name="trans">transaction the update takes part in</param>
        /// <param name="sourcePath"></param>
        /// <returns>Boolean</returns>
        public static bool storeFileContentInDB(MySqlConnection con, MySqlTransaction trans, string sourcePath, PLicence plic)
        {
            // The connection must already be open. The command runs inside trans, so the update
            // only lasts if the caller commits; committing, rolling back and closing are all left
            // to the caller.
            bool rVal = false;
            try
            {
                // Open file for reading bytes.
                using (FileStream sourcefs = new FileStream(sourcePath, FileMode.Open, FileAccess.Read))
                {
                    // Wrap file stream in binary reader.
                    using (BinaryReader br = new BinaryReader(sourcefs))
                    {
                        // Read entire file into a byte array.
                        byte[] blobAsByteArray = br.ReadBytes((int)sourcefs.Length);

                        //create a command to update the FileContent BLOB for a given PLicence
                        MySqlCommand cmd = new MySqlCommand(String.Format("UPDATE tblPLicence SET FileContent = @BlobFile WHERE idPLicence = {0};", plic.idPLicence), con) { Transaction = trans };

                        // Binary content is passed as a typed Blob parameter instead of being
                        // placed in the SQL text.
                        MySqlParameter param = new MySqlParameter("@BlobFile", MySqlDbType.Blob);
                        cmd.Parameters.Add(param);
                        param.Value = blobAsByteArray;

                        // Update row.
                        rVal = cmd.ExecuteNonQuery() == 1;
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(String.Format("Error storing FileContent in the database"), e);
            }
            return rVal;
        }

        /// <summary>
        /// Removes content from FileContent BLOB column value
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="plic"></param>
        /// <returns>Boolean</returns>
        public static bool clearFileContent(string connectionString, PLicence plic)
        {
            bool rVal = false;
            try
            {
                // A null plic ends in a logged error and false. NULL rather than an empty BLOB
                // makes getFileContentFromDBIntoFile report no content. True only when exactly one
                // row changed.
                rVal = CaltaLia.NET.SWUtilMySql.execQuery(connectionString, String.Format("UPDATE tblPLicence SET FileContent = NULL WHERE idPLicence = {0};", plic.idPLicence)) == 1;
            }
            catch (Exception e)
            {
                log.Error(String.Format("Error clearing FileContent from database"), e);
            }
            return rVal;
        }
        
        /// <summary>
        /// declares a static logger to be used within the class
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
