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
                    AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
                    AppDomain.CurrentDomain.SetData(".appVPath", "/");
                    // The first HttpContext makes Mono's System.Web read settings from web configuration,
                    // which outside a web host finds none: the test's own configuration is put back.
                    var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
                    object settings = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", flags).GetValue(null);
                    new System.Web.HttpContext(new Request());
                    typeof(System.Configuration.ConfigurationManager).GetMethod("ChangeConfigurationSystem", flags).Invoke(null, new[] { settings });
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

        /// <summary>
        /// The service as its clients reach it, made with the HttpContext of a request from 127.0.0.1,
        /// which it keeps. The current context is cleared again, so that settings keep coming from the
        /// test's own configuration (with a context and no web host, Mono's configuration throws).
        /// </summary>
        protected static garlalinCashLightCtrl Ws()
        {
            System.Web.HttpContext.Current = new System.Web.HttpContext(new Request());
            return new garlalinCashLightCtrl();
        }

        /// <summary>A request to the application in the test folder.</summary>
        private class Request : System.Web.Hosting.SimpleWorkerRequest
        {
            public Request() : base("/", AppDomain.CurrentDomain.BaseDirectory, "garlalinCashLightCtrl.asmx", "", new StringWriter()) { }

            public override string MapPath(string path) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('~', '/'));
        }

        /// <summary>Changes one setting of the test run's copy of Cassa.exe.config.</summary>
        protected static void SetCassa(string key, string value)
        {
            var config = System.Configuration.ConfigurationManager.OpenExeConfiguration("testrun/Cassa/Cassa.exe");
            config.AppSettings.Settings[key].Value = value;
            config.Save();
        }

        /// <summary>One value read (or a statement run) straight on the main (or history) database.</summary>
        protected static object Scalar(string sql, string file = "testrun/dbCassa.mdb")
        {
            using (var connection = new SqliteConnection("Data Source=" + file + ";Version=3;"))
            {
                connection.Open();
                using (var command = new SqliteCommand(sql, connection))
                using (var reader = command.ExecuteReader())
                {
                    if (reader.FieldCount == 0 || !reader.Read()) return null;
                    object value = reader.GetValue(0);
                    return value is float ? reader.GetDouble(0) : value;
                }
            }
        }
    }
}
