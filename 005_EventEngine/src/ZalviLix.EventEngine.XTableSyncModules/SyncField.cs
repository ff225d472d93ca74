/*
 * Describes one column of a table being synchronized and turns it into a column definition string
 * for MySQL or MS SQL Server. The constructor fills in the name, type, length, key flag,
 * nullability and order. Precision and Scale stay 0 until they are set afterwards, which matters
 * for numeric and decimal columns. FieldType is stored in lower case, and both definition methods
 * switch on it to map it to the target system's type. They then append NOT NULL when nulls are not
 * allowed and log the result at debug level.
 */
using log4net;
using System;
using System.Linq;
using System.Reflection;

namespace ZalviLix.EventEngine.XTableSyncModules {
    public class SyncField {
        #region "Parameter"
        private string fieldType;
        private long maxLength;
        /// <summary>
        /// UseAtTarget starts true, so a field built by the constructor counts as used at the
        /// target until it is set otherwise.
        /// </summary>
        private bool useAtTarget = true;

        public string Fieldname { get; set; }
        public string FieldType {
            get { return fieldType; }
            set {
                // Lower-casing here is what lets the switch cases below be written in lower case;
                // a null value throws here.
                fieldType = value.ToLower();
            }
        }
        public int Order { get; set; }
        public bool IsPrimaryField { get; set; }
        public bool UseAtTarget { get { return useAtTarget; }
            set {
                useAtTarget = value;
            } }
        /// <summary>
        /// Both definition methods read a MaxLength below zero as an unlimited (max) length.
        /// </summary>
        public long MaxLength {
            get { return maxLength; }
            set {
                maxLength = value;
            } }
        public int Precision { get; set; }
        public int Scale { get; set; }
        /// <summary>
        /// Matching is by substring, so tinyint, smallint and bigint all count as integer, since
        /// each contains "int".
        /// </summary>
        public bool IsInteger { get { return this.FieldType.ToLower().Contains("int"); } }
        public bool IsString { get { return this.FieldType.ToLower().Contains("string"); } }
        /// <summary>
        /// Both double and decimal count here, while numeric and float do not.
        /// </summary>
        public bool IsDouble { get { return this.FieldType.ToLower().Contains("double") || this.FieldType.ToLower().Contains("decimal"); } }
        /// <summary>
        /// The substring match also covers datetime2 and smalldatetime.
        /// </summary>
        public bool IsDateTime { get { return this.FieldType.ToLower().Contains("datetime"); } }
        public bool AllowDBNull { get; set; }
        #endregion



        #region "Constructors"
        /// <summary>
        /// maxlen is an int widened into the long MaxLength; Precision and Scale are not parameters
        /// and must be set after construction for numeric and decimal columns.
        /// </summary>
        public SyncField(string fieldname, string datatype, int maxlen, bool isPrimary, bool allowDBNull, int order) {
            this.Fieldname = fieldname;
            this.FieldType = datatype;
            this.MaxLength = maxlen;
            this.IsPrimaryField = isPrimary;
            this.AllowDBNull = allowDBNull;
            this.Order = order;
        }
        #endregion



        #region "Definition of data types for different systems"
        /// <summary>
        /// Builds "name TYPE" plus an optional NOT NULL from the lower-cased FieldType; the name
        /// first passes through fitMySqlName.
        /// </summary>
        public string getColumnDefinitionForMySql() { // https://dev.mysql.com/doc/refman/8.0/en/data-types.html
            string defstr = CaltaLia.NET.SWUtilMySql.fitMySqlName(this.Fieldname) + " ";
            switch (this.FieldType.ToLower()) {
                case "char": case "varchar":
                case "nchar": case "nvarchar":
                    // (n)varchar(max) is longer than a VARCHAR can be
                    defstr += (this.MaxLength < 0 ? "LONGTEXT" : this.FieldType.ToUpper() + "(" + this.MaxLength + ")");
                    break;
                case "binary": case "varbinary": // BLOB types and varbinary(max) are longer than a VARBINARY can be (65532)
                    // Example: varbinary with MaxLength 70000 becomes LONGBLOB, and with MaxLength
                    // 100 it becomes VARBINARY(100).
                    defstr += (this.MaxLength < 0 || this.MaxLength > 65532 ? "LONGBLOB" : this.FieldType.ToUpper() + "(" + this.MaxLength + ")");
                    break;
                case "text": case "ntext": case "longtext":
                    defstr += "LONGTEXT"; break;
                case "bit": case "tinyint": case "smallint": case "int": case "bigint":
                    defstr += this.FieldType.ToUpper(); break;
                case "money":
                    defstr += "NUMERIC(19,4)"; break;
                case "double": case "float": // MySql DOUBLE is normalized to float, MS SQL float is double precision too
                    defstr += "DOUBLE"; break;
                case "real": // MS SQL real is single precision
                    defstr += "FLOAT"; break;
                case "uniqueidentifier":
                    defstr += "CHAR(36)"; break;
                case "timestamp": // MS SQL rowversion, other than the timestamp field of the sync
                    defstr += "BINARY(8)"; break;
                case "numeric": case "decimal":
                    // A negative Scale is replaced by 4, so decimal with Precision 18 and Scale -1
                    // yields DECIMAL(18,4).
                    defstr += this.FieldType.ToUpper() + "(" + this.Precision + "," + (this.Scale < 0 ? 4 : this.Scale) + ")"; break;
                case "datetime2":
                    defstr += "DATETIME"; break;
                case "smalldatetime":
                    defstr += "TIMESTAMP"; break;
                case "datetime": case "time": case "year":
                    defstr += this.FieldType.ToUpper(); break;
                case "image":
                    defstr += "LONGBLOB"; break;
                case "sql_variant":
                    defstr += "BLOB"; break;
                // The sync's own timestamp field is kept as a string of up to 30 characters.
                case "#timestamp#":
                    defstr += "VARCHAR(30)"; break;
                // Unknown types pass through unchanged with a trailing space, so a following NOT
                // NULL comes after two spaces.
                default:
                    defstr += this.FieldType + " "; break;
            }
            
            // Appended after the type in every branch, giving for example "name INT NOT NULL".
            if (!this.AllowDBNull) defstr += " NOT NULL";

            log.Debug(String.Format("Field {0} with type {1} returns DATATYPE for MySql: {2}", this.Fieldname, this.fieldType, defstr));
            return defstr;
        }

        public string getColumnDefinitionForMSSQL() { // https://docs.microsoft.com/en-us/sql/t-sql/data-types/data-types-transact-sql?view=sql-server-ver15
            // Same shape as the MySQL method, but the name goes through fitMSSQLName, and type
            // names keep the lower case of FieldType.
            string defstr = PelteLin.NET.SWUtilDB.fitMSSQLName(this.Fieldname) + " ";
            switch (this.FieldType.ToLower()) {
                case "char": case "varchar": case "binary": case "varbinary":
                    // Lengths that are negative or above 8000 become max; for example, varchar
                    // with MaxLength 9000 gives varchar(max).
                    defstr += this.FieldType + "(" + (this.MaxLength < 0 || this.MaxLength > 8000 ? "max" : this.MaxLength.ToString()) + ")"; break;
                case "nchar": case "nvarchar":
                    // The Unicode types switch to max above 4000, half the limit used for the
                    // types above.
                    defstr += this.FieldType + "(" + (this.MaxLength < 0 || this.MaxLength > 4000 ? "max" : this.MaxLength.ToString()) + ")"; break;
                case "longtext":
                    // longtext becomes nvarchar, which is nvarchar(max) when MaxLength is negative
                    // or over 4000.
                    defstr += "nvarchar(" + (this.MaxLength < 0 || this.MaxLength > 4000 ? "max" : this.MaxLength.ToString()) + ")"; break;
                case "bit": case "tinyint": case "smallint": case "int": case "bigint": case "real": case "money":
                case "datetime2": case "datetime": case "time": case "smalldatetime":
                case "image": case "sql_variant": case "text": case "ntext":
                    defstr += this.FieldType;
                    break;
                // year is kept as a plain number in smallint.
                case "year":
                    defstr += "smallint";
                    break;
                case "#timestamp#":
                    defstr += "varchar(30)"; break;
                case "timestamp": // MS SQL rowversion: the target's own could not be written, binary(8) keeps the value
                    defstr += "binary(8)"; break;
                case "numeric": case "decimal":
                    // Precision and Scale are written as they are, so with neither set after
                    // construction this gives decimal(0,0).
                    defstr += this.FieldType + "(" + this.Precision + "," + this.Scale + ")"; break;
                case "float": case "double": // MySql DOUBLE is normalized to float, MS SQL float is double precision too
                    defstr += "float"; break;
                default:
                    // As in the MySQL method, unknown types pass through with a trailing space.
                    defstr += this.FieldType + " "; break;
            }

            if (!this.AllowDBNull) defstr += " NOT NULL";

            log.Debug(String.Format("Field {0} with type {1} returns DATATYPE for MSSQL: {2}", this.Fieldname, this.fieldType, defstr));
            return defstr;
        }
        #endregion

        #region "Static variables"
        /// <summary>
        /// One logger for the class, named after the declaring type and shared by all instances.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
