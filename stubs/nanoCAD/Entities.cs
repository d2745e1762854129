// Stand-in of nanoCAD's entities (Teigha.DatabaseServices): they keep what is set on them and know their extents.
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.Colors;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    public struct Extents3d
    {
        public Point3d MinPoint { get; }
        public Point3d MaxPoint { get; }
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
        internal static Extents3d Of(IEnumerable<Point3d> points) => new Extents3d(
            new Point3d(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
            new Point3d(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)));
    }

    public abstract class Entity : DBObject
    {
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        public string Layer { get; set; } = "0";
        public string Linetype { get; set; } = "ByLayer";
        public LineWeight LineWeight { get; set; } = LineWeight.ByLayer;
        public double LinetypeScale { get; set; } = 1;

        /// <summary>The corners of the entity's outline, from which its extents come.</summary>
        internal abstract IEnumerable<Point3d> Outline { get; }
        /// <summary>The straight pieces that other curves can cross.</summary>
        internal virtual IEnumerable<LineSegment3d> Segments => Enumerable.Empty<LineSegment3d>();

        public Extents3d? Bounds => Extents3d.Of(Outline);
        public Extents3d GeometryExtentsBestFit() => Bounds.Value;

        /// <summary>
        /// Only straight segments flattened to the XY plane are intersected. The intersect type,
        /// the plane and the markers are ignored, so no curve is ever extended, unlike nanoCAD,
        /// which extends curves as the intersect type asks.
        /// </summary>
        public void IntersectWith(Entity entity, Intersect intersectType, Plane projectionPlane, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
        {
            foreach (var a in Segments)
                foreach (var b in entity.Segments)
                    foreach (var p in new LineSegment2d(Flat(a.StartPoint), Flat(a.EndPoint)).IntersectWith(new LineSegment2d(Flat(b.StartPoint), Flat(b.EndPoint))))
                        points.Add(new Point3d(p.X, p.Y, 0));
        }

        static Point2d Flat(Point3d p) => new Point2d(p.X, p.Y);

        internal static IEnumerable<Point3d> Rectangle(Point3d bottomLeft, double width, double height, double rotation)
        {
            var m = Matrix3d.Rotation(rotation, Vector3d.ZAxis, bottomLeft);
            return new[] { bottomLeft, new Point3d(bottomLeft.X + width, bottomLeft.Y, bottomLeft.Z),
                new Point3d(bottomLeft.X + width, bottomLeft.Y + height, bottomLeft.Z), new Point3d(bottomLeft.X, bottomLeft.Y + height, bottomLeft.Z) }
                .Select(p => p.TransformBy(m));
        }
    }

    public class DBText : Entity
    {
        internal override RXClass Class => new RXClass("TEXT", "AcDbText");
        public string TextString { get; set; } = "";
        public double Height { get; set; } = 2.5;
        public Point3d Position { get; set; }
        public Point3d AlignmentPoint { get; set; }
        public double Rotation { get; set; }
        public TextHorizontalMode HorizontalMode { get; set; }
        public TextVerticalMode VerticalMode { get; set; }
        public ObjectId TextStyleId { get; set; }
        public string TextStyleName => TextStyleId.IsNull ? "Standard" : ((SymbolTableRecord)TextStyleId.GetObject(OpenMode.ForRead)).Name;
        /// <summary>The width is estimated: 0.8 of the height for each character.</summary>
        internal override IEnumerable<Point3d> Outline => Rectangle(Position, Math.Max(1, TextString.Length) * Height * 0.8, Height, Rotation);
    }

    public class MText : Entity
    {
        internal override RXClass Class => new RXClass("MTEXT", "AcDbMText");
        public string Contents { get; set; } = "";
        public string Text => Contents.Replace("\\P", "\n");
        public double Height { get; set; }
        public double TextHeight { get; set; } = 2.5;
        public Point3d Location { get; set; }
        public double Rotation { get; set; }
        public AttachmentPoint Attachment { get; set; } = AttachmentPoint.TopLeft;
        public ObjectId TextStyleId { get; set; }
        public string TextStyleName => TextStyleId.IsNull ? "Standard" : ((SymbolTableRecord)TextStyleId.GetObject(OpenMode.ForRead)).Name;
        public bool BackgroundFill { get; set; }
        public bool UseBackgroundColor { get; set; }
        public Color BackgroundFillColor { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
        public double BackgroundScaleFactor { get; set; } = 1.5;

        string[] Lines => Text.Split('\n');
        /// <summary>Estimated: 0.8 of the text height for each character of the longest line.</summary>
        public double ActualWidth => Math.Max(1, Lines.Max(l => l.Length)) * TextHeight * 0.8;
        /// <summary>Estimated: one text height for the first line, 1.666 for each further line.</summary>
        public double ActualHeight => TextHeight * (1 + (Lines.Length - 1) * 1.666);

        /// <summary>Where the attachment point lies, as a fraction of the width and the height from the bottom left corner.</summary>
        static Vector2d Fraction(AttachmentPoint a) => new Vector2d(((int)a - 1) % 3 / 2.0, 1 - ((int)a - 1) / 3 / 2.0);

        Point3d BottomLeft
        {
            get
            {
                var f = Fraction(Attachment);
                var back = new Vector3d(-f.X * ActualWidth, -f.Y * ActualHeight, 0).RotateBy(Rotation, Vector3d.ZAxis);
                return Location + back;
            }
        }

        /// <summary>Changes the attachment point and moves the location to it, so that the text stays where it stands.</summary>
        public void SetAttachmentMovingLocation(AttachmentPoint attachment)
        {
            var bottomLeft = BottomLeft;
            var f = Fraction(attachment);
            Attachment = attachment;
            Location = bottomLeft + new Vector3d(f.X * ActualWidth, f.Y * ActualHeight, 0).RotateBy(Rotation, Vector3d.ZAxis);
        }

        internal override IEnumerable<Point3d> Outline => Rectangle(BottomLeft, ActualWidth, ActualHeight, Rotation);
    }

    public class DBPoint : Entity
    {
        internal override RXClass Class => new RXClass("POINT", "AcDbPoint");
        public Point3d Position { get; set; }
        public DBPoint() { }
        public DBPoint(Point3d position) { Position = position; }
        internal override IEnumerable<Point3d> Outline => new[] { Position };
    }

    public class BlockReference : Entity
    {
        internal override RXClass Class => new RXClass("INSERT", "AcDbBlockReference");
        public Point3d Position { get; set; }
        public ObjectId BlockTableRecord { get; }
        public string Name => ((SymbolTableRecord)BlockTableRecord.GetObject(OpenMode.ForRead)).Name;
        public BlockReference(Point3d position, ObjectId blockTableRecord) { Position = position; BlockTableRecord = blockTableRecord; }

        /// <summary>The definition's entities moved to the insertion point; the point alone when the definition is empty.</summary>
        internal override IEnumerable<Point3d> Outline
        {
            get
            {
                var offset = Position - new Point3d();
                var points = ((BlockTableRecord)BlockTableRecord.GetObject(OpenMode.ForRead)).Entities.SelectMany(e => e.Outline).Select(p => p + offset).ToList();
                return points.Count > 0 ? points : new List<Point3d> { Position };
            }
        }
    }

    /// <summary>A curve through its vertices by straight segments; parameter i is vertex i.</summary>
    public abstract class Curve : Entity
    {
        public virtual bool Closed { get; set; }
        internal abstract IReadOnlyList<Point3d> Points { get; }

        public double EndParam => Math.Max(0, Closed ? Points.Count : Points.Count - 1);
        public Point3d GetPointAtParameter(double value)
        {
            int i = Math.Min((int)Math.Floor(value), Math.Max(0, (int)EndParam - 1));
            var a = Points[i % Points.Count];
            return a + (Points[(i + 1) % Points.Count] - a) * (value - i);
        }

        /// <summary>
        /// The extend flag is ignored, so the point always lies on the vertex segments, unlike
        /// nanoCAD, where true lets the curve be extended.
        /// </summary>
        public Point3d GetClosestPointTo(Point3d givenPoint, bool extend) => LineSegment3d.Closest(Segments, givenPoint);

        /// <summary>The direction of the segment that the point lies on (the nearest one).</summary>
        public Vector3d GetFirstDerivative(Point3d point)
        {
            var segment = Segments.OrderBy(s => s.ClosestPoint(point).DistanceTo(point)).First();
            return segment.EndPoint - segment.StartPoint;
        }

        /// <summary>The area of the polygon of its vertices (an open curve counts as closed).</summary>
        public double Area => Math.Abs(Region.SignedArea(Points.Select(p => new Point2d(p.X, p.Y)).ToList()));

        internal override IEnumerable<LineSegment3d> Segments =>
            Enumerable.Range(0, (int)EndParam).Select(i => new LineSegment3d(Points[i], Points[(i + 1) % Points.Count]));
        internal override IEnumerable<Point3d> Outline => Points;
    }

    /// <summary>A lightweight polyline; segments are straight (bulges are kept, not drawn).</summary>
    public class Polyline : Curve
    {
        internal override RXClass Class => new RXClass("LWPOLYLINE", "AcDbPolyline");
        readonly List<Point2d> points = new List<Point2d>();
        readonly List<double> bulges = new List<double>();

        public int NumberOfVertices => points.Count;
        /// <summary>
        /// Widths are ignored and not kept, unlike nanoCAD, where each vertex stores its start and
        /// end width.
        /// </summary>
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            points.Insert(index, pt);
            bulges.Insert(index, bulge);
        }
        public Point2d GetPoint2dAt(int index) => points[index];
        public LineSegment2d GetLineSegment2dAt(int index) => new LineSegment2d(points[index], points[(index + 1) % points.Count]);
        internal override IReadOnlyList<Point3d> Points => points.Select(p => new Point3d(p.X, p.Y, 0)).ToList();

        public Curve3d GetGeCurve() => new Curve3d(Segments.ToList());
    }

    /// <summary>A heavy 2D polyline: a curve beside Polyline, not one of them; its vertices are not kept.</summary>
    public class Polyline2d : Curve
    {
        internal override RXClass Class => new RXClass("POLYLINE", "AcDb2dPolyline");
        internal override IReadOnlyList<Point3d> Points { get; } = new List<Point3d>();
    }

    public class Polyline3d : Curve
    {
        internal override RXClass Class => new RXClass("POLYLINE", "AcDb3dPolyline");
        readonly List<Point3d> points = new List<Point3d>();
        public Polyline3d() { }
        public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed) { points.AddRange(vertices); Closed = closed; }
        internal override IReadOnlyList<Point3d> Points => points;
    }

    public class Mline : Entity
    {
        internal override RXClass Class => new RXClass("MLINE", "AcDbMline");
        readonly List<Point3d> vertices = new List<Point3d>();
        public bool IsClosed { get; set; }
        public int NumberOfVertices => vertices.Count;
        public Point3d VertexAt(int index) => vertices[index];
        public void AppendSegment(Point3d newVertex) => vertices.Add(newVertex);
        internal override IEnumerable<LineSegment3d> Segments =>
            Enumerable.Range(0, IsClosed ? vertices.Count : vertices.Count - 1).Select(i => new LineSegment3d(vertices[i], vertices[(i + 1) % vertices.Count]));
        /// <summary>
        /// Both flags are ignored here, unlike nanoCAD, where they allow extension and control
        /// whether end caps count.
        /// </summary>
        public Point3d GetClosestPointTo(Point3d givenPoint, bool extend, bool excludeCaps) => LineSegment3d.Closest(Segments, givenPoint);
        internal override IEnumerable<Point3d> Outline => vertices;
    }

    /// <summary>A plane region bounded by one polygon.</summary>
    public class Region : Entity
    {
        internal override RXClass Class => new RXClass("REGION", "AcDbRegion");
        List<Point2d> polygon;
        Region(List<Point2d> polygon) { this.polygon = polygon; }

        public bool IsNull => polygon.Count < 3;
        public double Area => IsNull ? 0 : Math.Abs(SignedArea(polygon));
        internal static double SignedArea(List<Point2d> p) =>
            Enumerable.Range(0, p.Count).Sum(i => p[i].X * p[(i + 1) % p.Count].Y - p[(i + 1) % p.Count].X * p[i].Y) / 2;
        internal override IEnumerable<Point3d> Outline => polygon.Select(p => new Point3d(p.X, p.Y, 0));

        /// <summary>One region for each closed polyline among the curves.</summary>
        public static DBObjectCollection CreateFromCurves(DBObjectCollection curves)
        {
            var regions = new DBObjectCollection();
            // Only closed Polyline objects with more than two vertices give regions. Lines, arcs,
            // circles and other curves are skipped, unlike nanoCAD, which also builds regions from
            // them.
            foreach (var curve in curves.OfType<Polyline>().Where(p => p.Closed && p.NumberOfVertices > 2))
                regions.Add(new Region(Enumerable.Range(0, curve.NumberOfVertices).Select(curve.GetPoint2dAt).ToList()));
            return regions;
        }

        /// <summary>Intersection clips this region by the other (a convex one); the other region is consumed and left empty.</summary>
        public void BooleanOperation(BooleanOperationType operation, Region otherRegion)
        {
            // Union and subtraction throw NotSupportedException here, unlike nanoCAD, which
            // performs all three operations.
            if (operation != BooleanOperationType.BoolIntersect) throw new NotSupportedException(operation.ToString());
            var clip = otherRegion.polygon;
            double orientation = Math.Sign(SignedArea(clip));
            var result = polygon;
            for (int i = 0; i < clip.Count && result.Count > 0; i++)
            {
                Point2d a = clip[i], b = clip[(i + 1) % clip.Count];
                Func<Point2d, double> side = p => orientation * ((b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X));
                var input = result;
                result = new List<Point2d>();
                for (int j = 0; j < input.Count; j++)
                {
                    Point2d p = input[j], q = input[(j + 1) % input.Count];
                    if (side(p) >= 0) result.Add(p);
                    if (side(p) * side(q) < 0) result.Add(p + p.GetVectorTo(q) * (side(p) / (side(p) - side(q))));
                }
            }
            polygon = result;
            otherRegion.polygon = new List<Point2d>();
        }
    }
}
