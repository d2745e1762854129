// Stand-in of nanoCAD's Teigha.Geometry: points, vectors, matrices and segments with their real math.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Teigha.Geometry
{
    public struct Point2d
    {
        public double X { get; }
        public double Y { get; }
        public Point2d(double x, double y) { X = x; Y = y; }
        public Vector2d GetVectorTo(Point2d p) => new Vector2d(p.X - X, p.Y - Y);
        public double GetDistanceTo(Point2d p) => GetVectorTo(p).Length;
        public static Point2d operator +(Point2d p, Vector2d v) => new Point2d(p.X + v.X, p.Y + v.Y);
        public static Vector2d operator -(Point2d a, Point2d b) => b.GetVectorTo(a);
        public static bool operator ==(Point2d a, Point2d b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Point2d a, Point2d b) => !(a == b);
        public override bool Equals(object o) => o is Point2d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode();
        public override string ToString() => $"({X},{Y})";
    }

    public struct Vector2d
    {
        public double X { get; }
        public double Y { get; }
        public Vector2d(double x, double y) { X = x; Y = y; }
        public double Length => Math.Sqrt(X * X + Y * Y);
        public Vector2d GetNormal() => Length == 0 ? this : new Vector2d(X / Length, Y / Length);
        public Vector2d GetPerpendicularVector() => new Vector2d(-Y, X);
        public static Vector2d operator *(Vector2d v, double k) => new Vector2d(v.X * k, v.Y * k);
        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.X + b.X, a.Y + b.Y);
    }

    public struct Point3d
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double DistanceTo(Point3d p) => GetVectorTo(p).Length;
        public Vector3d GetVectorTo(Point3d p) => new Vector3d(p.X - X, p.Y - Y, p.Z - Z);
        public Point3d TransformBy(Matrix3d m) => m.Apply(this);
        public Point3d RotateBy(double angle, Vector3d axis, Point3d center) => TransformBy(Matrix3d.Rotation(angle, axis, center));
        public static Vector3d operator -(Point3d a, Point3d b) => b.GetVectorTo(a);
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public override bool Equals(object o) => o is Point3d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        public override string ToString() => $"({X},{Y},{Z})";
    }

    public struct Vector3d
    {
        public static readonly Vector3d XAxis = new Vector3d(1, 0, 0);
        public static readonly Vector3d ZAxis = new Vector3d(0, 0, 1);
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public Vector3d GetNormal() => Length == 0 ? this : this * (1 / Length);
        public Vector3d Negate() => this * -1;
        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public Vector3d RotateBy(double angle, Vector3d axis) => (new Point3d() + this).TransformBy(Matrix3d.Rotation(angle, axis, new Point3d())) - new Point3d();
        public bool IsCodirectionalTo(Vector3d v) =>
            Length > 0 && v.Length > 0 && CrossProduct(v).Length < 1e-10 * Length * v.Length && DotProduct(v) > 0;
        public double GetAngleTo(Vector3d v) => Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(v) / (Length * v.Length))));
        /// <summary>Angle from this vector to v counterclockwise about the reference vector, in [0, 2π).</summary>
        public double GetAngleTo(Vector3d v, Vector3d reference)
        {
            double angle = Math.Atan2(CrossProduct(v).DotProduct(reference.GetNormal()), DotProduct(v));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }
        public static Vector3d operator *(Vector3d v, double k) => new Vector3d(v.X * k, v.Y * k, v.Z * k);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => a + b * -1;
        public static Vector3d operator -(Vector3d v) => v * -1;
    }

    /// <summary>An affine 3D transform: a 3x3 linear part and a translation.</summary>
    public struct Matrix3d
    {
        readonly double[,] m;
        readonly Vector3d t;
        Matrix3d(double[,] linear, Vector3d translation) { m = linear; t = translation; }

        internal Point3d Apply(Point3d p) => new Point3d(
            m[0, 0] * p.X + m[0, 1] * p.Y + m[0, 2] * p.Z + t.X,
            m[1, 0] * p.X + m[1, 1] * p.Y + m[1, 2] * p.Z + t.Y,
            m[2, 0] * p.X + m[2, 1] * p.Y + m[2, 2] * p.Z + t.Z);

        static Matrix3d AboutCenter(double[,] linear, Point3d c)
        {
            var moved = new Matrix3d(linear, new Vector3d()).Apply(c);
            return new Matrix3d(linear, c - moved);
        }

        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            var u = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), k = 1 - c;
            return AboutCenter(new double[,]
            {
                { c + u.X * u.X * k, u.X * u.Y * k - u.Z * s, u.X * u.Z * k + u.Y * s },
                { u.Y * u.X * k + u.Z * s, c + u.Y * u.Y * k, u.Y * u.Z * k - u.X * s },
                { u.Z * u.X * k - u.Y * s, u.Z * u.Y * k + u.X * s, c + u.Z * u.Z * k },
            }, center);
        }

        public static Matrix3d Scaling(double factor, Point3d center) =>
            AboutCenter(new double[,] { { factor, 0, 0 }, { 0, factor, 0 }, { 0, 0, factor } }, center);
    }

    public class LineSegment2d
    {
        public Point2d StartPoint { get; }
        public Point2d EndPoint { get; }
        public LineSegment2d(Point2d start, Point2d end) { StartPoint = start; EndPoint = end; }
        public Point2d MidPoint => new Point2d((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2);
        public double Length => StartPoint.GetDistanceTo(EndPoint);

        /// <summary>The crossing point of two segments; an empty array when they don't meet (parallel ones included).</summary>
        public Point2d[] IntersectWith(LineSegment2d other) => Intersect(StartPoint, EndPoint, false, other);

        internal static Point2d[] Intersect(Point2d a, Point2d b, bool ray, LineSegment2d other)
        {
            var d = a.GetVectorTo(b);
            var e = other.StartPoint.GetVectorTo(other.EndPoint);
            double den = d.X * e.Y - d.Y * e.X;
            // When the segments do not meet, this gives an empty array, while nanoCAD's
            // IntersectWith returns null.
            if (Math.Abs(den) < 1e-12) return new Point2d[0];
            var w = a.GetVectorTo(other.StartPoint);
            double t = (w.X * e.Y - w.Y * e.X) / den;
            double u = (w.X * d.Y - w.Y * d.X) / den;
            const double eps = 1e-9;
            if (t < -eps || (!ray && t > 1 + eps) || u < -eps || u > 1 + eps) return new Point2d[0];
            return new[] { a + d * t };
        }
    }

    public class Ray2d
    {
        readonly Point2d origin, through;
        public Ray2d(Point2d origin, Point2d through) { this.origin = origin; this.through = through; }
        public Point2d[] IntersectWith(LineSegment2d other) => LineSegment2d.Intersect(origin, through, true, other);
    }

    public class LineSegment3d
    {
        public Point3d StartPoint { get; }
        public Point3d EndPoint { get; }
        public LineSegment3d(Point3d start, Point3d end) { StartPoint = start; EndPoint = end; }
        public Point3d MidPoint => StartPoint + (EndPoint - StartPoint) * 0.5;

        internal static Point3d Closest(IEnumerable<LineSegment3d> segments, Point3d p) =>
            segments.Select(s => s.ClosestPoint(p)).OrderBy(q => q.DistanceTo(p)).First();

        internal Point3d ClosestPoint(Point3d p)
        {
            var d = EndPoint - StartPoint;
            double len2 = d.DotProduct(d);
            double t = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, (p - StartPoint).DotProduct(d) / len2));
            return StartPoint + d * t;
        }
    }

    /// <summary>
    /// Plane has no members in this stub, unlike nanoCAD's Plane, which is built from a point and a
    /// normal.
    /// </summary>
    public class Plane
    {
    }

    public class PointOnCurve3d
    {
        public Point3d Point { get; }
        internal PointOnCurve3d(Point3d point) { Point = point; }
    }

    /// <summary>A curve made of straight segments (what a polyline hands out).</summary>
    public class Curve3d
    {
        /// <summary>
        /// This curve holds only straight segments, while nanoCAD's Curve3d is the abstract base
        /// for arcs, splines and other curves and has many more queries.
        /// </summary>
        readonly List<LineSegment3d> segments;
        internal Curve3d(List<LineSegment3d> segments) { this.segments = segments; }

        public PointOnCurve3d GetClosestPointTo(Point3d p) => new PointOnCurve3d(LineSegment3d.Closest(segments, p));

        public bool IsOn(Point3d p) => segments.Any(s => s.ClosestPoint(p).DistanceTo(p) < 1e-10);
    }

    public class Point2dCollection : List<Point2d>
    {
    }

    public class Point3dCollection : List<Point3d>
    {
    }
}
