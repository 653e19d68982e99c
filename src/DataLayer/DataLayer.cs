/*
 * Wraps database access for one tenant database, which is either a SQL Server connection or a
 * SQLite connector, plus a cloud accounts database and a server-level master connection. The
 * parameterized constructor picks the tenant connection string, possibly by looking it up in the
 * cloud Accounts table, and derives the master string from it. Unless told to skip, it creates or
 * upgrades the schema once per process by running SQL scripts found under the given path. The
 * public Select/Insert/Update/Delete methods route to the SQLite connector or to Perform* methods,
 * which open a new SqlConnection per call, log and swallow exceptions, and return status codes.
 * Successful string-based writes then call sendToCloud, which can queue a Base64 copy of each
 * statement in a SyncToServer table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using Microsoft.ApplicationBlocks.Data;

using AccessUtils;

namespace DataLayer
{
    /// <summary>
    /// Every instance shares the two static flags declared further down: the once-per-process
    /// database check and the cloud-sync switch.
    /// </summary>
    public class DataLayer
    {
        /// <summary>
        /// Status codes used by most write methods. Callers in this class treat any result &gt;= 0
        /// as success, so row counts and the value 1 also count as success.
        /// </summary>
        public enum QueryResult
        {
            SUCCESS = 0,
            ERROR = -1
        };

        /// <summary>
        /// SQL Server tenant connection string read by every Perform* method and by
        /// GetDatabaseName. It is only assigned on the SQL Server path, and an empty string makes
        /// the Perform* methods return an error code without touching the server.
        /// </summary>
        private string _sqlConnection;
        /// <summary>
        /// Read by every public query method to choose between the SQLite connector and the SQL
        /// Server Perform* methods.
        /// </summary>
        private bool _useSQLite;
        /// <summary>
        /// Only created when the constructor is asked for SQLite.
        /// </summary>
        private SQLiteConnector sqliteConnector;

        /// <summary>
        /// Connection to the accounts database. The account lookup methods skip their query and
        /// return their empty result while this is an empty string.
        /// </summary>
        public string CloudConnectionString
        {
            get; set;
        }

        /// <summary>
        /// Server-level connection without a database, built by the constructor from the tenant
        /// string. Example: "Server=s;Database=db;User Id=u;Password=p" gives "Server=s;User
        /// Id=u;Password=p". The dropped second part is the one GetDatabaseName reads as the
        /// database name. This string is used for the sys.databases lookup and for CREATE DATABASE.
        /// </summary>
        public string MasterConnectionString
        {
            get; set;
        }

        /// <summary>
        /// In cloud mode sqlConnection is the accounts database, and the tenant string is fetched
        /// by clientId. Otherwise sqlConnection is the tenant string itself. appVersion and path
        /// feed CheckDatabaseVersion.
        /// </summary>
        public DataLayer(string sqlConnection, bool UseSQLLite, bool ignoreCheckDatabase, string appVersion, string path, bool useCloud, string clientId)
        {
            if (useCloud)
            {
                // The argument is moved into CloudConnectionString and cleared. With an empty
                // clientId, or an account that is not found, the tenant string stays "" and every
                // Perform* call returns an error code.
                CloudConnectionString = sqlConnection;
                sqlConnection = "";

                if (clientId != "")
                {
                    sqlConnection = this.GetConnectionStringFromAccountID(clientId);
                }
            }


            // The master string is only derived when there are at least four ;-separated parts.
            // With fewer parts MasterConnectionString keeps its previous value, null for a new
            // instance.
            if (sqlConnection != "")
            {
                try
                {
                    string[] connectionParts = sqlConnection.Split(';');
                    if (connectionParts.Length > 3)
                    {
                        MasterConnectionString = string.Format("{0};{1};{2}", connectionParts[0], connectionParts[2], connectionParts[3]);
                    }
                }
                catch (Exception ex)
                {

                    AccessUtils.AccessUtils.Log.Error("SetConnection: " + ex.Message, ex);
                }
            }


            // In SQLite mode the string goes to the connector, and _sqlConnection is left
            // unassigned.
            if (UseSQLLite)
            {
                sqliteConnector = new SQLiteConnector(sqlConnection);
                _useSQLite = true;
            }
            else
            {
                _useSQLite = false;
                _sqlConnection = sqlConnection;
            }

            // The flag is static, so skipping the check here also skips it for every later
            // instance in the same process.
            if (ignoreCheckDatabase)
            {
                alreadyCheckDatabase = true;
            }

            // The schema check runs at most once per process, and never for cloud instances. The
            // flag is set even when CheckDatabaseVersion returns false, so a failed upgrade is not
            // retried by later instances.
            if (sqlConnection != "" && !alreadyCheckDatabase && !useCloud)
            {
                // Only the text before the first semicolon is logged, not the whole connection
                // string.
                AccessUtils.AccessUtils.Log.Debug("sqlConnection: " + sqlConnection.Split(';')[0]);                
                CheckDatabaseVersion(appVersion, path);
                alreadyCheckDatabase = true;
            }            
        }


        /// <summary>
        /// Returns the ConnectionString column of the first active (state &gt; 0) Accounts row
        /// whose Account_id matches. With a single parameter, the IN clause acts as equality.
        /// Returns "" when nothing matches, when CloudConnectionString is empty, or when the query
        /// throws (the error is logged).
        /// </summary>
        private string GetConnectionStringFromAccountID(string pAccountID)
        {
            string connectionString = "";

            string query = "select * from Accounts where Account_id in (@accountId) and state > 0 ";
            
            try
            {
                if (CloudConnectionString != "")
                {
                    try
                    {
                        DataSet ds = null;
                        using (SqlConnection con = new SqlConnection(CloudConnectionString))
                        {
                            ds = SqlHelper.ExecuteDataset(con, CommandType.Text, query, new SqlParameter("@accountId", pAccountID ?? ""));
                        }

                        if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                        {
                            // If several active rows share the id, only the first returned row is
                            // used.
                            connectionString = Convert.ToString(ds.Tables[0].Rows[0]["ConnectionString"]);
                        }

                    }
                    
                    catch (Exception ex)
                    {
                        AccessUtils.AccessUtils.Log.Error("", ex);
                    }
                }

            }
            catch (Exception ex)
            {

                AccessUtils.AccessUtils.Log.Error("GetConnectionStringFromAccountID: " + ex.Message, ex);
            }
            return connectionString;
        }


        /// <summary>
        /// Runs the same lookup as GetConnectionStringFromAccountID but returns the whole result
        /// table. When nothing is found or an error occurs it returns a new empty DataTable with no
        /// columns, never null.
        /// </summary>
        public DataTable GetAccountDetails(string pAccountID)
        {
            DataTable tableAccount = new DataTable();

            string query = "select * from Accounts where Account_id in (@accountId) and state > 0 ";

            try
            {
                if (CloudConnectionString != "")
                {
                    try
                    {
                        DataSet ds = null;
                        using (SqlConnection con = new SqlConnection(CloudConnectionString))
                        {
                            ds = SqlHelper.ExecuteDataset(con, CommandType.Text, query, new SqlParameter("@accountId", pAccountID ?? ""));
                        }

                        if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                        {
                            tableAccount = ds.Tables[0];
                        }

                    }
                    catch (Exception ex)
                    {
                        AccessUtils.AccessUtils.Log.Error("", ex);
                    }
                }

            }
            catch (Exception ex)
            {

                AccessUtils.AccessUtils.Log.Error("GetAccountDetails: " + ex.Message, ex);
            }
            return tableAccount;
        }

        /// <summary>
        /// Sums the employee counts of every account of that type, opening each account's own
        /// database in turn. Example: accounts with 5 and 3 counted employees give 8. An exception
        /// at any account jumps to the outer catch, so the method returns the sum accumulated
        /// before that account.
        /// </summary>
        public int GetNumberOfUsersCloud()
        {
            int number = 0;

            string query = "SELECT * FROM Accounts WHERE AccountType_id = 'TIMETRACK_CLOUD' ";
            try
            {
                if (CloudConnectionString != "")
                {
                    DataSet ds = null;
                    using (SqlConnection con = new SqlConnection(CloudConnectionString))
                    {
                        ds = SqlHelper.ExecuteDataset(con, CommandType.Text, query);
                    }

                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            string connectionString = ds.Tables[0].Rows[i]["ConnectionString"].ToString();

                            using (SqlConnection conNumUsers = new SqlConnection(connectionString))
                            {
                                // COUNT(*) yields one row with one column, which the next lines
                                // read as Rows[0][0].
                                DataSet dsNumUsers = SqlHelper.ExecuteDataset(conNumUsers, CommandType.Text, "SELECT COUNT(*) FROM Employees WHERE number <> 0 ");
                                if (dsNumUsers != null && dsNumUsers.Tables.Count > 0)
                                {
                                    DataTable table = dsNumUsers.Tables[0];
                                    if (table.Rows.Count > 0)
                                    {
                                        number += Convert.ToInt32(table.Rows[0][0]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                AccessUtils.AccessUtils.Log.Error("GetConnectionStringFromAccountID: " + ex.Message, ex);
            }

            return number;
        }

        /// <summary>
        /// Unlike GetAccountDetails, this returns null when no rows are found, on an empty cloud
        /// string, or on error, so callers must check for null.
        /// </summary>
        public DataTable GetAccountsFromCloud()
        {
            DataTable tableAcounts = null;

            string query = "SELECT * FROM Accounts WHERE AccountType_id = 'TIMETRACK_CLOUD' ";
            try
            {
                if (CloudConnectionString != "")
                {
                    DataSet ds = null;
                    using (SqlConnection con = new SqlConnection(CloudConnectionString))
                    {
                        ds = SqlHelper.ExecuteDataset(con, CommandType.Text, query);
                    }

                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        tableAcounts = ds.Tables[0];
                    }
                }

            }
            catch (Exception ex)
            {

                AccessUtils.AccessUtils.Log.Error("GetConnectionStringFromAccountID: " + ex.Message, ex);
            }
            return tableAcounts;
        }

        /// <summary>
        /// Queries the database given as the argument, not CloudConnectionString. Returns active,
        /// unexpired accounts with ModuleMonitor = 1, ordered by [ORDER] and then Account_id, or an
        /// empty DataTable otherwise.
        /// </summary>
        public DataTable GetAccountsEmployees(string connectionString)
        {
            DataTable tableAcounts = new DataTable();

            // The cutoff is this machine's local clock, formatted as yyyy-MM-dd HH:mm:ss. SET
            // DATEFORMAT ymd makes the server read that literal as year-month-day whatever its
            // language setting.
            string query = string.Format("SET DATEFORMAT ymd select * from Accounts where state > 0 and ExpirationDate > '{0}' AND ModuleMonitor = 1 ORDER BY [ORDER], Account_id", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            try
            {
                if (connectionString != "")
                {
                    try
                    {
                        DataSet ds = null;
                        using (SqlConnection con = new SqlConnection(connectionString))
                        {
                            ds = SqlHelper.ExecuteDataset(con, CommandType.Text, query);
                        }

                        if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                        {
                            tableAcounts = ds.Tables[0];
                        }

                    }
                    catch (Exception ex)
                    {
                        AccessUtils.AccessUtils.Log.Error("", ex);
                    }
                }
            }
            catch (Exception ex)
            {

                AccessUtils.AccessUtils.Log.Error("GetAccounts: " + ex.Message, ex);
            }
            return tableAcounts;
        }
        
        /// <summary>
        /// Sets lastReport on every Accounts row with the given Client_id. The date text comes from
        /// CommonDBMethods.DateTimeToString and is parsed under ymd.
        /// </summary>
        public int UpdateLastProccessCloud(DateTime lastReport, string client)
        {
            int result = 0;

            string query = "SET DATEFORMAT ymd UPDATE Accounts SET lastReport = '" + CommonDBMethods.DateTimeToString(lastReport) + "' WHERE Client_id = @clientId ";

            try
            {
                if (CloudConnectionString != "")
                {

                    using (SqlConnection con = new SqlConnection(CloudConnectionString))
                    {
                        SqlHelper.ExecuteNonQuery(con, CommandType.Text, query, new SqlParameter("@clientId", client ?? ""));
                    }

                }

            }
            catch (Exception ex)
            {

                AccessUtils.AccessUtils.Log.Error("GetConnectionStringFromAccountID: " + ex.Message, ex);
            }
            // result is never reassigned, so the method returns 0 on success and on failure alike.
            // Failures appear only in the log.
            return result;
        }

        /// <summary>
        /// Reads the value of the second ;-separated part of the SQL Server string. Example:
        /// "Server=s;Database=db;..." gives "db". It throws if there are fewer than two parts or no
        /// '=' in the second part, and it needs _sqlConnection, which only the SQL Server path
        /// sets.
        /// </summary>
        public string GetDatabaseName()
        {
            return _sqlConnection.Split(';')[1].Split('=')[1];
        }

        /// <summary>
        /// Looks the name up in sys.databases through the master connection. SelectQueryMaster
        /// returns null on a connection error, and that also yields false, which sends
        /// CheckDatabaseVersion down its create branch.
        /// </summary>
        public bool CheckDatabaseExists()
        {
            DataTable dt = this.SelectQueryMaster(string.Format("SELECT database_id FROM sys.databases WHERE Name = '{0}'; ", GetDatabaseName()));

            
            if (dt != null && dt.Rows.Count > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Returns the first column of the first matching DBVersion row, or "" when there is no row
        /// or the query failed. The version is therefore expected to be that table's first column.
        /// </summary>
        public string GetDatabaseVersion()
        {
            DataTable dt = this.SelectQuery("SELECT * FROM DBVersion WHERE app = 'access'");
            if (dt != null && dt.Rows.Count > 0)
                return dt.Rows[0][0].ToString();
            return "";
        }
        
        /// <summary>
        /// Options 0 to 3 map to sql.sql, data.sql, PT_data.sql and update.sql under path\Database.
        /// Any other option leaves fi null, and the throw from fi.FullName is caught below,
        /// returning -2. The file is read as code page 1252.
        /// </summary>
        public int RunScripts(int option, string path)
        {
            FileInfo fi = null;
            if (option == 0)
            {
                fi = new FileInfo(Path.Combine(path, "Database", "sql.sql"));
            }
            else if (option == 1)
            {
                fi = new FileInfo(Path.Combine(path, "Database", "data.sql"));
            }
            else if (option == 2)
            {
                fi = new FileInfo(Path.Combine(path, "Database", "PT_data.sql"));
            }
            else if (option == 3)
            {
                fi = new FileInfo(Path.Combine(path, "Database", "update.sql"));
            }

            string strSql = string.Empty;
            try
            {
                using (StreamReader r = new StreamReader(fi.FullName, Encoding.GetEncoding(1252)))
                {
                    strSql = r.ReadToEnd();
                }
                // The DB_NAME placeholder becomes the tenant database name. Otherwise, a script
                // that starts with "USE " loses everything before its first "IF", so it runs in
                // the database the connection already opens. If such a script has no "IF", IndexOf
                // gives -1, Remove throws, and the method returns -2.
                if (strSql.Contains("DB_NAME"))
                {
                    strSql = strSql.Replace("DB_NAME", GetDatabaseName());
                }
                else if (strSql.StartsWith("USE "))
                {
                    strSql = strSql.Remove(0, strSql.IndexOf("IF"));
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("Cannot load Update Script!! ", ex);
                // ERROR - 1 is -2, which marks a script that could not be loaded, as opposed to -1
                // for a statement that failed. CheckDatabaseVersion only tests for >= 0.
                return (int)QueryResult.ERROR - 1;
            }

            int resultado = 1;
            try
            {
                // Chunks are split only where GO has a space on both sides: "A GO B" gives "A" and
                // "B". A GO placed between line breaks instead of spaces does not split.
                string[] array = strSql.Split(new string[] { " GO " }, StringSplitOptions.RemoveEmptyEntries);
                // Empty chunks, a bare line break, and any chunk that begins with "--" are
                // skipped. A leading comment therefore skips the whole chunk, including the
                // statements after it.
                for (int i = 0; i < array.Length; i++)
                    if (array[i] != string.Empty && array[i] != "\r\n" && !array[i].StartsWith("--"))
                    {
                        try
                        {
                            // -3: the statement ran without a row count (DDL); -1 and -2: it failed
                            int inserted = this.InsertCommandQuery(array[i]);
                            // Throwing hands the failure to the catch below, which decides whether
                            // the rest of the script still runs.
                            if (inserted == -1 || inserted == -2)
                                throw new Exception("Error executing insert Query!!");
                        }
                        catch (Exception ex)
                        {
                            string errorMessage = string.Format("bool ProcessDump(Session pXpoSession, string pFilename, string pCommandSeparator, Dictionary<string, string> pReplaceables) :: Error executing Sql Command: [{0}]{1}Exception: [{2}]",
                                                                 array[i], Environment.NewLine, ex.Message);
                            AccessUtils.AccessUtils.Log.Error($"{errorMessage} : {ex.Message}", ex);


                            // Only a chunk containing this exact Zones.radius column check may
                            // fail and let the loop continue. Any other failure returns -1 at
                            // once. Each chunk runs on its own connection with no enclosing
                            // transaction, so chunks that already ran stay applied.
                            if (!array[i].Contains("select * from sys.columns where Name = N'radius' and Object_ID = Object_ID(N'Zones')"))
                                return (int)QueryResult.ERROR;
                        }
                    }

            }
            catch (Exception ex)
            {
                resultado = (int)QueryResult.ERROR;

                AccessUtils.AccessUtils.Log.Debug("ExecuteScalar: " + strSql);
                AccessUtils.AccessUtils.Log.Error("ExecuteScalar: " + ex.Message, ex);
            }
            return resultado;
        }

        /// <summary>
        /// Returns true when the database is current or was created or upgraded successfully.
        /// Returns false at the first failing step or on any exception.
        /// </summary>
        public bool CheckDatabaseVersion(string appVersion, string path)
        {
            try
            {
                AccessUtils.AccessUtils.Log.Debug("CheckDatabaseVersion ");
                bool databaseExists = CheckDatabaseExists();
                AccessUtils.AccessUtils.Log.Debug("databaseExists: " + databaseExists.ToString());
                AccessUtils.AccessUtils.Log.Debug("currentVerion: " + appVersion);
                if (databaseExists)
                {
                    string databaseVersion = GetDatabaseVersion();
                    AccessUtils.AccessUtils.Log.Debug("databaseVersion: " + databaseVersion);
                    bool updateDB = false;
                    //check version
                    if (databaseVersion == "VERSION_NUMBER" || databaseVersion == "")
                    {
                        //UPDATE NEW DATABASE THAT NO HAVE DBVERSION
                        updateDB = true;
                    }
                    else if (appVersion != "-1")
                    {
                        //UPDATE
                        try
                        {
                            // Each version becomes one number: major*10,000,000 + minor*10,000 +
                            // build. Example: "2.3.15" gives 20,030,015 and "2.10.0" gives
                            // 20,100,000, so 2.10.0 counts as newer. The scheme holds for minor up
                            // to 999 and build up to 9,999. The products are computed in int,
                            // which allows major up to 214. Fewer than three parts or non-numeric
                            // text throws, is logged, and leaves updateDB false.
                            string[] appVersionParts = appVersion.Split('.');
                            long currentVersion = (((int.Parse(appVersionParts[0]) * 10000000) + (int.Parse(appVersionParts[1]) * 10000) + (int.Parse(appVersionParts[2]))));
                            string[] databaseVersionParts = databaseVersion.Split('.');
                            long databaseCurrentVersion = (((int.Parse(databaseVersionParts[0]) * 10000000) + (int.Parse(databaseVersionParts[1]) * 10000) + (int.Parse(databaseVersionParts[2]))));
                            if (currentVersion > databaseCurrentVersion)
                            {
                                updateDB = true;
                            }

                        }
                        catch (Exception ex)
                        {
                            AccessUtils.AccessUtils.Log.Error(ex.Message, ex);
                        }
                    }

                    // With appVersion "-1" the comparison is skipped, so only a missing or
                    // VERSION_NUMBER database version triggers the upgrade script.
                    if (updateDB)
                    {
                        AccessUtils.AccessUtils.Log.Debug("needToUpdate");
                        // The new version is written only after update.sql succeeds. The return
                        // value of that UpdateQuery is not checked.
                        int result = RunScripts(3, path);
                        if (result >= 0)
                        {
                            AccessUtils.AccessUtils.Log.Debug("success run update script");
                            UpdateQuery(string.Format("UPDATE DBVersion SET version = '{0}' WHERE app = 'access' ", appVersion));
                        }
                        else
                        {
                            AccessUtils.AccessUtils.Log.Debug("error update database");
                            return false;
                        }
                    }


                }
                else
                {
                    //CreateDatabaseIfNotExists
                    int result = ExecuteScalarMaster(string.Format("IF NOT EXISTS(SELECT * FROM sys.databases WHERE name = '{0}') CREATE DATABASE {0}; ", GetDatabaseName()));

                    // ExecuteScalarMaster gives 1 on success and -1 on failure. The IF NOT EXISTS
                    // guard makes the statement do nothing when the database already exists.
                    if (result >= 0)
                    {
                        AccessUtils.AccessUtils.Log.Debug("success CreateDatabase");

                        // Schema, base data and the PT_data script run in that order, and the
                        // chain stops at the first failure. A database left half built is not
                        // rebuilt later: the next check finds it existing and takes the upgrade
                        // branch instead.
                        result = RunScripts(0, path);
                        if (result >= 0)
                        {
                            AccessUtils.AccessUtils.Log.Debug("success create tables");

                            result = RunScripts(1, path);
                            if (result >= 0)
                            {
                                AccessUtils.AccessUtils.Log.Debug("success insert data");

                                result = RunScripts(2, path);
                                if (result >= 0)
                                {
                                    AccessUtils.AccessUtils.Log.Debug("success insert country data");
                                    // The version row is stamped only after all three scripts have
                                    // run.
                                    UpdateQuery(string.Format("UPDATE DBVersion SET version = '{0}' WHERE app = 'access' ", appVersion));
                                }
                                else
                                {
                                    AccessUtils.AccessUtils.Log.Debug("error insert country data");
                                    return false;
                                }
                            }
                            else
                            {
                                AccessUtils.AccessUtils.Log.Debug("error insert data");
                                return false;
                            }
                        }
                        else
                        {
                            AccessUtils.AccessUtils.Log.Debug("error create tables");
                            return false;
                        }
                    }
                    else
                    {
                        AccessUtils.AccessUtils.Log.Debug("error create database");
                        return false;
                    }

                }



            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error("", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when the parameterized constructor chose the SQLite connector.
        /// </summary>
        public bool SQLite
        {
            get
            {
                return _useSQLite;
            }
        }

        /// <summary>
        /// Shared by every instance. Once true, no instance in the process runs
        /// CheckDatabaseVersion from its constructor.
        /// </summary>
        private static bool alreadyCheckDatabase = false;
        /// <summary>
        /// Process-wide switch read by sendToCloud. It starts false and is changed only through
        /// SetSendToCloud.
        /// </summary>
        private static bool SendToCloud = false;

        /// <summary>
        /// Reads the MyDbConnSQLServer entry from the application configuration. A missing entry
        /// throws, which is logged as fatal and leaves _sqlConnection null. This constructor never
        /// derives MasterConnectionString, never uses SQLite and never checks the schema.
        /// </summary>
        public DataLayer()
        {
            try
            {
                _sqlConnection = System.Configuration.ConfigurationManager.ConnectionStrings["MyDbConnSQLServer"].ToString();
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Fatal("Error constructing empty DataLayer!!!", ex);
            }
        }
        
        
        
        /// <summary>
        /// Any exception from decoding or saving the image becomes -1 here, so callers always
        /// receive a status code.
        /// </summary>
        public int SaveEmployeePicture(byte[] picture, string strFileName, string picturesLocation)
        {
            try
            {
                return this.SaveEmployeePictureLocal(picture, strFileName, picturesLocation);
            }
            catch (Exception e)
            {
                AccessUtils.AccessUtils.Log.Error("saveEmployeePicture !", e);
                return (int)QueryResult.ERROR;
            }
        }

        /// <summary>
        /// Returns the first result table. Returns null when there is no tenant connection, the
        /// query failed, or it produced no result set.
        /// </summary>
        public DataTable SelectQuery(string query)
        {
            DataSet ds = new DataSet();
            if (_useSQLite)
            {
                ds = sqliteConnector.GetFromSQLiteDB(query);
            }
            else
            {
                ds = PerformSelectQuery(query);
            }
            if (ds == null) return null;
            if (ds.Tables.Count == 0) return null;
            return ds.Tables[0];
        }
        
        /// <summary>
        /// Same as SelectQuery but goes through the master connection on SQL Server. In SQLite mode
        /// it uses the same connector as SelectQuery.
        /// </summary>
        public DataTable SelectQueryMaster(string query)
        {
            DataSet ds = new DataSet();
            if (_useSQLite)
            {
                ds = sqliteConnector.GetFromSQLiteDB(query);
            }
            else
            {
                ds = PerformSelectQueryMaster(query);
            }
            if (ds == null) return null;
            if (ds.Tables.Count == 0) return null;
            return ds.Tables[0];
        }

        /// <summary>
        /// On SQL Server this returns 0 or -1 from PerformInsertQuery. In SQLite mode it passes on
        /// whatever the connector returns.
        /// </summary>
        public int InsertQuery(string query)
        {
            if (_useSQLite)
            {
                return sqliteConnector.addUpdateSQLiteDB(query);
            }
            else
            {
                return PerformInsertQuery(query);
            }
        }

        /// <summary>
        /// On SQL Server this uses the 1/-1/-2/-3 result scheme that RunScripts reads.
        /// </summary>
        public int InsertCommandQuery(string query)
        {
            if (_useSQLite)
            {
                return sqliteConnector.addUpdateSQLiteDB(query);
            }
            else
            {
                return PerformInsertCommandQuery(query);
            }
        }

        /// <summary>
        /// Always takes the SQL Server path, even in SQLite mode. The argument must be a SqlCommand
        /// that already has an open connection, because the callee only casts it and executes it.
        /// </summary>
        public int InsertCommandQuery(Object sqlCommand)
        {
            return PerformInsertCommandQuery(sqlCommand);
        }

        /// <summary>
        /// On SQL Server this returns "0" or "-1". primaryKey is used only in log messages, and
        /// this path does not call sendToCloud.
        /// </summary>
        public string InsertQuery(string query, string primaryKey)
        {
            if (_useSQLite)
            {
                return sqliteConnector.addUpdateSQLiteDB(query).ToString();
            }
            else
            {
                return PerformInsertQuery(query, primaryKey);
            }
        }

        /// <summary>
        /// On SQL Server this returns 0 or -1 from PerformDeleteQuery.
        /// </summary>
        public int DeleteQuery(string query)
        {
            if (_useSQLite)
            {
                return sqliteConnector.addUpdateSQLiteDB(query);
            }
            else
            {
                return PerformDeleteQuery(query);
            }
        }

        /// <summary>
        /// On SQL Server this returns 0 or -1 from PerformUpdateQuery.
        /// </summary>
        public int UpdateQuery(string query)
        {
            if (_useSQLite)
            {
                return sqliteConnector.addUpdateSQLiteDB(query);
            }
            else
            {
                return PerformUpdateQuery(query);
            }
        }
        

        /// <summary>
        /// Creates the folder if needed, rejects names that resolve outside it, then decodes the
        /// bytes as an image and writes it to disk.
        /// </summary>
        private int SaveEmployeePictureLocal(byte[] picture, string strFileName, string picturesLocation)
        {
            if (!Directory.Exists(picturesLocation))
            {
                Directory.CreateDirectory(picturesLocation);
            }
            string imageName = Path.Combine(picturesLocation, strFileName);
            // Path.Combine returns a rooted strFileName unchanged, so absolute paths are caught
            // here along with names such as "..\x.jpg".
            if (!IsInsideFolder(picturesLocation, imageName))
            {
                AccessUtils.AccessUtils.Log.Error("saveEmployeePicture: invalid file name " + strFileName);
                return (int)QueryResult.ERROR;
            }
            // Bytes that are not a valid image make the Bitmap constructor throw, and
            // SaveEmployeePicture turns that into -1.
            Bitmap bm = Bytes2Bitmap(picture);
            bm.Save(imageName);
            return (int)QueryResult.SUCCESS;
        }
        /// <summary>
        /// The GUID key and timestamp are formatted into the SQL text, while the id, file name and
        /// bytes are passed as parameters. A null picture throws at picture.Length, which is caught
        /// and logged. The ExecuteNonQuery result is not returned, so failures appear only in the
        /// log. Like every SqlCommand-based write here, this one does not call sendToCloud.
        /// </summary>
        public void saveEmployeePictureToDatabase(string filename, byte[] picture, string idEmployees)
        {
            string itemKey = Guid.NewGuid().ToString();
            string query = string.Format("INSERT INTO EmployeesPicture " +
                "(idEmployeesPictures, [idEmployee], [imageName], [imageBytes], createdAt) " +
                "VALUES ('{0}', {1}, {2}, {3}, '{4}')", 
                itemKey, "@idEmployee", "@imageName", "@imageBytes", CommonDBMethods.DateTimeNowToString());
            try
            {
                // The VarBinary size is set to the array length, so the whole array is sent.
                SqlParameter sqlparam = new SqlParameter("@imageBytes", System.Data.SqlDbType.VarBinary, picture.Length);
                sqlparam.Value = picture;

                using (SqlCommand cmd = new SqlCommand(query))
                {
                    cmd.Parameters.Add(sqlparam);
                    cmd.Parameters.AddWithValue("@idEmployee", idEmployees ?? "");
                    cmd.Parameters.AddWithValue("@imageName", filename ?? "");
                    this.ExecuteNonQuery(cmd);
                }
            }
            catch (Exception e)
            {
                AccessUtils.AccessUtils.Log.Info(query);
                AccessUtils.AccessUtils.Log.Error("Error save employee picture!", e);
            }
        }

        /// <summary>
        /// Same pattern as saveEmployeePictureToDatabase, writing to VisitorsPicture keyed by
        /// idVisitors.
        /// </summary>
        public void savePictureToDatabase(string filename, byte[] picture, string idVisitors)
        {
            string itemKey = Guid.NewGuid().ToString();
            string query = string.Format("INSERT INTO VisitorsPicture " +
                "(idVisitorsPictures, [idVisitors],[imageName],[imageBytes], createdAt) " +
                "VALUES ('{0}', {1}, {2}, {3}, '{4}')", 
                itemKey, "@idVisitors", "@imageName", "@imageBytes",
                CommonDBMethods.DateTimeNowToString());
            try
            {
                SqlParameter sqlparam = new SqlParameter("@imageBytes", System.Data.SqlDbType.VarBinary, picture.Length);
                sqlparam.Value = picture;

                using (SqlCommand cmd = new SqlCommand(query))
                {
                    cmd.Parameters.Add(sqlparam);
                    cmd.Parameters.AddWithValue("@idVisitors", idVisitors ?? "");
                    cmd.Parameters.AddWithValue("@imageName", filename ?? "");
                    this.ExecuteNonQuery(cmd);
                }
            }
            catch (Exception e)
            {
                AccessUtils.AccessUtils.Log.Info(query);
                AccessUtils.AccessUtils.Log.Error("Error save visitor picture!", e);
            }
        }
        
        

        /// <summary>
        /// Returns "" without storing anything when the plate is "NO PLATE" in any letter case.
        /// Otherwise it returns the new row's GUID on success or "-1" on failure. A null plate
        /// throws at ToUpper, outside any try, so the exception reaches the caller.
        /// </summary>
        public string SaveLprPicture(string filename, byte[] picture, string plate, string idDevices)
        {
            if (plate.ToUpper() == "NO PLATE")
            {
                return "";
            }
            else
            {
                string itemKey = Guid.NewGuid().ToString();
                // plateProcessed is written as '0', so each new row starts as unprocessed. The
                // date column receives the current local time.
                string query = string.Format("INSERT INTO LprInfoReceived " +
                    "(idLprInfoReceived, [date], [plate], [imageName], [imageBytes], idDevices, plateProcessed, createdAt) " +
                    "VALUES ('{0}', '{1}', {2}, {3}, {4}, {5}, '{6}', '{7}')",
                    itemKey, CommonDBMethods.DateTimeToString(DateTime.Now), "@plate", "@imageName", "@imageBytes", "@idDevices", 0,
                    CommonDBMethods.DateTimeNowToString());

                int result = (int)QueryResult.SUCCESS;
                try
                {
                    SqlParameter sqlparam = new SqlParameter("@imageBytes", System.Data.SqlDbType.VarBinary, picture.Length);
                    sqlparam.Value = picture;

                    using (SqlCommand cmd = new SqlCommand(query))
                    {
                        cmd.Parameters.Add(sqlparam);
                        cmd.Parameters.AddWithValue("@plate", plate);
                        cmd.Parameters.AddWithValue("@imageName", filename ?? "");
                        cmd.Parameters.AddWithValue("@idDevices", idDevices ?? "");
                        result = this.ExecuteNonQuery(cmd);
                    }
                }
                catch (Exception e)
                {
                    result = (int)QueryResult.ERROR;

                    AccessUtils.AccessUtils.Log.Info(query);
                    AccessUtils.AccessUtils.Log.Error("Error add new absences!", e);
                }

                // ExecuteNonQuery returns the affected row count (1 for this insert) on success
                // and -1 on failure.
                if (result >= 0)
                {
                    //ok
                    return itemKey;
                }
                else
                {
                    return "-1";
                }

            }



        }

        /// <summary>
        /// Same pattern as the picture methods, writing to EmployeesQRCode keyed by idEmployees.
        /// </summary>
        public void saveEmployeesQRCodeToDatabase(string filename, byte[] qrCode, string idEmployees)
        {
            string itemKey = Guid.NewGuid().ToString();
            string query = string.Format("INSERT INTO EmployeesQRCode " +
                "(idEmployeesQRCode, [idEmployees], [imageName], [imageBytes], createdAt) " +
                "VALUES ('{0}', {1}, {2}, {3}, '{4}')",
                itemKey, "@idEmployees", "@imageName", "@imageBytes", CommonDBMethods.DateTimeNowToString());
            try
            {
                SqlParameter sqlparam = new SqlParameter("@imageBytes", System.Data.SqlDbType.VarBinary, qrCode.Length);
                sqlparam.Value = qrCode;

                using (SqlCommand cmd = new SqlCommand(query))
                {
                    cmd.Parameters.Add(sqlparam);
                    cmd.Parameters.AddWithValue("@idEmployees", idEmployees ?? "");
                    cmd.Parameters.AddWithValue("@imageName", filename ?? "");
                    this.ExecuteNonQuery(cmd);
                }
            }
            catch (Exception e)
            {
                AccessUtils.AccessUtils.Log.Info(query);
                AccessUtils.AccessUtils.Log.Error("Error save employee picture!", e);
            }
        }

        /// <summary>
        /// Returns the affected row count (1) on success, or -1 when the insert fails or the
        /// document array is null.
        /// </summary>
        public int SaveWarningDocumentToDatabase(string filename, byte[] document, string idWarnings)
        {
            string itemKey = Guid.NewGuid().ToString();
            string query = string.Format("INSERT INTO WarningsDocuments " +
                "(idWarningsDocuments, [idWarnings], [documentName], [documentBytes], createdAt) " +
                "VALUES ('{0}', {1}, {2}, {3}, '{4}')",
                itemKey, "@idWarnings", "@documentName", "@documentBytes", CommonDBMethods.DateTimeNowToString());

            int result = (int)QueryResult.SUCCESS;
            try
            {
                SqlParameter sqlparam = new SqlParameter("@documentBytes", System.Data.SqlDbType.VarBinary, document.Length);
                sqlparam.Value = document;

                using (SqlCommand cmd = new SqlCommand(query))
                {
                    cmd.Parameters.Add(sqlparam);
                    cmd.Parameters.AddWithValue("@idWarnings", idWarnings ?? "");
                    cmd.Parameters.AddWithValue("@documentName", filename ?? "");
                    result = this.ExecuteNonQuery(cmd);
                }
            }
            catch (Exception e)
            {
                result = (int)QueryResult.ERROR;

                AccessUtils.AccessUtils.Log.Info(query);
                AccessUtils.AccessUtils.Log.Error("Error add new absences!", e);
            }
            return result;
        }

        /// <summary>
        /// Opens a new connection for each query. Returns null when the tenant string is empty,
        /// when the query returns no result set, or on any logged exception.
        /// </summary>
        public DataSet PerformSelectQuery(string query)
        {
            DataSet ds = new DataSet();
            if (_sqlConnection == "") return null;
            try
            {
                using (SqlConnection con = new SqlConnection(_sqlConnection))
                {
                    ds = SqlHelper.ExecuteDataset(con, CommandType.Text, query);
                }

                if (ds.Tables.Count == 0)
                    return null;
                return ds;
            }
            catch (Exception ex)
            {

                AccessUtils.AccessUtils.Log.Info(query);
                AccessUtils.AccessUtils.Log.Error("Error executing select query!! ", ex);
            }
            return null;
        }

        /// <summary>
        /// Has no empty-string guard. An unset or unusable master string fails at connection time,
        /// and that failure is logged and returns null like any other error.
        /// </summary>
        public DataSet PerformSelectQueryMaster(string query)
        {
            DataSet ds = new DataSet();
            try
            {
                using (SqlConnection con = new SqlConnection(MasterConnectionString))
                {
                    ds = SqlHelper.ExecuteDataset(con, CommandType.Text, query);
                }

                if (ds.Tables.Count == 0)
                    return null;
                return ds;
            }
            catch (Exception ex)
            {

                AccessUtils.AccessUtils.Log.Info(query);
                AccessUtils.AccessUtils.Log.Error("Error executing select query!! ", ex);
            }
            return null;
        }

        /// <summary>
        /// The scalar value is discarded. The method returns 1 on success and -1 on any logged
        /// exception.
        /// </summary>
        protected int ExecuteScalarMaster(string strSql)
        {
            int resultado = 1;
            try
            {
                using (SqlConnection con = new SqlConnection(MasterConnectionString))
                {
                    SqlHelper.ExecuteScalar(con, CommandType.Text, strSql);
                }

            }
            catch (Exception e)
            {
                resultado = (int)QueryResult.ERROR;

                AccessUtils.AccessUtils.Log.Debug("ExecuteScalar: " + strSql);
                AccessUtils.AccessUtils.Log.Error("ExecuteScalar: " + e.Message, e);
            }
            return resultado;
        }
        
        /// <summary>
        /// Succeeds only when at least one row is affected. DDL statements and updates that match
        /// nothing return -1 here, unlike the string overload. An argument that is not a SqlCommand
        /// throws InvalidCastException, which also returns -1.
        /// </summary>
        private int PerformInsertCommandQuery(Object sqlCommand)
        {
            SqlCommand command = null;
            try
            {
                command = (SqlCommand)sqlCommand;
                if (command.ExecuteNonQuery() > 0)
                    return (int)QueryResult.SUCCESS;
                return (int)QueryResult.ERROR;
            }
            catch (Exception ex)
            {
                if (command != null)
                    AccessUtils.AccessUtils.Log.Info(command.CommandText);
                AccessUtils.AccessUtils.Log.Error("Error executing insert command Query!! ", ex);

                return (int)QueryResult.ERROR;
            }
        }

        /// <summary>
        /// Returns 0 when the statement reports zero or more affected rows. Statements that report
        /// no row count (-1) fall through to the error result. sendToCloud runs only on success.
        /// </summary>
        public int PerformInsertQuery(string query)
        {
            
            if (_sqlConnection == "") return (int)QueryResult.ERROR;
            try
            {
                // Lets callers write 'NULL' in formatted SQL: "VALUES ('a', 'NULL')" becomes
                // "VALUES ('a', NULL)". Any literal string 'NULL' anywhere in the statement is
                // changed the same way.
                query = query.Replace("'NULL'", "NULL");
                int i = 0;
                using (SqlConnection con = new SqlConnection(_sqlConnection))
                {
                    i = SqlHelper.ExecuteNonQuery(con, CommandType.Text, query);
                }

                if (i >= 0)
                {
                    this.sendToCloud(query, _sqlConnection);
                    return (int)QueryResult.SUCCESS;
                }
            }
            catch (Exception ex)
            {

                AccessUtils.AccessUtils.Log.Info(query);
                AccessUtils.AccessUtils.Log.Error("Error executing insert Query!! ", ex);
            }
            return (int)QueryResult.ERROR;
        }
        /// <summary>
        /// Returns 1 on success and -1 when the tenant string is empty. The remaining codes are the
        /// ones RunScripts interprets.
        /// </summary>
        public int PerformInsertCommandQuery(string query)
        {
            
            if (_sqlConnection == "") return -1;
            try
            {
                query = query.Replace("'NULL'", "NULL");
                int i = 0;
                using (SqlConnection con = new SqlConnection(_sqlConnection))
                {
                    i = SqlHelper.ExecuteNonQuery(con, CommandType.Text, query);
                }

                if (i >= 0)
                {
                    this.sendToCloud(query, _sqlConnection);
                    return 1;
                }
            }
            catch (Exception ex)
            {

                AccessUtils.AccessUtils.Log.Info(query);
                AccessUtils.AccessUtils.Log.Error("Error executing insert Query!! ", ex);
                return -2;
            }
            return -3;
        }

        /// <summary>
        /// Returns "0" whenever the statement runs without throwing, regardless of the rows
        /// affected. Returns "-1" for an empty tenant string or a logged exception. No cloud sync
        /// is queued.
        /// </summary>
        public string PerformInsertQuery(string query, string primaryKey)
        {
            if (_sqlConnection == "") return "-1";
            string result = ((int)QueryResult.ERROR).ToString();
            try
            {
                query = query.Replace("'NULL'", "NULL");
                using (SqlConnection con = new SqlConnection(_sqlConnection))
                {
                    SqlHelper.ExecuteNonQuery(con, CommandType.Text, query);
                }
                result = ((int)QueryResult.SUCCESS).ToString();
            }
            catch (Exception ex)
            {

                AccessUtils.AccessUtils.Log.Info(query);
                AccessUtils.AccessUtils.Log.Info(primaryKey);
                AccessUtils.AccessUtils.Log.Error("Error executing insert query with primary key request : " + primaryKey, ex);
                return "-1";
            }
            return result;
        }

        /// <summary>
        /// Same flow as PerformInsertQuery. A delete that matches no rows still returns 0.
        /// </summary>
        public int PerformDeleteQuery(string query)
        {
            if (_sqlConnection == "") return (int)QueryResult.ERROR;
            try
            {
                query = query.Replace("'NULL'", "NULL");
                int i = 0;
                using (SqlConnection con = new SqlConnection(_sqlConnection))
                {
                    i = SqlHelper.ExecuteNonQuery(con, CommandType.Text, query);
                }

                if (i >= 0)
                {
                    this.sendToCloud(query, _sqlConnection);
                    return (int)QueryResult.SUCCESS;
                }
            }
            catch (Exception ex)
            {

                AccessUtils.AccessUtils.Log.Info(query);
                AccessUtils.AccessUtils.Log.Error("Error executing delete Query!! ", ex);
            }
            return (int)QueryResult.ERROR;
        }

        /// <summary>
        /// Same flow as PerformInsertQuery. An update that matches no rows still returns 0.
        /// </summary>
        public int PerformUpdateQuery(string query)
        {
            if (_sqlConnection == "") return (int)QueryResult.ERROR;
            try
            {
                query = query.Replace("'NULL'", "NULL");
                int i = 0;
                using (SqlConnection con = new SqlConnection(_sqlConnection))
                {
                    i = SqlHelper.ExecuteNonQuery(con, CommandType.Text, query);
                }

                if (i >= 0)
                {
                    this.sendToCloud(query, _sqlConnection);
                    return (int)QueryResult.SUCCESS;
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Info(query);
                AccessUtils.AccessUtils.Log.Error("Error executing update Query!! ", ex);
            }
            return (int)QueryResult.ERROR;
        }

        /// <summary>
        /// Attaches a newly opened tenant connection to the caller's command and returns the
        /// affected row count, or -1 on error. The caller keeps ownership of the command, which is
        /// left pointing at a closed connection once the using block ends.
        /// </summary>
        public int ExecuteNonQuery(SqlCommand command)
        {
            if (_sqlConnection == "") return (int)QueryResult.ERROR;
            int result = 0;
            try
            {

                using (SqlConnection con = new SqlConnection(_sqlConnection))
                {
                    con.Open();
                    command.Connection = con;
                    result = command.ExecuteNonQuery();
                }

            }
            catch (Exception e)
            {
                result = (int)QueryResult.ERROR;

                AccessUtils.AccessUtils.Log.Error("ExecuteNonQuery: " + e.Message, e);
            }
            return result;
        }

        /// <summary>
        /// When the static switch is on, stores the statement as a Base64 UTF-8 string in
        /// SyncToServer in the same database, with state 0 and both timestamps set to now to the
        /// millisecond. Base64 text contains no quote characters, so the formatted literal cannot
        /// be broken by quotes in the statement. Every error is swallowed, so syncing never changes
        /// the caller's result.
        /// </summary>
        protected void sendToCloud(string strSql, string connectionString)
        {
            try
            {
                if (SendToCloud)
                {
                    try
                    {
                        // When syncing is on, every successful write waits an extra 100 ms here.
                        System.Threading.Thread.Sleep(100);
                    }
                    catch
                    { }


                    // The check is a substring match on the upper-cased text, so any statement
                    // that contains one of these words anywhere, even inside a string value, is
                    // queued.
                    if (strSql.ToUpper().Contains("INSERT") || strSql.ToUpper().Contains("UPDATE") || strSql.ToUpper().Contains("DELETE"))
                    {
                        string syncInsert = "INSERT INTO [SyncToServer] ([oid],[query],[crt_at],[upl_at],[state]) " +
                                            "VALUES ('{0}', '{1}', '{2}', '{3}', 0) ";

                        string encodedString = Base64Encode(strSql);
                        syncInsert = string.Format(syncInsert, Guid.NewGuid(), encodedString, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        using (SqlConnection con = new SqlConnection(connectionString))
                        {
                            SqlHelper.ExecuteScalar(con, CommandType.Text, syncInsert);
                        }

                    }
                }


            }
            catch
            { }
        }
        /// <summary>
        /// Encodes the text as UTF-8 bytes and then as Base64: "AB" becomes "QUI=".
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }
        private static bool IsInsideFolder(string folder, string filePath)
        {
            // The base path always ends in exactly one separator, so "C:\pics" does not accept
            // "C:\pics2\a.jpg". The length check rejects the folder itself. The comparison ignores
            // case.
            string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) && fullPath.Length > basePath.Length;
        }

        private Bitmap Bytes2Bitmap(byte[] bytes)
        {
            // The stream is not disposed because a GDI+ Bitmap needs its source stream to stay
            // open for the bitmap's lifetime.
            System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes);
            return new Bitmap(ms);
        }

        /// <summary>
        /// Encodes the image as BMP into a new byte array.
        /// </summary>
        private byte[] Bitmap2Bytes(Bitmap bmp)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            return ms.ToArray();
        }

        /// <summary>
        /// Changes the static switch, so it affects every instance in the process, including ones
        /// created earlier.
        /// </summary>
        public void SetSendToCloud(bool sendToCloud)
        {
            AccessUtils.AccessUtils.Log.Debug("SetSendToCloud: " + sendToCloud.ToString());
            SendToCloud = sendToCloud;
        }
    }

}
