/*
 * Sets up log4net's console logging, then builds a DataLayer from the MyDbConnSQLServer connection
 * string. It inserts one employee whose number is one more than the current row count. It then
 * lists every employee in number order through a second DataLayer made with no arguments.
 */
using System;
using System.Configuration;
using System.Data;
using log4net.Config;

namespace DataLayerExample
{
    public class Program
    {
        public static void Main(string[] args)
        {
            BasicConfigurator.Configure();
            string connection = ConfigurationManager.ConnectionStrings["MyDbConnSQLServer"].ConnectionString;

            // the first run creates the database from the Database scripts beside this program
            DataLayer.DataLayer dataLayer = new DataLayer.DataLayer(connection, false, false, "1.0.0", AppDomain.CurrentDomain.BaseDirectory, false, "");
            // The count is taken before the insert, so with three rows present the new employee
            // gets number 4.
            int number = dataLayer.SelectQuery("SELECT * FROM Employees").Rows.Count + 1;
            dataLayer.InsertQuery(string.Format("INSERT INTO Employees (idEmployees, number) VALUES ('{0}', {1})", Guid.NewGuid(), number));

            foreach (DataRow row in new DataLayer.DataLayer().SelectQuery("SELECT * FROM Employees ORDER BY number").Rows)
            {
                Console.WriteLine("Employee {0}: number {1}", row["idEmployees"], row["number"]);
            }
        }
    }
}
