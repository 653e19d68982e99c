using System.Data.SqlClient;
using Xunit;

namespace DataLayer.Tests
{
    public class SqlServerQueryTests
    {
        [Fact]
        public void QueriesRunOnSqlServer()
        {
            string database = StandIn.NewDatabaseName();
            DataLayer dataLayer = new DataLayer(StandIn.CreateDatabase(database), false, true, "", "", false, "");

            dataLayer.InsertQuery("CREATE TABLE Employees (id int PRIMARY KEY, name nvarchar(max), picture varbinary(max))");
            Assert.Equal(0, dataLayer.InsertQuery("SET DATEFORMAT ymd INSERT INTO Employees (id, name) VALUES (1, 'Ann')"));
            // The overload taking a key column returns text: "0" on success here and "-1" on
            // failure further down.
            Assert.Equal("0", dataLayer.InsertQuery("INSERT INTO Employees (id, name) VALUES (2, 'Bob')", "id"));
            // This returns the affected row count, 1 here, whereas the SQLite file run gets 0.
            Assert.Equal(1, dataLayer.InsertCommandQuery("INSERT INTO Employees (id, name) VALUES (3, 'Cy')"));
            using (SqlCommand command = new SqlCommand("INSERT INTO Employees (id, name, picture) VALUES (4, @name, @picture)"))
            {
                command.Parameters.AddWithValue("@name", "Dee");
                command.Parameters.AddWithValue("@picture", new byte[] { 1, 2, 3 });
                // The caller's command runs with its own parameters, which is how the byte array
                // reaches the varbinary column.
                Assert.Equal(1, dataLayer.ExecuteNonQuery(command));
            }
            Assert.Equal(0, dataLayer.UpdateQuery("UPDATE Employees SET name = 'Eve' WHERE id = 2"));
            Assert.Equal(0, dataLayer.DeleteQuery("DELETE FROM Employees WHERE id = 1"));

            // A fresh instance on the same database sees every earlier write. After id 1 is
            // deleted the rows are 2, 3 and 4, so row 0 is the renamed Bob and row 2 is Dee with
            // her picture, with the int id read back as a long.
            var rows = new DataLayer(StandIn.ConnectionString(database), false, true, "", "", false, "").SelectQuery("SELECT * FROM Employees ORDER BY id");
            Assert.Equal(3, rows.Rows.Count);
            Assert.Equal("Eve", rows.Rows[0]["name"]);
            Assert.Equal(4L, rows.Rows[2]["id"]);
            Assert.Equal(new byte[] { 1, 2, 3 }, rows.Rows[2]["picture"]);
            // SelectQueryMaster runs against master, where sys.databases lists the test database
            // exactly once.
            Assert.Single(dataLayer.SelectQueryMaster(string.Format("SELECT database_id FROM sys.databases WHERE name = '{0}'", database)).Rows);

            Assert.Equal(-1, dataLayer.InsertQuery("INSERT INTO Missing VALUES (1)"));
            Assert.Equal("-1", dataLayer.InsertQuery("INSERT INTO Missing VALUES (1)", "id"));
            Assert.Null(dataLayer.SelectQuery("SELECT * FROM Missing"));
        }

        [Fact]
        public void InsertCommandObjectSucceedsOnlyWhenRowsChange()
        {
            string connection = StandIn.CreateDatabase(StandIn.NewDatabaseName());
            DataLayer dataLayer = new DataLayer(connection, false, true, "", "", false, "");
            dataLayer.InsertQuery("CREATE TABLE Zones (id int, name nvarchar(50))");
            using (SqlConnection con = new SqlConnection(connection))
            {
                con.Open();
                Assert.Equal(0, dataLayer.InsertCommandQuery((object)new SqlCommand("INSERT INTO Zones VALUES (1, 'Gate')", con)));
                // No row has id 2, so nothing changes and the result is -1 even though the
                // statement ran.
                Assert.Equal(-1, dataLayer.InsertCommandQuery((object)new SqlCommand("UPDATE Zones SET name = 'Door' WHERE id = 2", con)));
            }
        }

        [Fact]
        public void DefaultConstructorReadsTheHostsConnectionString()
        {
            // The table is created through AppConnection, so finding it from the parameterless
            // instance shows that both reach the same database.
            new DataLayer(StandIn.AppConnection, false, true, "", "", false, "").InsertQuery("CREATE TABLE Devices (name nvarchar(50))");
            DataLayer dataLayer = new DataLayer();
            Assert.Equal(0, dataLayer.InsertQuery("INSERT INTO Devices VALUES ('Door')"));
            Assert.Equal("Door", dataLayer.SelectQuery("SELECT name FROM Devices").Rows[0][0]);
        }
    }
}
