/*
 * Runs SQL text against SQLite through one connection per instance, first rewriting the text by
 * plain string replacement to drop date-format settings, identity queries and TOP clauses.
 * GetFromSQLiteDB loads a query's rows into a one-table DataSet. addUpdateSQLiteDB runs a
 * non-query inside a transaction. Both open and close the same connection field on each call, and
 * both swallow errors, returning null or -1.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace DataLayer
{
    public class SQLiteConnector
    {
        private SQLiteConnection objConnectionSQLite;

        public SQLiteConnector(string conn)
        {
            objConnectionSQLite = new SQLiteConnection();
            objConnectionSQLite.ConnectionString = conn;
        }

        public DataSet GetFromSQLiteDB(string sql)
        {
            SQLiteCommand objCommand;
            SQLiteDataReader objReader = null;
            DataTable objTable = new DataTable();
            try
            {
                // Replacement also hits matching text inside string literals, so 'True' anywhere
                // becomes '1'.
                sql = sql.Replace("SET DATEFORMAT ymd ", "");
                sql = sql.Replace("SET DATEFORMAT ymd", "");
                sql = sql.Replace("\r\n", "");
                sql = sql.Replace("'True'", "'1'");
                sql = sql.Replace("'False'", "'0'");



                sql = sql.Replace("SELECT @@IDENTITY", "");
                sql = sql.Replace("getDate(),", "");
                // Removing TOP 1 makes the query return every matching row, not one.
                sql = sql.Replace("TOP 1", "");
                sql = sql.Replace("Top(1)", "");
                objConnectionSQLite.Open();
                objCommand = new SQLiteCommand(sql, objConnectionSQLite);
                objReader = objCommand.ExecuteReader();
                objTable.Load(objReader);
                objReader.Close();
                objConnectionSQLite.Close();

                System.Data.DataSet objDataSet = new DataSet();
                objDataSet.Tables.Add(objTable);
                return objDataSet;
            }
            catch
            {
                // objReader is still null if the failure came before ExecuteReader, and the empty
                // catch absorbs the exception this raises.
                try
                {
                    objReader.Close();
                    
                }
                catch
                {
                }
                objConnectionSQLite.Close();
            }

            // Reached only after a failure, so callers get null rather than an empty DataSet.
            return null;


        }

        public int addUpdateSQLiteDB(string sql)
        {

            SQLiteCommand objCommand = null;
            SQLiteTransaction objTransaction = null;

            try
            {


                // Keeps only the text before " SELECT @@IDENTITY AS ", so an insert followed by an
                // identity query runs just the insert.
                sql = sql.Split(new string[] { " SELECT @@IDENTITY AS " }, StringSplitOptions.None)[0];
                sql = sql.Replace("SET DATEFORMAT ymd ", "");
                sql = sql.Replace("SELECT @@IDENTITY", "");


                sql = sql.Replace("set dateformat dmy", "");




                objConnectionSQLite.Open();
                objTransaction = objConnectionSQLite.BeginTransaction();
                objCommand = new SQLiteCommand(sql, objConnectionSQLite, objTransaction);


                objCommand.ExecuteNonQuery();
                objTransaction.Commit();
                objConnectionSQLite.Close();




            }
            catch
            {
                // Still null when Open or BeginTransaction failed.
                if (objTransaction != null)
                {
                    objTransaction.Rollback();
                }
                objConnectionSQLite.Close();
                return -1;
            }
            // 0 means committed; the affected-row count is discarded.
            return 0;
        }

    }
}
