using System;
using System.Data;
using DBInterface;

namespace Example
{
    /// <summary>
    /// Queues an OTP text message for an account and prints the queued row read back.
    /// Usage: dotnet run --project example [connection string] [account] [mobile number]
    /// The connection string may also come from BACKEND_SQLSERVER; by default it points at the
    /// SQL Server stand-in on this machine (bash stubs/start.sh).
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string connstr = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("BACKEND_SQLSERVER")
                ?? "Server=127.0.0.1,1433;Database=backend;User Id=backend;Password=backend;Encrypt=false";
            string account = args.Length > 1 ? args[1] : "100200300";
            string mobile = args.Length > 2 ? args[2] : "(212) 555-0100";

            string sno = DbInterface.SendOTPPreSendSMSQueue(account, "trk-example", "OTP_SMS", "55501", mobile
                                                              , "Your one-time code is 482913", "SSP", connstr);
            Console.WriteLine("Queued text message number " + sno);

            DataTable queued = DbInterface.GetPreSendSMSQueue(connstr, long.Parse(sno));
            foreach (DataRow row in queued.Rows)
            {
                foreach (DataColumn column in queued.Columns)
                {
                    Console.WriteLine("  " + column.ColumnName + ": " + row[column]);
                }
            }
        }
    }
}
