// Stand-in for RhinoCommon.dll (Rhino): geometry value types (points, vectors, intervals, lines).
// Written from LegoPod's calls; not Rhino's code.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    [Serializable]
    public struct Point3d : IEquatable<Point3d>
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Point3d(double x, double y, double z)
        {
            X = x; Y = y; Z = z;
        }

        public Point3d(Vector3d v) : this(v.X, v.Y, v.Z) { }
        public Point3d(Point3d p) : this(p.X, p.Y, p.Z) { }

        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);

        /// <summary>
        /// Any index other than 0 or 1 reads and writes Z, where RhinoCommon throws for an index
        /// outside 0 to 2.
        /// </summary>
        public double this[int i]
        {
            get => i == 0 ? X : i == 1 ? Y : Z;
            set
            {
                if (i == 0) X = value; else if (i == 1) Y = value; else Z = value;
            }
        }

        public double DistanceTo(Point3d other) => (this - other).Length;
        public void Transform(Transform xform) => this = xform * this;

        public static Point3d operator +(Point3d a, Vector3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator -(Point3d a, Vector3d b) => new Point3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator *(Point3d a, double t) => new Point3d(a.X * t, a.Y * t, a.Z * t);
        public static Point3d operator *(double t, Point3d a) => a * t;
        public static Point3d operator /(Point3d a, double t) => new Point3d(a.X / t, a.Y / t, a.Z / t);
        public static bool operator ==(Point3d a, Point3d b) => a.Equals(b);
        public static bool operator !=(Point3d a, Point3d b) => !a.Equals(b);
        public static explicit operator Vector3d(Point3d p) => new Vector3d(p.X, p.Y, p.Z);

        public bool Equals(Point3d o) => X == o.X && Y == o.Y && Z == o.Z;
        public bool EpsilonEquals(Point3d o, double eps) => Math.Abs(X - o.X) <= eps && Math.Abs(Y - o.Y) <= eps && Math.Abs(Z - o.Z) <= eps;
        public override bool Equals(object obj) => obj is Point3d p && Equals(p);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => FormattableString.Invariant($"{X},{Y},{Z}");
    }

    [Serializable]
    public struct Vector3d : IEquatable<Vector3d>
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Vector3d(double x, double y, double z)
        {
            X = x; Y = y; Z = z;
        }

        public Vector3d(Point3d p) : this(p.X, p.Y, p.Z) { }
        public Vector3d(Vector3d v) : this(v.X, v.Y, v.Z) { }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public double SquareLength => X * X + Y * Y + Z * Z;
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        public bool IsZero => X == 0 && Y == 0 && Z == 0;

        public bool Unitize()
        {
            var l = Length;
            if (l <= 0 || !IsValid)
            {
                return false;
            }
            X /= l; Y /= l; Z /= l;
            return true;
        }

        public void Reverse() => this = -this;
        public void Transform(Transform xform) => this = xform * this;

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            var la = a.Length * b.Length;
            if (la <= 0)
            {
                return RhinoMath.UnsetValue;
            }
            return Math.Acos(Math.Max(-1, Math.Min(1, (a * b) / la)));
        }

        public int IsParallelTo(Vector3d other, double angleTolerance = Math.PI / 180)
        {
            var a = VectorAngle(this, other);
            if (a == RhinoMath.UnsetValue)
            {
                return 0;
            }
            return a <= angleTolerance ? 1 : Math.PI - a <= angleTolerance ? -1 : 0;
        }

        public bool PerpendicularTo(Vector3d v)
        {
            var ax = Math.Abs(v.X) <= Math.Abs(v.Y) && Math.Abs(v.X) <= Math.Abs(v.Z) ? XAxis : Math.Abs(v.Y) <= Math.Abs(v.Z) ? YAxis : ZAxis;
            var p = CrossProduct(v, ax);
            if (p.IsZero)
            {
                return false;
            }
            this = p;
            return true;
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double t) => new Vector3d(a.X * t, a.Y * t, a.Z * t);
        public static Vector3d operator *(double t, Vector3d a) => a * t;
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3d operator /(Vector3d a, double t) => new Vector3d(a.X / t, a.Y / t, a.Z / t);
        public static bool operator ==(Vector3d a, Vector3d b) => a.Equals(b);
        public static bool operator !=(Vector3d a, Vector3d b) => !a.Equals(b);
        public static explicit operator Point3d(Vector3d v) => new Point3d(v.X, v.Y, v.Z);

        public bool Equals(Vector3d o) => X == o.X && Y == o.Y && Z == o.Z;
        public override bool Equals(object obj) => obj is Vector3d v && Equals(v);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => FormattableString.Invariant($"{X},{Y},{Z}");
    }

    [Serializable]
    public struct Point2d
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point2d(double x, double y)
        {
            X = x; Y = y;
        }

        public double DistanceTo(Point2d o) => Math.Sqrt((X - o.X) * (X - o.X) + (Y - o.Y) * (Y - o.Y));
        public static Point2d operator +(Point2d a, Vector2d b) => new Point2d(a.X + b.X, a.Y + b.Y);
        public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public override string ToString() => FormattableString.Invariant($"{X},{Y}");
    }

    [Serializable]
    public struct Vector2d
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Vector2d(double x, double y)
        {
            X = x; Y = y;
        }

        public double Length => Math.Sqrt(X * X + Y * Y);
        public static Vector2d operator *(Vector2d a, double t) => new Vector2d(a.X * t, a.Y * t);
        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.X + b.X, a.Y + b.Y);
        public override string ToString() => FormattableString.Invariant($"{X},{Y}");
    }

    [Serializable]
    public struct Interval
    {
        public double T0 { get; set; }
        public double T1 { get; set; }

        public Interval(double t0, double t1)
        {
            T0 = t0; T1 = t1;
        }

        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Length => T1 - T0;
        public double Mid => (T0 + T1) / 2;
        public bool IsValid => RhinoMath.IsValidDouble(T0) && RhinoMath.IsValidDouble(T1);
        public static Interval Unset => new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public double ParameterAt(double normalized) => T0 + normalized * (T1 - T0);
        public override string ToString() => FormattableString.Invariant($"{T0},{T1}");
    }

    [Serializable]
    public struct Line
    {
        public Point3d From { get; set; }
        public Point3d To { get; set; }

        public Line(Point3d from, Point3d to)
        {
            From = from; To = to;
        }

        public Line(Point3d from, Vector3d span) : this(from, from + span) { }
        public Line(double x0, double y0, double z0, double x1, double y1, double z1) : this(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1)) { }

        public double Length => From.DistanceTo(To);
        public Vector3d Direction => To - From;

        public bool IsValid => From.IsValid && To.IsValid && From != To;
        public Point3d PointAt(double t) => From + (To - From) * t;

        public double ClosestParameter(Point3d p)
        {
            var d = Direction;
            var l = d.SquareLength;
            return l == 0 ? 0 : ((p - From) * d) / l;
        }

        public Point3d ClosestPoint(Point3d p, bool limitToFiniteSegment)
        {
            var t = ClosestParameter(p);
            if (limitToFiniteSegment)
            {
                t = Math.Max(0, Math.Min(1, t));
            }
            return PointAt(t);
        }

        public BoundingBox BoundingBox => new BoundingBox(new[] { From, To });
        public bool Transform(Transform xform)
        {
            From = xform * From;
            To = xform * To;
            return true;
        }

        public void Flip() => this = new Line(To, From);
        /// <summary>
        /// Returns a LineCurve, where RhinoCommon's Line.ToNurbsCurve returns a NurbsCurve.
        /// </summary>
        public LineCurve ToNurbsCurve() => new LineCurve(this);
        public override string ToString() => $"{From},{To}";
    }

    /// <summary>
    /// Internal here, so only this assembly can call it, while RhinoCommon's RhinoMath is public.
    /// </summary>
    internal static class RhinoMath
    {
        public const double UnsetValue = -1.23432101234321e+308;
        public const float UnsetSingle = -1.234321e+38f;
        public const double ZeroTolerance = 2.3283064365386963e-10;
        public const double SqrtEpsilon = 1.490116119385e-8;
        public const int UnsetIntIndex = -2147483647;
        public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
    }
}
