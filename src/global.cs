/*
 * Shares process-wide settings as mutable static fields. GetDataset runs one SQL string over a new
 * SqlConnection built from connString, which has to hold a valid connection string by then, and
 * fills a new DataSet table named tableName, closing the connection before it returns.
 */
using System.Data;
using System.Data.SqlClient;
namespace SmartService
{
    public static class global
    {
        public static string apppath = "";
        public static string connString = "";
        public static string clientid = "";
        public static string companyName = "";
        public static DataSet GetDataset(string sql, string tableName)
        {
            DataSet ds = new DataSet();
            using (SqlConnection con = new SqlConnection(connString))
            {
                con.Open();
                SqlDataAdapter da = new SqlDataAdapter(sql, con);
                da.Fill(ds, tableName);
            }
            return ds;
        }
    }
}
