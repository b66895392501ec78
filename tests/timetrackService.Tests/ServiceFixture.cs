using System;
using System.Data;
using System.IO;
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
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
