using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace zalbeVo.Tests
{
    /// <summary>
    /// The test run's folder beside the test assembly (a copy of the Cassa folder, print folders),
    /// culture it-IT, and both databases made anew for every test from the shipped schema and the
    /// rows of data/.
    /// </summary>
    public abstract class TestRun
    {
        private static readonly object sync = new object();
        private static bool ready;

        protected TestRun()
        {
            var culture = new CultureInfo("it-IT");
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = culture;
            lock (sync)
            {
                if (!ready)
                {
                    Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    if (Directory.Exists("testrun")) Directory.Delete("testrun", true);
                    ready = true;
                }
                Directory.CreateDirectory("testrun/Cassa");
                foreach (string file in Directory.GetFiles("Cassa")) File.Copy(file, Path.Combine("testrun/Cassa", Path.GetFileName(file)), true);
                MakeDatabase("testrun/dbCassa.mdb", "data/main.sql");
                MakeDatabase("testrun/dbCassaStorico.mdb", "data/history.sql");
                foreach (string folder in new[] { "print/extra", "print/comande", "print/scontrini", "print/storico" })
                {
                    if (Directory.Exists(folder)) Directory.Delete(folder, true);
                    Directory.CreateDirectory(folder);
                }
            }
        }

        private static void MakeDatabase(string file, string rows)
        {
            if (File.Exists(file)) File.Delete(file);
            using (var connection = new SqliteConnection("Data Source=" + file + ";Version=3;"))
            {
                connection.Open();
                string sql = File.ReadAllText("data/dbCassa.sql") + (File.Exists(rows) ? File.ReadAllText(rows) : string.Empty);
                using (var command = new SqliteCommand(sql, connection)) command.ExecuteNonQuery();
            }
        }

        /// <summary>Changes one setting of the test run's copy of Cassa.exe.config.</summary>
        protected static void SetCassa(string key, string value)
        {
            var config = System.Configuration.ConfigurationManager.OpenExeConfiguration("testrun/Cassa/Cassa.exe");
            config.AppSettings.Settings[key].Value = value;
            config.Save();
        }

        /// <summary>One value read straight from the main (or history) database.</summary>
        protected static object Scalar(string sql, string file = "testrun/dbCassa.mdb")
        {
            using (var connection = new SqliteConnection("Data Source=" + file + ";Version=3;"))
            {
                connection.Open();
                using (var command = new SqliteCommand(sql, connection))
                using (var reader = command.ExecuteReader())
                {
                    reader.Read();
                    object value = reader.GetValue(0);
                    return value is float ? reader.GetDouble(0) : value;
                }
            }
        }
    }
}
