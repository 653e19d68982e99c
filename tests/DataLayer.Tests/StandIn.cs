/*
 * Gives every test class a running server and fresh databases. The static constructor starts a
 * TdsServer on a temporary folder and creates DataLayerTests, and the helpers derive per-database
 * connection strings from the config one. Tests run one at a time because they share this one
 * server.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using SqlServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataLayer.Tests
{
    // Starts the SQL Server stand-in in-process, on the port of the App.config's connection string
    public static class StandIn
    {
        /// <summary>
        /// Its Initial Catalog must read exactly DataLayerTests, because ConnectionString replaces
        /// that text.
        /// </summary>
        public static readonly string AppConnection = ConfigurationManager.ConnectionStrings["MyDbConnSQLServer"].ConnectionString;

        static StandIn()
        {
            string folder = Path.Combine(Path.GetTempPath(), "DataLayerTests-" + Guid.NewGuid().ToString("N"));
            // The port is the part after the comma in Data Source, so Data Source must have the
            // form host,port.
            new TdsServer(folder).Listen(int.Parse(new SqlConnectionStringBuilder(AppConnection).DataSource.Split(',')[1]));
            CreateDatabase("DataLayerTests");
        }

        public static string ConnectionString(string database)
        {
            // If the exact catalog text is absent, AppConnection comes back unchanged.
            return AppConnection.Replace("Initial Catalog=DataLayerTests", "Initial Catalog=" + database);
        }

        public static string NewDatabaseName()
        {
            return "db" + Guid.NewGuid().ToString("N");
        }

        public static string CreateDatabase(string database)
        {
            using (SqlConnection master = new SqlConnection(ConnectionString("master")))
            {
                master.Open();
                // The database name goes in unquoted, so it must be a plain identifier like those
                // from NewDatabaseName.
                new SqlCommand("CREATE DATABASE " + database, master).ExecuteNonQuery();
            }
            return ConnectionString(database);
        }
    }
}
