/*
 * Checks the commands that take an example object from the drawing and store its look in the data
 * base. Entities are added to model space, their handles are fed to the prompts through
 * Console.SetIn in prompt order, and the stored rows are read back through DataWorker. The
 * mark-and-point example runs as three calls sharing one transaction (select, read properties,
 * write), while the building and case examples take one call each.
 */
using System;
using System.IO;
using AldeNia.WPFPallete.Data;
using AldeNia.WPFPallete.Model;
using GaldeRex;
using HostMgd.EditorInput;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;

namespace ZenteLixApp.Tests
{
    /// <summary>The palette's examples: chosen in the drawing, kept in the data base.</summary>
    public class ExampleTests
    {
        [Fact]
        public void MarkAndPointExampleIsStored()
        {
            var doc = TestHost.Start();
            string polyline = TestHost.Add(Square(0, 0, 10));
            // The mark's text is the same number as the point's Z, and it sits 1 unit right of and
            // above the point.
            string mark = TestHost.Add(new DBText { TextString = "152.34", Height = 1, Position = new Point3d(10, 20, 0), Layer = "Отметки", Color = Color.FromColorIndex(ColorMethod.ByAci, 1) });
            string point = TestHost.Add(new DBPoint(new Point3d(9, 19, 152.34)) { Layer = "Точки" });
            var output = TestHost.CaptureOutput();
            // The polyline's handle comes first, so the mark prompt has to refuse it before it
            // takes the text.
            Console.SetIn(new StringReader($"{polyline}\n{mark}\n{point}\n"));

            RM.MarkAndPointSelection(out PromptEntityResult markResult, out PromptEntityResult pointResult);
            Assert.Contains("Это не Текст и не Мтекст", output.ToString()); // the polyline was refused and asked again
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                // Reads layer, type, colour, base point and related values of both objects inside
                // the open transaction; they are passed unchanged to the data base call below.
                RM.MarkAndPointPropCreate(tr, markResult, pointResult, out string markLayer, out string markType, out Color markColor,
                    out Point3d markBase, out string elevation, out string markStyle, out string pointLayer, out string pointType,
                    out Color pointColor, out Point3d pointBase, out string blockName);
                using var db = new ApplicationContext();
                RM.AddMarkAndPointToDB(db, markType, markLayer, markColor, markStyle, pointType, pointLayer, pointColor, blockName, markBase, elevation, pointBase);
            }

            var storedMark = DataWorker.GetMark();
            var storedPoint = DataWorker.GetPoint();
            // The elevation is kept as the mark's text, and X and Y are the text position 10 and
            // 20.
            Assert.Equal(("TEXT", "Отметки", "Standard", "152.34", 10.0, 20.0), (storedMark.Type, storedMark.Layer, storedMark.TextStyleName, storedMark.MarkElevation, storedMark.X, storedMark.Y));
            Assert.Equal(("POINT", "Точки", 9.0, 19.0, 152.34), (storedPoint.Type, storedPoint.Layer, storedPoint.X, storedPoint.Y, storedPoint.Z));
            // Colour row 2 holds the mark's index 1 and row 3 the point's colour, which was left
            // ByLayer.
            Assert.Equal("Красный", DataWorker.GetCadColorById(2).Name);
            Assert.Equal("ПоСлою", DataWorker.GetCadColorById(3).Name);
        }

        [Fact]
        public void MarkAndPointSelectionEndsOnCancel()
        {
            TestHost.Start("*Cancel*\n");
            RM.MarkAndPointSelection(out PromptEntityResult markResult, out PromptEntityResult pointResult);
            Assert.Null(markResult);
            Assert.Null(pointResult);
        }

        [Fact]
        public void BuildingTextExamplesAreStoredFromTextAndMText()
        {
            var doc = TestHost.Start();
            string specification = TestHost.Add(new DBText { TextString = "КЖ2", Height = 2, Layer = "Строения", Color = Color.FromColorIndex(ColorMethod.ByAci, 1) });
            string description = TestHost.Add(new MText { Contents = "ж", TextHeight = 1.5, Layer = "Описания", Color = Color.FromColorIndex(ColorMethod.ByAci, 5) });
            // The specification is picked twice: first as specification and third as the example
            // for building numbers.
            Console.SetIn(new StringReader($"{specification}\n{description}\n{specification}\n"));

            using (var tr = doc.Database.TransactionManager.StartTransaction())
                RM.ChooseBuildingTextsExamples(tr);

            var spec = DataWorker.GetBuildingSpecifications();
            var descr = DataWorker.GetBuildDescriptions();
            var number = DataWorker.GetBuildNumbers();
            Assert.Equal(("TEXT", 2.0, "Строения", "Красный"), (spec.Type, spec.Height, spec.Layer, spec.Color.Name));
            // An MText example is stored as MTEXT with its TextHeight, and colour index 5 is named
            // Синий.
            Assert.Equal(("MTEXT", 1.5, "Описания", "Синий"), (descr.Type, descr.Height, descr.Layer, descr.Color.Name));
            Assert.Equal(("TEXT", 2.0, "Строения"), (number.Type, number.Height, number.Layer));
        }

        [Fact]
        public void CaseExamplesAreStoredFromPolylineAndMTextWithBackground()
        {
            var doc = TestHost.Start();
            var contour = Square(0, 0, 4);
            // The contour gets its own layer, weight, linetype scale and colour index 3; its
            // linetype is left as the constructor set it.
            contour.Layer = "Футляры";
            contour.LineWeight = LineWeight.LineWeight035;
            contour.LinetypeScale = 0.5;
            contour.Color = Color.FromColorIndex(ColorMethod.ByAci, 3);
            string polyline = TestHost.Add(contour);
            string label = TestHost.Add(new MText { Contents = "ф", TextHeight = 0.8, Layer = "Подписи", BackgroundFill = true, BackgroundScaleFactor = 1.25,
                BackgroundFillColor = Color.FromColorIndex(ColorMethod.ByAci, 2) });
            Console.SetIn(new StringReader($"{polyline}\n{label}\n"));

            using (var tr = doc.Database.TransactionManager.StartTransaction())
                RM.ChooseCaseExamples(tr);

            var casePoly = DataWorker.GetCasePoly();
            var caseSpec = DataWorker.GetCaseSpec();
            // The weight is stored as its string 0.35 and the unset linetype as ByLayer.
            Assert.Equal(("Футляры", "ByLayer", "0.35", 0.5, "Зелёный"), (casePoly.Layer, casePoly.Linetype, casePoly.LineWeight, casePoly.LinetypeScale, casePoly.Color.Name));
            Assert.Equal(("MTEXT", "Подписи", 0.8, true, 1.25, false), (caseSpec.Type, caseSpec.Layer, caseSpec.Height, caseSpec.BackgroundFill, caseSpec.BackgroundScaleFactor, caseSpec.UseBackgroundColor));
            Assert.Equal("Жёлтый", caseSpec.BackgroundFillColor.Name);

            // The Polyline2d is added while the answer is built, so the prompt gets its handle;
            // choosing only the polyline example then replaces the stored layer and linetype
            // scale.
            Console.SetIn(new StringReader(TestHost.Add(new Polyline2d { Layer = "Трубы", LinetypeScale = 2 }) + "\n"));
            using (var tr = doc.Database.TransactionManager.StartTransaction())
                RM.ChooseCasePolyExample(tr);
            Assert.Equal(("Трубы", 2.0), (DataWorker.GetCasePoly().Layer, DataWorker.GetCasePoly().LinetypeScale));
        }

        /// <summary>
        /// Builds a closed four-vertex polyline without bulges or widths, corners counter-clockwise
        /// from (x, y); Square(0, 0, 10) gives (0,0), (10,0), (10,10), (0,10).
        /// </summary>
        internal static Polyline Square(double x, double y, double side)
        {
            var square = new Polyline();
            square.AddVertexAt(0, new Point2d(x, y), 0, 0, 0);
            square.AddVertexAt(1, new Point2d(x + side, y), 0, 0, 0);
            square.AddVertexAt(2, new Point2d(x + side, y + side), 0, 0, 0);
            square.AddVertexAt(3, new Point2d(x, y + side), 0, 0, 0);
            square.Closed = true;
            return square;
        }
    }
}
