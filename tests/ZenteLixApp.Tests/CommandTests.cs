/*
 * Runs the palette's building-label and casing commands on the test host, feeds their prompts from
 * a string given to Console.SetIn, then reads model space back to check the shapes and the look
 * taken from the data base. The label test edits the stored build-number look first, so only the
 * number should take the edited layer and height. The cancel case and the one-point case check
 * that nothing beyond the input contour is added.
 */
using System;
using System.Linq;
using AldeNia.DifferentCommands;
using AldeNia.WPFPallete.Data;
using AldeNia.WPFPallete.Model;
using HostMgd.ApplicationServices;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;

namespace ZenteLixApp.Tests
{
    /// <summary>The palette's drawing commands, with the look that the data base keeps.</summary>
    public class CommandTests
    {
        /// <summary>
        /// Opens the active drawing's model space for reading and returns every entity in it, in
        /// the record's order; the tests then filter the array by type.
        /// </summary>
        static Entity[] ModelSpace() => ((BlockTableRecord)((BlockTable)Application.DocumentManager.MdiActiveDocument.Database.BlockTableId
            .GetObject(OpenMode.ForRead))[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead)).Cast<ObjectId>().Select(id => (Entity)id.GetObject(OpenMode.ForRead)).ToArray();

        [Fact]
        public void SignBuildingsLabelsAClosedContourWithTheKeptLook()
        {
            TestHost.Start();
            using (var db = new ApplicationContext())
            {
                // The stored look is edited before the command runs, so the number must come out
                // on layer Номера at height 2 while the other two texts keep the defaults.
                db.BuildNumbersSet.Single().Layer = "Номера";
                db.BuildNumbersSet.Single().Height = 2;
                db.SaveChanges();
            }
            string contour = TestHost.Add(ExampleTests.Square(0, 0, 10));
            // Answers in prompt order: the contour's handle, the specification, the description
            // and the number.
            Console.SetIn(new System.IO.StringReader($"{contour}\nКЖ2\nж\n15\n"));

            new SignBuildings().SigningBuildings();

            var texts = ModelSpace().OfType<DBText>().ToDictionary(t => t.TextString);
            Assert.Equal(3, texts.Count);
            // The specification keeps the default look: layer 0, height 1, style Standard and
            // colour index 7, at the centre (5,5) of the 10-unit square.
            Assert.Equal((new Point3d(5, 5, 0), "0", 1.0, "Standard", (short)7), (texts["КЖ2"].AlignmentPoint, texts["КЖ2"].Layer, texts["КЖ2"].Height, texts["КЖ2"].TextStyleName, texts["КЖ2"].Color.ColorIndex));
            Assert.Equal((new Point3d(5, 8, 0), "Номера", 2.0), (texts["15"].AlignmentPoint, texts["15"].Layer, texts["15"].Height));
            Assert.Equal(new Point3d(5, 3.5, 0), texts["ж"].AlignmentPoint);
            Assert.True(((LayerTable)Application.DocumentManager.MdiActiveDocument.Database.LayerTableId.GetObject(OpenMode.ForRead)).Has("Номера"));
        }

        [Fact]
        public void SignBuildingsAddsNothingOnCancel()
        {
            TestHost.Start();
            string contour = TestHost.Add(ExampleTests.Square(0, 0, 10));
            Console.SetIn(new System.IO.StringReader($"{contour}\nКЖ2\n*Cancel*\n"));
            new SignBuildings().SigningBuildings();
            // Cancelling at the description prompt leaves the contour as the only entity.
            Assert.Single(ModelSpace());
        }

        [Fact]
        public void CommunicationCaseDrawsTheCasingAndItsLabel()
        {
            // Three vertices, an empty line to end them, then the label text.
            TestHost.Start("0,0\n10,0\n10,5\n\nфутляр\n");
            new CommunicationCase().ComunicationCaseCreate();

            var casing = ModelSpace().OfType<Polyline>().Single();
            Assert.Equal(new[] { new Point2d(0, 0), new Point2d(10, 0), new Point2d(10, 5) }, Enumerable.Range(0, casing.NumberOfVertices).Select(casing.GetPoint2dAt));
            Assert.Equal(("0", "Continuous", LineWeight.LineWeight005, 1.0, (short)7), (casing.Layer, casing.Linetype, casing.LineWeight, casing.LinetypeScale, casing.Color.ColorIndex));
            var label = ModelSpace().OfType<DBText>().Single();
            // The label is expected at x 5, the middle of the first segment from (0,0) to (10,0),
            // one unit above it and not turned.
            Assert.Equal(("футляр", new Point3d(5, 1, 0), 0.0, 1.0, "Continuous"), (label.TextString, label.AlignmentPoint, label.Rotation, label.Height, label.Linetype));
        }

        [Fact]
        public void CommunicationCaseNeedsTwoPoints()
        {
            // One point and then an empty answer give too few points, so model space stays empty.
            TestHost.Start("0,0\n\n");
            new CommunicationCase().ComunicationCaseCreate();
            Assert.Empty(ModelSpace());
        }
    }
}
