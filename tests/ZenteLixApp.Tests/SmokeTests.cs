using System.Linq;
using AldeNia.WPFPallete.Model;
using NanoCadHost;
using Xunit;

namespace ZenteLixApp.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void DataBase()
        {
            TestHost.Start();
            var all = DataWorker.GetAllUserCommands();
            Assert.Equal(12, all.Count);
            DataWorker.EnterUserCommand(all[0]);
            Assert.Equal("КОПИРОВАНИЕ\n", Host.Queue.Single());
        }
    }
}
