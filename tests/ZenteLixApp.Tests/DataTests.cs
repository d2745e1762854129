/*
 * Checks the data layer over a fresh data base for each test: the first read creates and fills the
 * tables, then user commands, blocks to hide, chosen colours and mark settings are written and
 * read back. Write calls return their message as a whole string, newline included, and the tests
 * compare those strings exactly. Running a user command is checked through the host's command
 * queue.
 */
using System.IO;
using System.Linq;
using AldeNia.WPFPallete.Data;
using AldeNia.WPFPallete.Model;
using GaldeRex;
using NanoCadHost;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;

namespace ZenteLixApp.Tests
{
    public class DataTests
    {
        [Fact]
        public void FirstUseCreatesAndFillsTheDataBase()
        {
            TestHost.Start();
            // The data base folder is new, so this first read has to create the tables and their
            // default rows.
            var commands = DataWorker.GetAllUserCommands();
            Assert.Equal(12, commands.Count);
            Assert.Equal("КОПИРОВАНИЕ", commands.Single(c => c.ComandTitle == "Копировать").CommandString);
            using (var db = new ApplicationContext())
                Assert.Equal(Enumerable.Range(1, 9), db.CadColorsSet.Select(c => c.Id).OrderBy(i => i));
            Assert.Equal("TEXT", DataWorker.GetBuildingSpecifications().Type);
            Assert.Equal("Standard", DataWorker.GetBuildNumbers().TextStyleName);
            Assert.Equal("0.05", DataWorker.GetCasePoly().LineWeight);
            Assert.Equal("Continuous", DataWorker.GetCaseSpec().Linetype);
            Assert.Equal("0 любое название допустимо", DataWorker.GetInvisibleLayerById(2).Name);
            Assert.Equal("0 невидимый", DataWorker.GetInvisibleLayerById(7).Name); // a missing id falls back to the first
        }

        [Fact]
        public void UserCommandsAreCreatedEditedDeletedAndRun()
        {
            TestHost.Start();
            Assert.Equal("Команда Круг добавлена\n", DataWorker.CreateUserCommand("Круг", "CIRCLE"));
            // A new command is refused when either its title or its command string is already
            // stored.
            Assert.Equal("Команда уже существует\n", DataWorker.CreateUserCommand("Круг", "ARC"));
            Assert.Equal("Команда уже существует\n", DataWorker.CreateUserCommand("Дуга", "CIRCLE"));

            var circle = DataWorker.GetAllUserCommands().Single(c => c.ComandTitle == "Круг");
            Assert.Equal("Команда Круг заменена на Окружность\n", DataWorker.EditUserCommand(circle, "Окружность", "_CIRCLE"));
            var edited = DataWorker.GetAllUserCommands().Single(c => c.Id == circle.Id);
            Assert.Equal(("Окружность", "_CIRCLE"), (edited.ComandTitle, edited.CommandString));

            Assert.Equal("Команда Окружность запущена\n", DataWorker.EnterUserCommand(edited));
            // Running a command puts its command string, plus a newline, on the host queue.
            Assert.Equal("_CIRCLE\n", Host.Queue.Single());

            Assert.Equal("Команда Окружность удалена\n", DataWorker.DeleteUserCommand(edited));
            // Once the command is deleted, both delete and run report that it does not exist, and
            // the queue keeps its single earlier entry.
            Assert.Equal("Команда не существует\n", DataWorker.DeleteUserCommand(edited));
            Assert.Equal("Команда не существует\n", DataWorker.EnterUserCommand(edited));
            Assert.Single(Host.Queue);
            // Back to the twelve default commands, because the one added was deleted.
            Assert.Equal(12, DataWorker.GetAllUserCommands().Count);
        }

        [Fact]
        public void BlocksToHideAreStoredOnceAndDeleted()
        {
            var doc = TestHost.Start();
            var well = TestHost.AddRecord(doc.Database.BlockTableId, new BlockTableRecord { Name = "Колодец" });
            var pole = TestHost.AddRecord(doc.Database.BlockTableId, new BlockTableRecord { Name = "Опора" });
            string a = TestHost.Add(new BlockReference(new Point3d(0, 0, 0), well));
            string b = TestHost.Add(new BlockReference(new Point3d(5, 0, 0), well));
            string c = TestHost.Add(new BlockReference(new Point3d(9, 0, 0), pole));
            string text = TestHost.Add(new DBText { TextString = "1" });
            // Two selections, one per answer line: a, b and a text first, then b and c; a and b
            // both reference Колодец.
            System.Console.SetIn(new StringReader($"{a} {b},{text}\n{b} {c}\n"));

            RM.ChooseBlocksToHide();
            RM.ChooseBlocksToHide();

            var stored = DataWorker.BlocksToHideNamesListCreate();
            // Each block name is stored once, although Колодец was picked three times over the two
            // calls, and the text adds no name.
            Assert.Equal(new[] { "Колодец", "Опора" }, stored.Select(s => s.Name).OrderBy(n => n));
            Assert.Equal("Блок Колодец удален из списка\n", DataWorker.DeleteBlockToHideFromList(stored.Single(s => s.Name == "Колодец")));
            Assert.Equal(new[] { "Опора" }, DataWorker.BlocksToHideNamesListCreate().Select(s => s.Name));
        }

        [Fact]
        public void ColourDialogStoresTheChosenColourInItsRowAndCancelLeavesIt()
        {
            // The first colour prompt is answered 1; the second gets an empty line, the cancel.
            TestHost.Start("1\n\n");
            var chosen = DataWorker.ShowColorDlg("CaseSpecColor");
            // Colour index 1 is written into row 8, the row for CaseSpecColor, as red 255, 0, 0.
            Assert.Equal((8, "Красный", (byte)255, (byte)0, (byte)0, (short)1), (chosen.Id, chosen.Name, chosen.Red, chosen.Green, chosen.Blue, chosen.IndexByAci));
            Assert.Equal("Красный", DataWorker.GetCadColorById(8).Name);
            Assert.Equal("белый", DataWorker.GetCadColorById(9).Name);

            DataWorker.ShowColorDlg("CaseSpecBackgroundFillColor");
            Assert.Equal("белый", DataWorker.GetCadColorById(9).Name);
        }

        [Fact]
        public void MarksSettingsAreCreatedWithDefaultsAndReadBack()
        {
            TestHost.Start();
            // These first reads create the two settings rows: rotation on and a step of 0.
            Assert.True(DataWorker.DoesNeedMarksRotate());
            Assert.Equal(0, DataWorker.GetMarksStep());
            using (var db = new ApplicationContext())
            {
                // The settings are kept as strings in the user command table, each under a title
                // that names it.
                Assert.Equal("1", db.ZenteLixAppCommandsSet.Single(c => c.ComandTitle == "NeedMarksRotate").CommandString);
                db.ZenteLixAppCommandsSet.Single(c => c.ComandTitle == "NeedMarksRotate").CommandString = "0";
                db.ZenteLixAppCommandsSet.Single(c => c.ComandTitle == "MinMarksStep").CommandString = "2.5";
                db.SaveChanges();
            }
            Assert.False(DataWorker.DoesNeedMarksRotate());
            Assert.Equal(2.5, DataWorker.GetMarksStep());
        }
    }
}
