/*
 * Runs DataLayer in offline mode, where a true second constructor argument selects a SQLite file.
 * It checks that statements written in SQL Server dialect still work there. Writes return 0 on
 * success and -1 on failure, and SelectQuery returns null on failure.
 */
using System.IO;
using Xunit;

namespace DataLayer.Tests
{
    public class SQLiteModeTests
    {
        [Fact]
        public void QueriesRunOnTheOfflineFile()
        {
            string file = Path.GetTempFileName();
            DataLayer dataLayer = new DataLayer("Data Source=" + file, true, true, "", "", false, "");

            Assert.Equal(0, dataLayer.InsertQuery("CREATE TABLE Employees (id INTEGER PRIMARY KEY, name TEXT, active INTEGER)"));
            // The SET DATEFORMAT ymd prefix, the SELECT @@IDENTITY suffix, and the TOP 1 with
            // 'False' further down are SQL Server forms that must still run on the SQLite file.
            Assert.Equal(0, dataLayer.InsertQuery("SET DATEFORMAT ymd INSERT INTO Employees (id, name, active) VALUES (1, 'Ann', 1)"));
            // With a key column named, the result is the string "0" rather than a generated id.
            Assert.Equal("0", dataLayer.InsertQuery("INSERT INTO Employees (id, name, active) VALUES (2, 'Bob', 0) SELECT @@IDENTITY AS id", "id"));
            Assert.Equal(0, dataLayer.InsertCommandQuery("INSERT INTO Employees (id, name, active) VALUES (3, 'Cy', 1)"));
            Assert.Equal(3, dataLayer.SelectQuery("SELECT * FROM Employees").Rows.Count);

            Assert.Equal(0, dataLayer.UpdateQuery("UPDATE Employees SET name = 'Eve' WHERE id = 2"));
            Assert.Equal("Eve", dataLayer.SelectQueryMaster("SELECT TOP 1 name FROM Employees WHERE active = 'False'").Rows[0]["name"]);

            Assert.Equal(0, dataLayer.DeleteQuery("DELETE FROM Employees WHERE id = 1"));
            Assert.Equal(2, dataLayer.SelectQuery("SELECT * FROM Employees WHERE id <> 1").Rows.Count);
            Assert.Empty(dataLayer.SelectQuery("SELECT * FROM Employees WHERE id = 1").Rows);

            Assert.Equal(-1, dataLayer.InsertQuery("INSERT INTO Missing VALUES (1)"));
            Assert.Null(dataLayer.SelectQuery("SELECT * FROM Missing"));
        }
    }
}
