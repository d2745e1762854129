/*
 * Tests the helpers that place elevation marks. A busy check returns 0 when the mark, put at a
 * given point and angle, overlaps something, and 10 when it is free. The tests also cover the
 * frame and side moves used to try other places, the turn along a polyline through a point, vertex
 * thinning of a 3D polyline, and the message filter that notes Esc.
 */
using System;
using GaldeRex;
using HostMgd.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;

namespace ZenteLixApp.Tests
{
    /// <summary>The helpers that MarkMove uses once the licence check has let it through.</summary>
    public class MarkMoveTests
    {
        /// <summary>
        /// Selection filter that keeps every entity type except HATCH; the NOT operator pair wraps
        /// the type code.
        /// </summary>
        static readonly SelectionFilter notHatch = new SelectionFilter(new[]
        {
            new TypedValue((int)DxfCode.Operator, "<NOT"), new TypedValue((int)DxfCode.Start, "HATCH"), new TypedValue((int)DxfCode.Operator, "NOT>")
        });

        /// <summary>
        /// Open two-vertex polyline used as a plain segment.
        /// </summary>
        static Polyline Line(double x1, double y1, double x2, double y2)
        {
            var line = new Polyline();
            line.AddVertexAt(0, new Point2d(x1, y1), 0, 0, 0);
            line.AddVertexAt(1, new Point2d(x2, y2), 0, 0, 0);
            return line;
        }

        /// <summary>
        /// Compares X and Y to six decimal places and ignores Z.
        /// </summary>
        static void AssertPoint(double x, double y, Point3d actual)
        {
            Assert.Equal(x, actual.X, 6);
            Assert.Equal(y, actual.Y, 6);
        }

        [Fact]
        public void MarkIsBusyWhereItOverlapsALineAndFreeAwayFromIt()
        {
            TestHost.Start();
            TestHost.Add(Line(0, 0, 20, 0));
            var mark = new DBText { TextString = "12.5", Height = 1 };
            TestHost.Add(mark);

            Assert.Equal(0, RM.intersectWithSomethingCheck(mark.ObjectId, new Point3d(5, -0.5, 0), 0, notHatch));
            // The check also leaves the mark at the point and angle it tried, as the next line
            // asserts.
            Assert.Equal(10, RM.intersectWithSomethingCheck(mark.ObjectId, new Point3d(5, 3, 0), 0.3, notHatch));
            Assert.Equal((new Point3d(5, 3, 0), 0.3), (mark.Position, mark.Rotation));

            // a turned text whose box reaches into the mark's frame, while the text itself stays clear of it
            TestHost.Add(new DBText { TextString = "7", Height = 1, Position = new Point3d(8.8, 2, 0), Rotation = Math.PI / 4 });
            Assert.Equal(10, RM.intersectWithSomethingCheck(mark.ObjectId, new Point3d(5, 3, 0), 0, notHatch));
            Assert.Equal(0, RM.intersectWithSomethingCheck(mark.ObjectId, new Point3d(5.5, 2.5, 0), 0, notHatch));
        }

        [Fact]
        public void MoveMtAttemptsMoveTheMarkToTheSidesInTurn()
        {
            TestHost.Start();
            var mark = new DBText { TextString = "12.5", Height = 1, Position = new Point3d(10, 10, 0) };
            TestHost.Add(mark);
            RM.RamMtext(mark.ObjectId, 0.5, 0.5, out _, out _, out Point3d topLeft, out Point3d topRight, out _, out _,
                out Point3d bottomRight, out Point3d bottomLeft, out _, out _, out _, out Point3d midLeftForPoint, out _, out _, out _, out double height, out double width);
            // For text of height 1 and offsets of 0.5, the frame is 1.1 high and 3.328 wide.
            Assert.Equal(1.1, height, 9);
            Assert.Equal(4 * 0.8 * 1.04, width, 9); // the stand-in's text is 0.8 of its height a character
            AssertPoint(10 - 0.67, 10 + height / 2, midLeftForPoint); // left of the text, by the offset and the text's 0.17

            Point3d Attempt(int attempt)
            {
                RM.MoveMt(mark.ObjectId, 0.5, 0.5, topLeft, topRight, bottomRight, bottomLeft, attempt, height, width, out Point3d moved);
                return moved;
            }
            // Attempt 1 shifts left by 1 + width, 4.328, to x 5.672; attempt 2 shifts down by half
            // of 1 + height, 1.05, to y 8.95; attempts 4 and 5 are the mirrored right and up
            // moves.
            AssertPoint(10 - (1 + width), 10, Attempt(1));
            AssertPoint(10, 10 - (1 + height) / 2, Attempt(2));
            AssertPoint(10 + (1 + width), 10, Attempt(4));
            AssertPoint(10, 10 + (1 + height) / 2, Attempt(5));
            // MoveMt only reports the new point; the mark itself stays at (10, 10).
            Assert.Equal(new Point3d(10, 10, 0), mark.Position);
        }

        [Fact]
        public void MarkTurnsAlongThePolylineThroughItsPoint()
        {
            var doc = TestHost.Start();
            var line = Line(0, 0, 10, 10);
            TestHost.Add(line);
            TestHost.Add(new DBPoint(new Point3d(5, 5, 0)));
            var mark = new DBText { TextString = "12.5", Height = 1, Position = new Point3d(6, 4, 0) };
            TestHost.Add(mark);

            int go;
            using (var tr = doc.Database.TransactionManager.StartTransaction())
                go = RM.MoveAndRotateMarkAroundPointAlongLine(tr, mark.ObjectId, line.ObjectId, new Point3d(5, 5, 0), mark.Position, notHatch, 0, 0.5, 0.5, 1.05, 3.3);

            // 10 is also what the busy check gives for a free place.
            Assert.Equal(10, go);
            Assert.Equal(Math.PI / 4, mark.Rotation, 9);
            // Half a unit along the direction (0.707, 0.707) plus half a unit along its left
            // normal (-0.707, 0.707) sums to (0, 0.707) from (5, 5).
            AssertPoint(5, 5 + Math.Sqrt(0.5), mark.Position); // half a unit along the line and half a unit off it

            // Vertices at x 0, 5, 5.05 and 10, all at Z 1; only 5 and 5.05 lie 0.05 apart.
            var heavy = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection { new Point3d(0, 0, 1), new Point3d(5, 0, 1), new Point3d(5.05, 0, 1), new Point3d(10, 0, 1) }, false);
            TestHost.Add(heavy);
            var corrected = RM.correctedPolyline(heavy.ObjectId); // the vertex too close to the next one is dropped
            Assert.Equal(3, corrected.NumberOfVertices);
            Assert.Equal((5.05, 10.0), (corrected.GetPoint2dAt(1).X, corrected.GetPoint2dAt(2).X));
        }

        [Fact]
        public void MessageFilterCancelsOnEscOnly()
        {
            var filter = new RM.MyMessageFilter();
            // 0x41 is the virtual-key code of A and 0x1B that of Esc; a key-down of A passes
            // through and leaves the flag clear.
            var letter = System.Windows.Forms.Message.Create(IntPtr.Zero, RM.MyMessageFilter.WM_KEYDOWN, (IntPtr)0x41, IntPtr.Zero);
            Assert.False(filter.PreFilterMessage(ref letter));
            Assert.False(filter.bCanceled);
            var esc = System.Windows.Forms.Message.Create(IntPtr.Zero, RM.MyMessageFilter.WM_KEYUP, (IntPtr)0x1B, IntPtr.Zero);
            // Esc on key-up is consumed, so the call returns true and sets bCanceled.
            Assert.True(filter.PreFilterMessage(ref esc));
            Assert.True(filter.bCanceled);
        }
    }
}
