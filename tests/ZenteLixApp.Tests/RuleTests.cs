/*
 * Tests the helpers of RM and RMLic with fixed inputs: Russian colour names, line weights from
 * strings, text angle turns, frame overlap checks, the hardware id hash and the check for an empty
 * licence file.
 */
using System;
using System.IO;
using GaldeRex;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;

namespace ZenteLixApp.Tests
{
    /// <summary>The rules that the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// The four corners of a square from the top-left, clockwise; Box(0, 0, 2) gives (0,2),
        /// (2,2), (2,0), (0,0).
        /// </summary>
        static Point3dCollection Box(double x, double y, double side) => new Point3dCollection
        {
            new Point3d(x, y + side, 0), new Point3d(x + side, y + side, 0), new Point3d(x + side, y, 0), new Point3d(x, y, 0)
        };

        [Theory]
        [InlineData(ColorMethod.ByAci, 1, "Красный")]
        [InlineData(ColorMethod.ByAci, 8, "Тёмно-серый")]
        [InlineData(ColorMethod.ByAci, 250, "Чёрный")]
        [InlineData(ColorMethod.ByAci, 30, "30")]
        [InlineData(ColorMethod.ByLayer, 256, "ПоСлою")]
        [InlineData(ColorMethod.ByBlock, 0, "ПоБлоку")]
        public void ColourNamesAreRussified(ColorMethod method, short index, string name) =>
            Assert.Equal(name, RM.CadColorNameRussification(Color.FromColorIndex(method, index)));

        [Fact]
        public void TrueColourIsNamedByColour() => Assert.Equal("ПоЦвету", RM.CadColorNameRussification(Color.FromRgb(10, 20, 30)));

        [Theory]
        [InlineData("0.35", LineWeight.LineWeight035)]
        [InlineData("ПоСлою", LineWeight.ByLayer)]
        [InlineData("ПоБлоку", LineWeight.ByBlock)]
        [InlineData("По умолчанию", LineWeight.ByLineWeightDefault)]
        [InlineData("0.36", LineWeight.LineWeight000)]
        public void LineWeightsComeFromTheirStrings(string text, LineWeight weight) => Assert.Equal(weight, RM.LineWeightFromStringConvert(text));

        [Fact]
        public void TextAnglesAreTurnedToReadFromTheLeft()
        {
            Assert.Equal(Math.PI / 4, RM.RotateAngleFix(Math.PI / 4), 12);
            // 3π/4 loses π, giving −π/4, while 5π/4 gains π, giving 9π/4; π/4 and 0 stay as they
            // are.
            Assert.Equal(-Math.PI / 4, RM.RotateAngleFix(3 * Math.PI / 4), 12);
            Assert.Equal(9 * Math.PI / 4, RM.RotateAngleFix(5 * Math.PI / 4), 12);
            Assert.Equal(0, RM.RotateAngleFix(0));
            // The Calbevan variant adds π in both cases, so 3π/4 gives 7π/4.
            Assert.Equal(7 * Math.PI / 4, RM.RotateAngleFixForCalbevan(3 * Math.PI / 4), 12);
            Assert.Equal(9 * Math.PI / 4, RM.RotateAngleFixForCalbevan(5 * Math.PI / 4), 12);
        }

        [Fact]
        public void FramesOverlapWhenTheyCrossOrOneHoldsTheOther()
        {
            Assert.True(RM.BoundsIntersectCheckWithLineSegment2d(Box(0, 0, 2), Box(1, 1, 2)));
            // The first check counts a frame inside another as overlapping; the second does not,
            // nor frames that only share an edge.
            Assert.True(RM.BoundsIntersectCheckWithLineSegment2d(Box(0, 0, 10), Box(4, 4, 1)));
            Assert.False(RM.BoundsIntersectCheckWithLineSegment2d(Box(0, 0, 1), Box(5, 5, 1)));

            Assert.True(RM.EntitysBoundIntersectCheckMathematicalVersion(Box(0, 0, 2), Box(1, 1, 2)));
            Assert.False(RM.EntitysBoundIntersectCheckMathematicalVersion(Box(0, 0, 10), Box(4, 4, 1)));
            Assert.False(RM.EntitysBoundIntersectCheckMathematicalVersion(Box(0, 0, 1), Box(1, 0, 1))); // touching is not crossing
        }

        [Fact]
        public void HardwareIdHashIsSixteenCharactersOfTheAlphabet()
        {
            // The hash of abc is a fixed 16 characters, and changing one letter changes it.
            Assert.Equal("6CMBZ1RITTS6LUYZ", RMLic.HashString("abc"));
            Assert.NotEqual(RMLic.HashString("abc"), RMLic.HashString("abd"));
        }

        [Fact]
        public void LicenceFileIsEmptyWithoutText()
        {
            string file = Path.GetTempFileName();
            Assert.True(RMLic.IsTextFileEmpty(file));
            // A file holding only the UTF-8 byte order mark still counts as empty.
            File.WriteAllBytes(file, new byte[] { 0xEF, 0xBB, 0xBF });
            Assert.True(RMLic.IsTextFileEmpty(file));
            File.WriteAllText(file, "ab");
            Assert.False(RMLic.IsTextFileEmpty(file));
            // A trial line counts as text like any other.
            File.WriteAllText(file, "Trial-6CMBZ1RITTS6LUYZ");
            Assert.False(RMLic.IsTextFileEmpty(file));
        }
    }
}
