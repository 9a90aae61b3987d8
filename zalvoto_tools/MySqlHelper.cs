/*
 * Both methods forward to DbHelper with MySqlClientFactory.Instance, so the shared DbHelper code
 * runs against MySQL; SqlHelper makes the same calls with the SQL Server factory.
 */
using System.Data;
using MySql.Data.MySqlClient;

namespace zalvoto_tools
{
    /// <summary>MySQL and MariaDB: a query's DataSet (null when it fails) and commands.</summary>
    public static class MySqlHelper
    {
        public static DataSet GetDataSet(string connectionString, CommandType commandType, string commandText)
        {
            return DbHelper.GetDataSet(MySqlClientFactory.Instance, "MySqlHelper", connectionString, commandType, commandText);
        }

        /// <summary>
        /// Parameters may be left out, giving an empty array, and are passed on unchanged.
        /// </summary>
        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params MySqlParameter[] commandParameters)
        {
            return DbHelper.ExecuteNonQuery(MySqlClientFactory.Instance, connectionString, commandType, commandText, commandParameters);
        }
    }
}
