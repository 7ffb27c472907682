/*
 * Runs queries against SQL Server through System.Data.SqlClient. IsSQLConnectionAvailable opens
 * and closes a connection and hands back the reason when that fails; the instance methods log
 * their failures through the provider given to the constructor and return null.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace FuncLib
{
    public sealed class FLibSQL
    {
        private readonly FLibProvider m_flibProvider;

        public FLibSQL(FLibProvider flibProvider)
        {
            m_flibProvider = flibProvider;
        }

        public static Boolean IsSQLConnectionAvailable(string connectionString, out string error)
        {
            error = String.Empty;
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The first column of the first row as text, an empty string for NULL, or null on error.
        /// </summary>
        public string GetSqlStringValue(string query, string connectionString)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    connection.Open();
                    return Convert.ToString(command.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                m_flibProvider.Logging.LogEvent(MethodBase.GetCurrentMethod().MethodHandle, ex.Message, ex.StackTrace, FLibErrorLevels.Error);
                return null;
            }
        }

        public DataTable GetDataTable(string query, string connectionString)
        {
            try
            {
                DataTable table = new DataTable();
                using (SqlDataAdapter adapter = new SqlDataAdapter(query, connectionString))
                {
                    adapter.Fill(table);
                }
                return table;
            }
            catch (Exception ex)
            {
                m_flibProvider.Logging.LogEvent(MethodBase.GetCurrentMethod().MethodHandle, ex.Message, ex.StackTrace, FLibErrorLevels.Error);
                return null;
            }
        }
    }
}
