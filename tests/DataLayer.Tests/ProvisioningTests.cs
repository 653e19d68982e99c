/*
 * Checks database provisioning and upgrades driven by CheckDatabaseVersion and the SQL scripts
 * under a given folder. Provision is shared with the other test classes. It points a DataLayer at
 * a database name and requires the check to bring that database to version 2.1.0 from the scripts
 * beside the test binaries.
 */
using System;
using System.IO;
using Xunit;

namespace DataLayer.Tests
{
    public class ProvisioningTests
    {
        /// <summary>
        /// These are the tables the provisioning scripts must create; each is probed with a SELECT,
        /// since SelectQuery returns null when a table is missing.
        /// </summary>
        private static readonly string[] Tables = { "DBVersion", "SyncToServer", "EmployeesPicture", "VisitorsPicture", "LprInfoReceived", "EmployeesQRCode", "WarningsDocuments", "Employees", "Accounts" };

        public static DataLayer Provision(string database)
        {
            DataLayer dataLayer = new DataLayer(StandIn.ConnectionString(database), false, true, "", "", false, "");
            Assert.True(dataLayer.CheckDatabaseVersion("2.1.0", AppDomain.CurrentDomain.BaseDirectory));
            return dataLayer;
        }

        [Fact]
        public void MissingDatabaseIsCreatedFromTheScripts()
        {
            // The database name is new and never created beforehand, so the check must create the
            // database before running the scripts.
            DataLayer dataLayer = Provision(StandIn.NewDatabaseName());

            Assert.True(dataLayer.CheckDatabaseExists());
            foreach (string table in Tables)
            {
                Assert.NotNull(dataLayer.SelectQuery("SELECT * FROM " + table));
            }
            Assert.Equal("2.1.0", dataLayer.GetDatabaseVersion());
        }

        [Fact]
        public void OnlyAnOlderDatabaseIsUpdated()
        {
            DataLayer dataLayer = Provision(StandIn.NewDatabaseName());
            string path = AppDomain.CurrentDomain.BaseDirectory;

            // Starting from 1.9.5, asking for 2.0.0 upgrades the database.
            dataLayer.UpdateQuery("UPDATE DBVersion SET version = '1.9.5' WHERE app = 'access'");
            Assert.True(dataLayer.CheckDatabaseVersion("2.0.0", path));
            Assert.Equal("2.0.0", dataLayer.GetDatabaseVersion());

            // An older target still returns true but never lowers the stored version.
            Assert.True(dataLayer.CheckDatabaseVersion("1.0.0", path));
            Assert.Equal("2.0.0", dataLayer.GetDatabaseVersion());

            // VERSION_NUMBER is not a comparable version, so the requested 1.0.0 is written over
            // it.
            dataLayer.UpdateQuery("UPDATE DBVersion SET version = 'VERSION_NUMBER' WHERE app = 'access'");
            Assert.True(dataLayer.CheckDatabaseVersion("1.0.0", path));
            Assert.Equal("1.0.0", dataLayer.GetDatabaseVersion());

            // A folder without the Database scripts makes the check fail and leaves the version
            // unchanged.
            string noScripts = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), StandIn.NewDatabaseName())).FullName;
            Assert.False(dataLayer.CheckDatabaseVersion("3.0.0", noScripts));
            Assert.Equal("1.0.0", dataLayer.GetDatabaseVersion());

            Directory.CreateDirectory(Path.Combine(noScripts, "Database"));
            // A script that fails against the database also fails the check, and the version is
            // not raised.
            File.WriteAllText(Path.Combine(noScripts, "Database", "update.sql"), "UPDATE NoSuchTable SET version = '3.0.0'");
            Assert.False(dataLayer.CheckDatabaseVersion("3.0.0", noScripts));
            Assert.Equal("1.0.0", dataLayer.GetDatabaseVersion());
        }
    }
}
