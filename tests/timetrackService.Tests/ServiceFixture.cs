using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Mono.Data.Sqlite;
using Xunit;

namespace timetrackService.Tests
{
    /// <summary>
    /// Runs the service's own Main once, so that Assembly.GetEntryAssembly() is the service under
    /// the test host; then each test writes its AppSettings.txt and database beside it.
    /// </summary>
    public class ServiceFixture
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        public ServiceFixture()
        {
            AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(Bin, "timetrackService.exe"));
        }

        public static string DbFolder => Path.Combine(Bin, "db");

        public static string ConnectionString(string name = "timetrackDB")
        {
            return "Data Source=" + DbFolder + ";Initial Catalog=" + name;
        }

        /// <summary>A new database made from src/Database/timetrack.sql.</summary>
        public static void NewDatabase(string name = "timetrackDB")
        {
            Directory.CreateDirectory(DbFolder);
            string file = Path.Combine(DbFolder, name + ".db");
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            Execute(File.ReadAllText(Path.Combine(Bin, "timetrack.sql")), name);
        }

        /// <summary>AppSettings.txt from its '|'-separated slots (null removes the file).</summary>
        public static void WriteSettings(params string[] slots)
        {
            string file = Path.Combine(Bin, "AppSettings.txt");
            if (slots == null)
            {
                File.Delete(file);
                return;
            }
            File.WriteAllText(file, string.Join("|", slots));
        }

        public static int Execute(string sql, string name = "timetrackDB")
        {
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(DbFolder, name + ".db")))
            {
                connection.Open();
                using (var command = new SqliteCommand(sql, connection))
                {
                    return command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Executes string.Format(sql, args), with each DateTime argument written as yyyy-MM-dd HH:mm:ss.</summary>
        public static int ExecuteFormat(string sql, params object[] args)
        {
            return Execute(string.Format(sql, args.Select(a => a is DateTime ? ((DateTime)a).ToString("yyyy-MM-dd HH:mm:ss") : a).ToArray()));
        }

        /// <summary>Removes the folder and all it holds, if it is there.</summary>
        public static void DeleteFolder(string folder)
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>An empty folder at that path, whatever was there before.</summary>
        public static string NewFolder(string folder)
        {
            DeleteFolder(folder);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static DataTable Query(string sql, string name = "timetrackDB")
        {
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(DbFolder, name + ".db")))
            {
                connection.Open();
                var table = new DataTable();
                using (var adapter = new SqliteDataAdapter(sql, connection))
                {
                    adapter.Fill(table);
                }
                return table;
            }
        }

        /// <summary>A private field of the service, instance or static.</summary>
        public static FieldInfo PrivateField(string name)
        {
            return typeof(time.track.timetrackService).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
        }

        /// <summary>Calls a private instance method of the service and returns what it returns.</summary>
        internal static object InvokePrivate(time.track.timetrackService service, string method, params object[] args)
        {
            return typeof(time.track.timetrackService).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
        }

        /// <summary>One cycle of the worker, as the tick's worker thread runs it: a new unsignalled shutdown event, then executeTasks (which signals it at its end).</summary>
        internal static void RunWorker(time.track.timetrackService service)
        {
            PrivateField("m_shutdownEvent").SetValue(service, new ManualResetEvent(false));
            InvokePrivate(service, "executeTasks");
        }

        /// <summary>A loopback port that was free a moment ago.</summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
