/*
 * Runs queries and commands through whichever ADO.NET provider factory the caller passes.
 * GetDataSet catches every exception, writes the message and the command text to the log named by
 * source, and returns null, so callers must check for null. ExecuteNonQuery lets exceptions reach
 * the caller. Both create their own connection per call and dispose of it.
 */
using System;
using System.Data;
using System.Data.Common;

namespace zalvoto_tools
{
    /// <summary>What SqlHelper and MySqlHelper share, for the provider that the factory gives.</summary>
    internal static class DbHelper
    {
        public static DataSet GetDataSet(DbProviderFactory factory, string source, string connectionString, CommandType commandType, string commandText)
        {
            try
            {
                DataSet ds = new DataSet();
                // The connection is left closed here. DbDataAdapter.Fill opens a closed connection
                // itself and closes it again afterwards.
                using (DbConnection conn = Connect(factory, connectionString))
                using (DbDataAdapter adapter = factory.CreateDataAdapter())
                {
                    // The empty array stands for "no parameters", since the select runs without
                    // any.
                    adapter.SelectCommand = Command(conn, commandType, commandText, new DbParameter[0]);
                    adapter.Fill(ds);
                }
                return ds;
            }
            catch (Exception e)
            {
                // The log line is message/commandText, written to that source's file for the day,
                // beside the executable.
                FileLogs.WriteLog(source, e.Message + "/" + commandText);
                return null;
            }
        }

        public static int ExecuteNonQuery(DbProviderFactory factory, string connectionString, CommandType commandType, string commandText, DbParameter[] commandParameters)
        {
            using (DbConnection conn = Connect(factory, connectionString))
            {
                // Unlike the Fill path, a command has to be run on an open connection, so this
                // path opens it explicitly.
                conn.Open();
                return Command(conn, commandType, commandText, commandParameters).ExecuteNonQuery();
            }
        }

        private static DbConnection Connect(DbProviderFactory factory, string connectionString)
        {
            DbConnection conn = factory.CreateConnection();
            conn.ConnectionString = connectionString;
            return conn;
        }

        private static DbCommand Command(DbConnection conn, CommandType commandType, string commandText, DbParameter[] commandParameters)
        {
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandType = commandType;
            cmd.CommandText = commandText;
            // commandParameters must be an array (possibly empty); AddRange throws on null.
            cmd.Parameters.AddRange(commandParameters);
            return cmd;
        }
    }
}
