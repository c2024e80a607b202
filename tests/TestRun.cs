using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace zalbeVo.Tests
{
    /// <summary>The test run's folder beside the test assembly, made once, and culture it-IT.</summary>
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
                if (ready) return;
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                if (Directory.Exists("testrun")) Directory.Delete("testrun", true);
                Directory.CreateDirectory("testrun");
                ready = true;
            }
        }
    }
}
