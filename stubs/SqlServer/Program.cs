// A stand-in for SQL Server, not a database of its own. It speaks enough of TDS (MS-TDS) for
// System.Data.SqlClient as DbInterface uses it, and hands every piece of real work to MariaDB.
// Settings, as arguments or environment:
//   --port PORT          or SQLSERVER_STANDIN_PORT      (default 1433), listened on at loopback
//   --mariadb SETTINGS   or SQLSERVER_STANDIN_MARIADB   MySqlConnector settings without a database
//                        (default Server=localhost;Port=3306;User ID=backend;Password=backend);
//                        the database is the one the SQL Server connection string names.
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn
{
    /// <summary>
    /// Listens on this machine and serves each connection on its own thread.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = int.Parse(Setting(args, "--port", "SQLSERVER_STANDIN_PORT", "1433"));
            string mariaDb = Setting(args, "--mariadb", "SQLSERVER_STANDIN_MARIADB", "Server=localhost;Port=3306;User ID=backend;Password=backend");
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on port " + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                TdsSession session = new TdsSession(client, mariaDb);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }

        private static string Setting(string[] args, string flag, string variable, string fallback)
        {
            int at = Array.IndexOf(args, flag);
            if (at >= 0 && at + 1 < args.Length)
            {
                return args[at + 1];
            }
            return Environment.GetEnvironmentVariable(variable) ?? fallback;
        }
    }
}
