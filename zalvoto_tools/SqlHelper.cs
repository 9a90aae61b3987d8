using System;
using System.Data;
using System.Data.SqlClient;

namespace zalvoto_tools
{
    /// <summary>SQL Server: a query's DataSet (null when it fails) and commands.</summary>
    public static class SqlHelper
    {
        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText)
        {
            try
            {
                DataSet ds = new DataSet();
                using (SqlConnection conn = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.CommandType = commandType;
                    new SqlDataAdapter(cmd).Fill(ds);
                }
                return ds;
            }
            catch (Exception e)
            {
                FileLogs.WriteLog("SqlHelper", e.Message + "/" + commandText);
                return null;
            }
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(commandText, conn))
            {
                cmd.CommandType = commandType;
                cmd.Parameters.AddRange(commandParameters);
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
