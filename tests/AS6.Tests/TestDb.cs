using MySql.Data.MySqlClient;

namespace AS6.Tests
{
    /// <summary>
    /// The MariaDB test server (README): each test class works in a database of its own.
    /// </summary>
    public static class TestDb
    {
        /// <summary>
        /// No database here: Create appends Database=…; so one server login serves every test
        /// database.
        /// </summary>
        public const string Server = "Server=127.0.0.1;Port=3306;Uid=as6;Pwd=as6pw;SslMode=None;";

        /// <summary>Drops and creates the database, returns its connection string.</summary>
        public static string Create(string database)
        {
            using (MySqlConnection con = new MySqlConnection(Server))
            {
                con.Open();
                // Dropping first makes each run start from an empty database; utf8mb4 holds any
                // Unicode character.
                new MySqlCommand("DROP DATABASE IF EXISTS " + database + "; CREATE DATABASE " + database + " CHARACTER SET utf8mb4", con).ExecuteNonQuery();
            }
            return Server + "Database=" + database + ";";
        }

        public static void Exec(string connectionString, string sql)
        {
            using (MySqlConnection con = new MySqlConnection(connectionString))
            {
                con.Open();
                // The sql may hold several statements separated by ';', run as one command.
                new MySqlCommand(sql, con).ExecuteNonQuery();
            }
        }
    }
}
