using System;
using System.Data;
using MySql.Data.MySqlClient;

namespace zalvoto_tools
{
    /// <summary>MySQL and MariaDB: a query's DataSet (null when it fails) and commands.</summary>
    public static class MySqlHelper
    {
        public static DataSet GetDataSet(string connectionString, CommandType commandType, string commandText)
        {
            try
            {
                DataSet ds = new DataSet();
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                using (MySqlCommand cmd = new MySqlCommand(commandText, conn))
                {
                    cmd.CommandType = commandType;
                    new MySqlDataAdapter(cmd).Fill(ds);
                }
                return ds;
            }
            catch (Exception e)
            {
                FileLogs.WriteLog("MySqlHelper", e.Message + "/" + commandText);
                return null;
            }
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params MySqlParameter[] commandParameters)
        {
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            using (MySqlCommand cmd = new MySqlCommand(commandText, conn))
            {
                cmd.CommandType = commandType;
                cmd.Parameters.AddRange(commandParameters);
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
