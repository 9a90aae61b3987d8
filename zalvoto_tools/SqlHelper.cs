/*
 * Both methods forward to DbHelper with SqlClientFactory.Instance, so the shared code runs against
 * SQL Server; ExecuteDataset is the counterpart of MySqlHelper.GetDataSet despite its different
 * name.
 */
using System.Data;
using System.Data.SqlClient;

namespace zalvoto_tools
{
    /// <summary>SQL Server: a query's DataSet (null when it fails) and commands.</summary>
    public static class SqlHelper
    {
        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText)
        {
            return DbHelper.GetDataSet(SqlClientFactory.Instance, "SqlHelper", connectionString, commandType, commandText);
        }

        /// <summary>
        /// Parameters may be left out and are passed on as given.
        /// </summary>
        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            return DbHelper.ExecuteNonQuery(SqlClientFactory.Instance, connectionString, commandType, commandText, commandParameters);
        }
    }
}
