/*
 * Runs SQL Server commands for either a single scalar value or an affected-row count. Both go
 * through the shared Exec helper, which uses the caller's connection and transaction when one is
 * given, or otherwise opens a connection from the TalreNix connection string and closes it
 * afterward.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace MyDBTools
{
    /// <summary>
    /// SQL Server 資料庫工具
    /// </summary>
    public class DBSQLTool : DBBaseTool
    {
        /// <summary>
        /// 建立 SQL 參數
        /// </summary>
        public static SqlParameter GetSqlParameter(string strName, object objValue, SqlDbType dbType)
        {
            return new SqlParameter(strName, dbType) { Value = objValue };
        }

        /// <summary>
        /// 取得第一列第一欄的值，無資料時傳回 DBNull.Value
        /// </summary>
        public static object GetDBVal(string strSql, ParameterCollection parameters, ref SqlConnection myConn, ref SqlTransaction mySqlTransaction)
        {
            // ExecuteScalar gives null when the query returns no rows, and ?? turns that into
            // DBNull.Value, so callers test for a single value either way.
            return Exec(strSql, parameters, myConn, mySqlTransaction, cmd => cmd.ExecuteScalar()) ?? DBNull.Value;
        }

        /// <summary>
        /// 執行 SQL 指令，傳回影響筆數
        /// </summary>
        public static int GetDBExec(string strSql, ParameterCollection parameters, ref SqlConnection myConn, ref SqlTransaction mySqlTransaction)
        {
            return Exec(strSql, parameters, myConn, mySqlTransaction, cmd => cmd.ExecuteNonQuery());
        }

        /// <summary>
        /// 執行指令；未傳入連線時依 Web.config 的連線字串開啟，用畢關閉
        /// </summary>
        private static T Exec<T>(string strSql, ParameterCollection parameters, SqlConnection myConn, SqlTransaction mySqlTransaction, Func<SqlCommand, T> funExec)
        {
            SqlConnection conn = myConn ?? new SqlConnection(ConfigurationManager.ConnectionStrings["TalreNix"].ConnectionString);
            try
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                // A null transaction runs the command outside any transaction; a given transaction
                // has to belong to conn.
                using (SqlCommand cmd = new SqlCommand(strSql, conn, mySqlTransaction))
                {
                    if (parameters != null)
                    {
                        cmd.Parameters.AddRange(parameters.ToArray());
                    }
                    return funExec(cmd);
                }
            }
            finally
            {
                // Only a connection this method created is closed here, so a caller's connection
                // stays open (it is opened here if it was closed) and the caller remains its
                // owner.
                if (myConn == null)
                {
                    conn.Close();
                }
            }
        }
    }
}
