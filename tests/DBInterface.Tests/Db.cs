using System.Data;
using MySqlConnector;

namespace DBInterface.Tests
{
    /// <summary>
    /// Where the tests reach the library (SqlClient, through the stand-in started by stubs/start.sh)
    /// and MariaDB itself, for rows no job writes and for reading back what a job only writes.
    /// </summary>
    internal static class Db
    {
        public static readonly string SqlServer = Environment.GetEnvironmentVariable("BACKEND_SQLSERVER")
            ?? "Server=127.0.0.1,1433;Database=backend;User Id=backend;Password=backend;Encrypt=false";

        public static readonly string MariaDb = Environment.GetEnvironmentVariable("BACKEND_MARIADB")
            ?? "Server=localhost;Port=3306;User ID=backend;Password=backend;Database=backend";

        private static long next = DateTime.UtcNow.Ticks % 1000000000L * 1000;

        /// <summary>A number no other test uses.</summary>
        public static long Unique()
        {
            return Interlocked.Increment(ref next);
        }

        /// <summary>Runs one statement on MariaDB with @p0, @p1, ... and returns its first result set.</summary>
        public static DataTable Query(string sql, params object[] values)
        {
            using (MySqlConnection conn = new MySqlConnection(MariaDb))
            {
                conn.Open();
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        cmd.Parameters.AddWithValue("@p" + i, values[i]);
                    }
                    DataTable dt = new DataTable();
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        dt.Load(reader);
                    }
                    return dt;
                }
            }
        }

        /// <summary>Adds an account and its client; returns the debtor number.</summary>
        public static long Account(string clientCode = "HOSP", int sourceSystem = 1, string email = "rp@example.com", string mobile = "2125550100", string packet = null)
        {
            long debtor = Unique();
            Query("INSERT INTO tbl_Accounts (DebtorNumber, RefGUID, ClientCode, SourceSystem, RPNameFirst, RPNameMiddle, RPNameLast, EmailID, MobileNum, CurrentBalance, PacketNumber) VALUES (@p0, @p1, @p2, @p3, 'Ann', 'B', 'Lee', @p4, @p5, 250.75, @p6)",
                debtor, Guid(debtor), clientCode, sourceSystem, email, mobile, packet);
            return debtor;
        }

        /// <summary>The RefGUID that Account gives a debtor number.</summary>
        public static string Guid(long debtor)
        {
            return "guid-" + debtor;
        }
    }
}
