using System;
using System.IO;
using AldeNia.WPFPallete;
using HostMgd.ApplicationServices;
using NanoCadHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenteLixApp.Tests
{
    /// <summary>The host stand-in started as the example starts it, with the data base in a temporary folder.</summary>
    public static class TestHost
    {
        static readonly object gate = new object();
        static bool started;

        public static Document Start(string answers = "")
        {
            lock (gate)
            {
                if (!started)
                {
                    Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "ZenteLixAppTests-" + Guid.NewGuid()));
                    Host.Start();
                    Host.Load(typeof(Initialization).Assembly);
                    started = true;
                }
            }
            Console.SetIn(new StringReader(answers));
            return Host.Start();
        }
    }
}
