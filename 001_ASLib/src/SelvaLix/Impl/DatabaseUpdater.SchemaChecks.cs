/*
 * Schema and data existence checks for MySQL, each run through a caller-supplied MySqlCommand
 * whose CommandText it overwrites, so the command cannot keep an earlier query for later reuse.
 * Most checks read one scalar with ExecuteScalar and report true only when that value is neither
 * null nor an empty string. addColumn instead sends a script that adds a column only when it is
 * missing.
 */
using System;
using System.Linq;
using MySql.Data.MySqlClient;

namespace SelvaLix.Impl
{
  public static partial class DatabaseUpdater
  {
    /// <summary>
    /// A null input stays null, and string concatenation turns that null into an empty literal.
    /// </summary>
    private static string escapeSqlLiteral(string value)
    {
      return value == null ? null : MySqlHelper.EscapeString(value);
    }

    public static bool existsIndex(MySqlCommand cmd, string theTablename, string theIndexname)
    {
      cmd.CommandText = "select i.name from dbo.sysindexes i inner join dbo.sysobjects t on t.id = i.id where t.name = '" + escapeSqlLiteral(theTablename) + "' and i.name = '" + escapeSqlLiteral(theIndexname) + "'";
      object pResult = cmd.ExecuteScalar();
      // No matching row makes ExecuteScalar return null, which becomes "" here and yields false;
      // any non-empty name means the index exists.
      string pIndexname = pResult == null ? "" : pResult.ToString();
      bool pExists = false;
      if (pIndexname.Equals(""))
        pExists = false;
      else
        pExists = true;
      return pExists;
    }

    public static bool existsConstraint(MySqlCommand cmd, string constraintname)
    {
      // The name is checked before CommandText is touched, so a bad call leaves the command
      // unchanged.
      if (string.IsNullOrEmpty(constraintname))
        throw new Exception("Constraint name isn't specified!");
      cmd.CommandText = "SELECT * FROM INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS WHERE CONSTRAINT_NAME ='" + escapeSqlLiteral(constraintname) + "'";
      object o = cmd.ExecuteScalar();
      // ExecuteScalar returns null when no row matches. A database NULL comes back as DBNull,
      // whose ToString is empty, so that case is also false.
      return (o != null && o.ToString() != string.Empty);
    }

    public static bool existsTable(MySqlCommand cmd, string tablename)
    {
      if (string.IsNullOrEmpty(tablename))
        throw new Exception("Table name isn't specified!");
      // DATABASE() limits the match to the connection's current schema, so a table of the same
      // name in another schema does not count.
      cmd.CommandText = $@"
SELECT *
FROM INFORMATION_SCHEMA.TABLES
WHERE TABLE_NAME = N'{escapeSqlLiteral(tablename)}' AND TABLE_SCHEMA = Database()";
      object o = cmd.ExecuteScalar();
      return (o != null && o.ToString() != string.Empty);
    }

    public static bool existsField(MySqlCommand cmd, string tablename, string fieldname)
    {
      if (string.IsNullOrEmpty(tablename) || string.IsNullOrEmpty(fieldname))
        throw new Exception("Table or field name isn't specified!");
      cmd.CommandText = $@"
SELECT * 
FROM information_schema.COLUMNS 
WHERE TABLE_SCHEMA=DATABASE()
AND COLUMN_NAME='{escapeSqlLiteral(fieldname)}' AND TABLE_NAME='{escapeSqlLiteral(tablename)}'";
      object o = cmd.ExecuteScalar();
      return (o != null && o.ToString() != string.Empty);
    }

    public static bool existsData(MySqlCommand cmd, string tablename, string fieldname, string data)
    {
      if (string.IsNullOrEmpty(tablename) || string.IsNullOrEmpty(fieldname) || string.IsNullOrEmpty(data))
        throw new Exception("Table name, field name or data isn't specified!");
      // The table and field names go into the SQL as they are and only the value is quoted, so
      // callers must pass valid identifiers.
      cmd.CommandText = "SELECT * FROM " + tablename + " WHERE " + fieldname + " = '" + escapeSqlLiteral(data) + "'";
      object o = cmd.ExecuteScalar();
      return (o != null && o.ToString() != string.Empty);
    }

    public static bool existsData(MySqlCommand cmd, string tablename, string fieldname1, string data1, string fieldname2, string data2)
    {
      if (string.IsNullOrEmpty(tablename) || string.IsNullOrEmpty(fieldname1) || string.IsNullOrEmpty(data1) || string.IsNullOrEmpty(fieldname2) || string.IsNullOrEmpty(data2))
        throw new Exception("Table name, field name or data isn't specified!");
      // Both conditions must hold on the same row.
      cmd.CommandText = "SELECT * FROM " + tablename + " WHERE " + fieldname1 + " = '" + escapeSqlLiteral(data1) + "' AND " + fieldname2 + " = '" + escapeSqlLiteral(data2) + "'";
      object o = cmd.ExecuteScalar();
      return (o != null && o.ToString() != string.Empty);
    }

    public static bool addColumn(MySqlCommand cmd, string tablename, string colname, string datatype)
    {
      // The IF selects "SELECT 1" when the column exists and the ALTER statement otherwise, so
      // running this again does nothing. The SELECT yields 1 and returns true, while the ALTER
      // returns no rows and gives false.
      string AddColumnSql = $@"
SET @s = (SELECT IF(
    (SELECT COUNT(*)
        FROM INFORMATION_SCHEMA.COLUMNS
        WHERE table_name = '{tablename}'
        AND table_schema = DATABASE()
        AND column_name = '{colname}'
    ) > 0,
    ""SELECT 1"",
    ""ALTER TABLE {tablename} ADD {colname} {datatype}""
));

PREPARE stmt FROM @s;
EXECUTE stmt;
DEALLOCATE PREPARE stmt;";
      // This throws before anything is sent to the server.
      if (string.IsNullOrEmpty(tablename) || string.IsNullOrEmpty(colname) || string.IsNullOrEmpty(datatype))
        throw new Exception("Table name, column name or data type isn't specified!");
      cmd.CommandText = AddColumnSql;
      object o = cmd.ExecuteScalar();
      return (o != null && o.ToString() != string.Empty);
    }
  }
}
