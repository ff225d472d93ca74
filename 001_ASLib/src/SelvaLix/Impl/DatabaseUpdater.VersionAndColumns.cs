/*
 * Provides two schema helpers that reuse a command object supplied by the caller. One records a
 * version row. The other changes a column from varchar to nvarchar only while the catalog still
 * lists it as varchar. Both overwrite CommandText and clear the parameters, so any earlier state
 * of the command is discarded.
 */
using log4net;
using MySql.Data.MySqlClient;

namespace SelvaLix.Impl
{
    public static partial class DatabaseUpdater
    {
        public static void SetVersion(MySqlCommand cmd, int versionno, string versiontext, string versiondesc)
        {
            log.DebugFormat("DatabaseUpdater.SetVersion {0} ({1}): {2}", versionno, versiontext, versiondesc);
            // versionno is formatted into the SQL text as an integer, the two text values go
            // through parameters, and inserted takes the server's current time.
            string sql = string.Format(@"
INSERT INTO tblVersion 
  (VersionNo, Ver, VersionDesc, inserted) 
VALUES ({0}, @versiontext, @versiondesc, NOW());", versionno);

            cmd.CommandText = sql;
            // Clearing the parameters stops values from an earlier use of the shared command from
            // being sent with this statement.
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@versiontext", versiontext);
            cmd.Parameters.AddWithValue("@versiondesc", versiondesc);
            cmd.ExecuteNonQuery();
        }


        public static void ConvertVarcharToNVarchar(MySqlCommand cmd, string tablename, string fieldname, int fieldlen)
        {
            log.Debug("DatabaseUpdater.ConvertVarcharToNVarchar table " +
                    tablename + " field " + fieldname + " len " + fieldlen + "...");

            // Table and column names are used twice: as parameters in the existence check, and
            // spliced into the ALTER text, where identifiers can't be parameters. For example,
            // ("tblUser", "Name", 50) becomes ALTER COLUMN Name nvarchar(50).
            string sql =
               "IF EXISTS (SELECT * FROM sysobjects syo JOIN syscolumns syc ON syc.id = syo.id " +
                    "JOIN systypes syt ON syt.xtype = syc.xtype  WHERE syt.name = 'varchar' " +
                    "AND syo.name = @tablename AND syc.name = @fieldname) BEGIN " +
                    "ALTER TABLE " + tablename + " ALTER COLUMN " + fieldname + " nvarchar(" + fieldlen + ") " +
                    "END " + "";

            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@tablename", tablename);
            cmd.Parameters.AddWithValue("@fieldname", fieldname);
            cmd.ExecuteNonQuery();
        }
    }
}
