/*
 * Checks the plugin's start-up on the test host and the name lists that RM reads from the active
 * drawing's symbol tables and model space.
 */
using System.Linq;
using System.Text.RegularExpressions;
using AldeNia.WPFPallete;
using GaldeRex;
using HostMgd.ApplicationServices;
using NanoCadHost;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;

namespace ZenteLixApp.Tests
{
    public class HostTests
    {
        [Fact]
        public void PluginLoadSendsMyCommandsOnceWhenTheHostIsIdle()
        {
            TestHost.Start();
            var output = TestHost.CaptureOutput();
            // Loading and then two idle calls must print the start-up message only once and leave
            // the command queue empty.
            Host.Load(typeof(Initialization).Assembly);
            Host.Idle();
            Host.Idle();

            string text = output.ToString();
            Assert.Single(Regex.Matches(text, "Панель приложения ГеоТопоРАпп загружена"));
            Assert.Contains("МоиКоманды", text); // the host ran the command that was sent (its palette is WPF, which is not here)
            Assert.Empty(Host.Queue);
        }

        [Fact]
        public void DrawingListsComeFromTheActiveDrawing()
        {
            var doc = TestHost.Start();
            var output = TestHost.CaptureOutput();
            // An empty drawing gives an empty list and prints a message.
            Assert.Empty(RM.TakeAllBlockReferencesNames());
            Assert.Contains("Блоки в чертеже не найдены", output.ToString());

            TestHost.AddRecord(doc.Database.LayerTableId, new LayerTableRecord { Name = "Дома" });
            TestHost.AddRecord(doc.Database.TextStyleTableId, new TextStyleTableRecord { Name = "GOST" });
            var well = TestHost.AddRecord(doc.Database.BlockTableId, new BlockTableRecord { Name = "Колодец" });
            var pole = TestHost.AddRecord(doc.Database.BlockTableId, new BlockTableRecord { Name = "Опора" });
            TestHost.Add(new BlockReference(new Point3d(0, 0, 0), well));
            TestHost.Add(new BlockReference(new Point3d(5, 0, 0), well));
            TestHost.Add(new BlockReference(new Point3d(9, 0, 0), pole));

            // The drawing's built-in records come first (layer 0, style Standard and the three
            // default linetypes), and added records follow in table order.
            Assert.Equal(new[] { "0", "Дома" }, RM.TakeAllLayers());
            Assert.Equal(new[] { "Standard", "GOST" }, RM.TakeAllTextStyles());
            Assert.Equal(new[] { "ByBlock", "ByLayer", "Continuous" }, RM.TakeAllLinetypes());
            // Sorted because the order is not asserted; the two references to Колодец give one
            // name.
            Assert.Equal(new[] { "Колодец", "Опора" }, RM.TakeAllBlockReferencesNames().OrderBy(n => n));
        }
    }
}
