/*
 * Tests DataLayer's cloud directory mode against one directory database that lists five accounts,
 * two of which point at provisioned account databases holding employees. CloudDirectory builds
 * that fixture and returns the directory's connection string. The first test opens account
 * databases through an account id. The second checks which accounts the directory queries return
 * and where the last-report stamp lands.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace DataLayer.Tests
{
    public class CloudTests
    {
        // Two TIMETRACK_CLOUD accounts with their own databases, one disabled, one expired, one without the monitor module
        private static string CloudDirectory()
        {
            string cloud = StandIn.NewDatabaseName();
            DataLayer directory = ProvisioningTests.Provision(cloud);
            string[] accounts = { StandIn.NewDatabaseName(), StandIn.NewDatabaseName() };
            // Employee numbers per account database include zeros, so a count over all five
            // employees (5) differs from a count over the nonzero ones (3).
            int[][] numbers = { new[] { 5, 0, 7 }, new[] { 3, 0 } };
            for (int a = 0; a < accounts.Length; a++)
            {
                DataLayer account = ProvisioningTests.Provision(accounts[a]);
                for (int i = 0; i < numbers[a].Length; i++)
                {
                    account.InsertQuery(string.Format("INSERT INTO Employees (idEmployees, number) VALUES ('{0}', {1})", i, numbers[a][i]));
                }
            }
            string insert = "INSERT INTO Accounts (Account_id, Client_id, AccountType_id, ConnectionString, state, ExpirationDate, ModuleMonitor, [ORDER]) VALUES ('{0}', '{1}', '{2}', '{3}', {4}, '{5}', {6}, {7})";
            directory.InsertQuery(string.Format(insert, "A1", "C1", "TIMETRACK_CLOUD", StandIn.ConnectionString(accounts[0]), 1, "2099-01-01 00:00:00", 1, 2));
            directory.InsertQuery(string.Format(insert, "A2", "C2", "TIMETRACK_CLOUD", StandIn.ConnectionString(accounts[1]), 1, "2099-01-01 00:00:00", 1, 1));
            // These three ACCESS accounts differ from the cloud ones in state, expiry or monitor
            // module, and none of them appears in the cloud listings asserted below.
            directory.InsertQuery(string.Format(insert, "A3", "C1", "ACCESS", "", 0, "2099-01-01 00:00:00", 1, 0));
            directory.InsertQuery(string.Format(insert, "A4", "C3", "ACCESS", "", 1, "2001-01-01 00:00:00", 1, 0));
            directory.InsertQuery(string.Format(insert, "A5", "C3", "ACCESS", "", 1, "2099-01-01 00:00:00", 0, 0));
            return StandIn.ConnectionString(cloud);
        }

        private static string[] Ids(DataTable accounts)
        {
            return accounts.Rows.Cast<DataRow>().Select(row => (string)row["Account_id"]).ToArray();
        }

        [Fact]
        public void ClientIdConnectsToItsAccountDatabase()
        {
            string cloud = CloudDirectory();

            // With account id A1, queries land in A1's own database, whose three employee rows
            // give the count; COUNT(*) comes back as a long.
            DataLayer account = new DataLayer(cloud, false, true, "", "", true, "A1");
            Assert.Equal(3L, account.SelectQuery("SELECT COUNT(*) FROM Employees").Rows[0][0]);
            // A disabled account and an unknown id both leave the instance unable to query, so
            // SelectQuery yields null instead of throwing.
            Assert.Null(new DataLayer(cloud, false, true, "", "", true, "A3").SelectQuery("SELECT COUNT(*) FROM Employees"));
            Assert.Null(new DataLayer(cloud, false, true, "", "", true, "unknown").SelectQuery("SELECT COUNT(*) FROM Employees"));
        }

        [Fact]
        public void DirectoryListsCountsAndStampsAccounts()
        {
            string cloud = CloudDirectory();
            // An empty account id keeps this instance on the directory database itself.
            DataLayer directory = new DataLayer(cloud, false, true, "", "", true, "");

            Assert.Equal(new[] { "A1" }, Ids(directory.GetAccountDetails("A1")));
            // A3 exists in Accounts but has state 0, so no row comes back for it.
            Assert.Empty(directory.GetAccountDetails("A3").Rows);
            Assert.Equal(new[] { "A1", "A2" }, Ids(directory.GetAccountsFromCloud()).OrderBy(id => id));
            // Three is the number of employees with a nonzero number across both account databases
            // (5 and 7, then 3); counting every row would give 5.
            Assert.Equal(3, directory.GetNumberOfUsersCloud());
            // This list is deliberately left unsorted: A2 comes before A1, matching their [ORDER]
            // values of 1 and 2.
            Assert.Equal(new[] { "A2", "A1" }, Ids(directory.GetAccountsEmployees(cloud)));

            // The stamp is applied by client id, so only A1 (client C1) gets lastReport, stored as
            // yyyy-MM-dd HH:mm:ss text, while A2 of client C2 stays null.
            directory.UpdateLastProccessCloud(new DateTime(2026, 12, 1, 8, 30, 0), "C1");
            DataTable stamped = directory.GetAccountsFromCloud();
            Assert.Equal("2026-12-01 08:30:00", stamped.Select("Account_id = 'A1'")[0]["lastReport"]);
            Assert.Equal(DBNull.Value, stamped.Select("Account_id = 'A2'")[0]["lastReport"]);
        }
    }
}
