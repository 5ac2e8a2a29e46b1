// Stand-in for SQL Server (the local SQLEXPRESS and the cloud Azure SQL database): a small server
// that speaks TDS 7.4 on localhost to the SqlClient of Mono and .NET, with one SQL login, and keeps
// each database as a SQLite file in a data folder. It understands the T-SQL that this project and
// EF6's SQL Server provider send, and nothing more.
//
// Settings (command line, or environment): --port (SQLSTANDIN_PORT, 1433), --user (SQLSTANDIN_USER,
// sa), --password (SQLSTANDIN_PASSWORD, RelojChecador.2026), --data (SQLSTANDIN_DATA, ./data),
// --log (SQLSTANDIN_LOG: a file that receives every statement received).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settings = ServerSettings.From(args);
            Directory.CreateDirectory(settings.DataFolder);
            var listener = new TcpListener(IPAddress.Loopback, settings.Port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}, data in {1}", settings.Port, settings.DataFolder);
            var spid = 50;
            while (true)
            {
                var client = listener.AcceptTcpClient();
                var session = new TdsSession(client, settings, Interlocked.Increment(ref spid));
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }

    public class ServerSettings
    {
        public int Port = 1433;
        public string User = "sa";
        public string Password = "RelojChecador.2026";
        public string DataFolder = "data";
        public string LogFile;
        private static readonly object LogLock = new object();

        public static ServerSettings From(string[] args)
        {
            var s = new ServerSettings();
            s.Port = int.Parse(Value(args, "--port", "SQLSTANDIN_PORT") ?? "1433");
            s.User = Value(args, "--user", "SQLSTANDIN_USER") ?? s.User;
            s.Password = Value(args, "--password", "SQLSTANDIN_PASSWORD") ?? s.Password;
            s.DataFolder = Path.GetFullPath(Value(args, "--data", "SQLSTANDIN_DATA") ?? s.DataFolder);
            s.LogFile = Value(args, "--log", "SQLSTANDIN_LOG");
            return s;
        }

        private static string Value(string[] args, string name, string variable)
        {
            var i = Array.IndexOf(args, name);
            if (i >= 0 && i + 1 < args.Length)
            {
                return args[i + 1];
            }
            var v = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(v) ? null : v;
        }

        public void Log(string text)
        {
            if (LogFile == null) return;
            lock (LogLock)
            {
                File.AppendAllText(LogFile, DateTime.Now.ToString("HH:mm:ss.fff ") + text + Environment.NewLine + "----" + Environment.NewLine);
            }
        }
    }
}
