using System.Data.SqlClient;
using MySql.Data.MySqlClient;

namespace zalvoto_tools
{
    /// <summary>A MySQL parameter for the @name in the SQL.</summary>
    public static class UtilDAL
    {
        public static MySqlParameter CreateParameter(string name, object value)
        {
            return new MySqlParameter("@" + name, value);
        }
    }

    /// <summary>A SQL Server parameter for the @name in the SQL.</summary>
    public static class UtilDAL_MsSql
    {
        public static SqlParameter CreateParameter(string name, object value)
        {
            return new SqlParameter("@" + name, value);
        }
    }
}
