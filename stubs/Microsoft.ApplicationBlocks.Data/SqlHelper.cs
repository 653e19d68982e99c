// Stands in for Microsoft's Data Access Application Block (Microsoft.ApplicationBlocks.Data.SqlHelper),
// which no package registry serves: only the members DataLayer calls. Each opens the connection it is handed,
// runs the command with its parameters and returns the filled DataSet, the affected row count or the first value.
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.ApplicationBlocks.Data
{
    public sealed class SqlHelper
    {
        private SqlHelper()
        {
        }

        private static SqlCommand PrepareCommand(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            connection.Open();
            SqlCommand command = new SqlCommand(commandText, connection);
            command.CommandType = commandType;
            if (commandParameters != null)
            {
                command.Parameters.AddRange(commandParameters);
            }
            return command;
        }

        public static DataSet ExecuteDataset(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlCommand command = PrepareCommand(connection, commandType, commandText, commandParameters))
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                DataSet dataSet = new DataSet();
                adapter.Fill(dataSet);
                return dataSet;
            }
        }

        public static int ExecuteNonQuery(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlCommand command = PrepareCommand(connection, commandType, commandText, commandParameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlCommand command = PrepareCommand(connection, commandType, commandText, commandParameters))
            {
                return command.ExecuteScalar();
            }
        }
    }
}
