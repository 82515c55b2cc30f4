// Stands in for SQL Server: listens on 127.0.0.1:1433 (TDS) and serves each connection on its own thread, running the
// T-SQL it receives on PostgreSQL.
//   mono SqlServerStandIn.exe [--port 1433] [--pg "Host=127.0.0.1;Port=5432;Username=sqlserver;Password=sqlserver"]
// The PostgreSQL connection string may also come from the environment variable SQLSERVER_STANDIN_PG.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 1433;
            string pg = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_PG");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--pg")
                    pg = args[i + 1];
            }
            if (!string.IsNullOrEmpty(pg))
                Session.PgConnectionString = pg;

            try
            {
                // master always exists; opening it here fails early when PostgreSQL cannot be reached.
                Session probe = new Session(0);
                probe.Connect("master");
                probe.Pg.Dispose();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("SQL Server stand-in: cannot use PostgreSQL (" + Session.PgConnectionString + "): " + e.Message);
                return 1;
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread thread = new Thread(() => new TdsConnection(client).Run());
                thread.IsBackground = true;
                thread.Start();
            }
        }
    }
}
