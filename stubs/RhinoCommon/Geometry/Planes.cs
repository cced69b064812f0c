// Stand-in for RhinoCommon.dll (Rhino): planes, transforms, boxes, rectangles, circles and arcs.
// Written from LegoPod's calls; not Rhino's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    [Serializable]
    public struct Plane
    {
        private Vector3d _x, _y, _z;

        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Origin = origin;
            _x = xDirection;
            _x.Unitize();
            _z = Vector3d.CrossProduct(xDirection, yDirection);
            _z.Unitize();
            _y = Vector3d.CrossProduct(_z, _x);
            _y.Unitize();
        }

        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin;
            _z = normal;
            _z.Unitize();
            _x = new Vector3d();
            _x.PerpendicularTo(_z);
            _x.Unitize();
            _y = Vector3d.CrossProduct(_z, _x);
        }

        public Plane(Plane other) : this(other.Origin, other.XAxis, other.YAxis) { }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get => _x; set => _x = value; }
        public Vector3d YAxis { get => _y; set => _y = value; }
        public Vector3d ZAxis { get => _z; set => _z = value; }
        public Vector3d Normal => _z;
        /// <summary>
        /// Checks only that the origin, X and Z are finite and that X and Z are nonzero;
        /// RhinoCommon's Plane.IsValid also requires an orthonormal frame, so a plane whose axes
        /// were set one by one through the setters can pass here and fail there.
        /// </summary>
        public bool IsValid => Origin.IsValid && _x.IsValid && _z.IsValid && !_x.IsZero && !_z.IsZero;

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        public static Plane Unset => new Plane { Origin = Point3d.Unset, _x = Vector3d.Unset, _y = Vector3d.Unset, _z = Vector3d.Unset };

        public Point3d PointAt(double u, double v) => Origin + _x * u + _y * v;
        public Point3d PointAt(double u, double v, double w) => Origin + _x * u + _y * v + _z * w;

        public bool ClosestParameter(Point3d p, out double s, out double t)
        {
            var d = p - Origin;
            s = d * _x;
            t = d * _y;
            return IsValid;
        }

        public Point3d ClosestPoint(Point3d p)
        {
            ClosestParameter(p, out var s, out var t);
            return PointAt(s, t);
        }

        public double DistanceTo(Point3d p) => (p - Origin) * _z;

        public bool Transform(Transform xform)
        {
            var o = xform * Origin;
            var x = xform * (Origin + _x) - o;
            var y = xform * (Origin + _y) - o;
            this = new Plane(o, x, y);
            return IsValid;
        }

        public bool Rotate(double angle, Vector3d axis) => Transform(Geometry.Transform.Rotation(angle, axis, Origin));
        public bool Translate(Vector3d delta)
        {
            Origin += delta;
            return true;
        }

        public void Flip() => this = new Plane(Origin, _y, _x);
        public override string ToString() => $"O({Origin}) X({_x}) Y({_y}) Z({_z})";
    }

    /// <summary>4x4 matrix, row-major; points are column vectors (p' = M * p).</summary>
    [Serializable]
    public struct Transform : IEquatable<Transform>
    {
        private double[] _m;

        private double[] M => _m ?? (_m = new double[16]);

        public Transform(double diagonal)
        {
            _m = new double[16];
            _m[0] = _m[5] = _m[10] = _m[15] = diagonal;
        }

        public double this[int row, int column]
        {
            get => _m == null ? 0 : _m[row * 4 + column];
            set
            {
                _m = (double[])M.Clone();
                _m[row * 4 + column] = value;
            }
        }

        public static Transform Identity => new Transform(1);
        public static Transform Unset
        {
            get
            {
                var t = new Transform { _m = new double[16] };
                for (var i = 0; i < 16; i++)
                {
                    t._m[i] = RhinoMath.UnsetValue;
                }
                return t;
            }
        }

        public bool IsValid => _m != null && _m.All(RhinoMath.IsValidDouble);
        public bool IsZero => _m == null || _m.All(v => v == 0);

        public static Transform Translation(Vector3d motion)
        {
            var t = Identity;
            t._m[3] = motion.X; t._m[7] = motion.Y; t._m[11] = motion.Z;
            return t;
        }

        public static Transform Translation(double dx, double dy, double dz) => Translation(new Vector3d(dx, dy, dz));

        public static Transform Scale(Point3d anchor, double factor) => Scale(new Plane(anchor, Vector3d.XAxis, Vector3d.YAxis), factor, factor, factor);

        public static Transform Scale(Plane plane, double xScale, double yScale, double zScale)
        {
            var s = Identity;
            s._m[0] = xScale; s._m[5] = yScale; s._m[10] = zScale;
            var toLocal = ChangeBasis(Plane.WorldXY, plane);
            var toWorld = ChangeBasis(plane, Plane.WorldXY);
            return toWorld * s * toLocal;
        }

        public static Transform Rotation(double angleRadians, Vector3d axis, Point3d center)
        {
            var a = axis;
            a.Unitize();
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), k = 1 - c;
            double x = a.X, y = a.Y, z = a.Z;
            var r = Identity;
            r._m[0] = c + x * x * k; r._m[1] = x * y * k - z * s; r._m[2] = x * z * k + y * s;
            r._m[4] = y * x * k + z * s; r._m[5] = c + y * y * k; r._m[6] = y * z * k - x * s;
            r._m[8] = z * x * k - y * s; r._m[9] = z * y * k + x * s; r._m[10] = c + z * z * k;
            var v = new Vector3d(center);
            return Translation(v) * r * Translation(-v);
        }

        public static Transform Rotation(double angleRadians, Point3d center) => Rotation(angleRadians, Vector3d.ZAxis, center);

        /// <summary>Maps plane0's frame onto plane1's frame.</summary>
        public static Transform PlaneToPlane(Plane plane0, Plane plane1) => FromFrame(plane1) * ToFrame(plane0);

        /// <summary>Coordinates in plane0 are turned into coordinates in plane1.</summary>
        public static Transform ChangeBasis(Plane plane0, Plane plane1) => ToFrame(plane1) * FromFrame(plane0);

        private static Transform FromFrame(Plane p)
        {
            var t = Identity;
            t._m[0] = p.XAxis.X; t._m[1] = p.YAxis.X; t._m[2] = p.ZAxis.X; t._m[3] = p.Origin.X;
            t._m[4] = p.XAxis.Y; t._m[5] = p.YAxis.Y; t._m[6] = p.ZAxis.Y; t._m[7] = p.Origin.Y;
            t._m[8] = p.XAxis.Z; t._m[9] = p.YAxis.Z; t._m[10] = p.ZAxis.Z; t._m[11] = p.Origin.Z;
            return t;
        }

        private static Transform ToFrame(Plane p)
        {
            var t = Identity;
            var o = new Vector3d(p.Origin);
            t._m[0] = p.XAxis.X; t._m[1] = p.XAxis.Y; t._m[2] = p.XAxis.Z; t._m[3] = -(p.XAxis * o);
            t._m[4] = p.YAxis.X; t._m[5] = p.YAxis.Y; t._m[6] = p.YAxis.Z; t._m[7] = -(p.YAxis * o);
            t._m[8] = p.ZAxis.X; t._m[9] = p.ZAxis.Y; t._m[10] = p.ZAxis.Z; t._m[11] = -(p.ZAxis * o);
            return t;
        }

        public static Transform operator *(Transform a, Transform b)
        {
            var r = new Transform { _m = new double[16] };
            for (var i = 0; i < 4; i++)
            {
                for (var j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (var k = 0; k < 4; k++)
                    {
                        s += a[i, k] * b[k, j];
                    }
                    r._m[i * 4 + j] = s;
                }
            }
            return r;
        }

        public static Point3d operator *(Transform m, Point3d p)
        {
            var x = m[0, 0] * p.X + m[0, 1] * p.Y + m[0, 2] * p.Z + m[0, 3];
            var y = m[1, 0] * p.X + m[1, 1] * p.Y + m[1, 2] * p.Z + m[1, 3];
            var z = m[2, 0] * p.X + m[2, 1] * p.Y + m[2, 2] * p.Z + m[2, 3];
            var w = m[3, 0] * p.X + m[3, 1] * p.Y + m[3, 2] * p.Z + m[3, 3];
            return w != 0 && w != 1 ? new Point3d(x / w, y / w, z / w) : new Point3d(x, y, z);
        }

        public static Vector3d operator *(Transform m, Vector3d v) => new Vector3d(
            m[0, 0] * v.X + m[0, 1] * v.Y + m[0, 2] * v.Z,
            m[1, 0] * v.X + m[1, 1] * v.Y + m[1, 2] * v.Z,
            m[2, 0] * v.X + m[2, 1] * v.Y + m[2, 2] * v.Z);

        public static bool operator ==(Transform a, Transform b) => a.Equals(b);
        public static bool operator !=(Transform a, Transform b) => !a.Equals(b);

        /// <summary>
        /// Returns double values, where RhinoCommon's ToFloatArray returns a float array; the order
        /// is the same, row by row when rowDominant is true and column by column otherwise.
        /// </summary>
        public double[] ToFloatArray(bool rowDominant)
        {
            var t = this;
            return Enumerable.Range(0, 16).Select(i => rowDominant ? t[i / 4, i % 4] : t[i % 4, i / 4]).ToArray();
        }

        public bool Equals(Transform o)
        {
            for (var i = 0; i < 4; i++)
            {
                for (var j = 0; j < 4; j++)
                {
                    if (this[i, j] != o[i, j])
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public override bool Equals(object obj) => obj is Transform t && Equals(t);
        public override int GetHashCode() => _m == null ? 0 : _m.Aggregate(17, (h, v) => h * 31 + v.GetHashCode());
        public override string ToString() => string.Join(",", ToFloatArray(true).Select(v => v.ToString(System.Globalization.CultureInfo.InvariantCulture)));
    }

    [Serializable]
    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max)
        {
            Min = min; Max = max;
        }

        public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
            : this(new Point3d(minX, minY, minZ), new Point3d(maxX, maxY, maxZ)) { }

        public BoundingBox(IEnumerable<Point3d> points) : this()
        {
            this = Empty;
            foreach (var p in points)
            {
                Union(p);
            }
        }

        public Point3d Min { get; set; }
        public Point3d Max { get; set; }

        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Point3d Center => (Min + Max) * 0.5;
        public Vector3d Diagonal => Max - Min;

        public void Union(Point3d p)
        {
            if (!IsValid)
            {
                Min = p; Max = p;
                return;
            }
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }

        public void Union(BoundingBox other)
        {
            if (!other.IsValid)
            {
                return;
            }
            Union(other.Min);
            Union(other.Max);
        }

        public static BoundingBox Union(BoundingBox a, BoundingBox b)
        {
            a.Union(b);
            return a;
        }

        public bool Contains(Point3d p) => IsValid && p.X >= Min.X && p.Y >= Min.Y && p.Z >= Min.Z && p.X <= Max.X && p.Y <= Max.Y && p.Z <= Max.Z;

        public Point3d[] GetCorners()
        {
            if (!IsValid)
            {
                return null;
            }
            double x0 = Min.X, y0 = Min.Y, z0 = Min.Z, x1 = Max.X, y1 = Max.Y, z1 = Max.Z;
            return new[]
            {
                new Point3d(x0, y0, z0), new Point3d(x1, y0, z0), new Point3d(x1, y1, z0), new Point3d(x0, y1, z0),
                new Point3d(x0, y0, z1), new Point3d(x1, y0, z1), new Point3d(x1, y1, z1), new Point3d(x0, y1, z1),
            };
        }

        public bool Transform(Transform xform)
        {
            var c = GetCorners();
            if (c == null)
            {
                return false;
            }
            this = new BoundingBox(c.Select(p => xform * p));
            return true;
        }

        public bool Inflate(double amount)
        {
            if (!IsValid)
            {
                return false;
            }
            var v = new Vector3d(amount, amount, amount);
            Min -= v;
            Max += v;
            return true;
        }

        public override string ToString() => $"{Min} - {Max}";
    }

    [Serializable]
    public struct Box
    {
        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize)
        {
            Plane = basePlane; X = xSize; Y = ySize; Z = zSize;
        }

        public Box(BoundingBox bbox)
        {
            Plane = Plane.WorldXY;
            X = new Interval(bbox.Min.X, bbox.Max.X);
            Y = new Interval(bbox.Min.Y, bbox.Max.Y);
            Z = new Interval(bbox.Min.Z, bbox.Max.Z);
        }

        public Box(Plane basePlane, BoundingBox bbox)
            : this(basePlane, new Interval(bbox.Min.X, bbox.Max.X), new Interval(bbox.Min.Y, bbox.Max.Y), new Interval(bbox.Min.Z, bbox.Max.Z)) { }

        public Plane Plane { get; set; }
        public Interval X { get; set; }
        public Interval Y { get; set; }
        public Interval Z { get; set; }

        public static Box Empty => new Box(Plane.WorldXY, new Interval(0, 0), new Interval(0, 0), new Interval(0, 0));
        public static Box Unset => new Box(Plane.Unset, Interval.Unset, Interval.Unset, Interval.Unset);
        /// <summary>
        /// Accepts any nonzero interval length, so a box whose interval runs from a higher T0 down
        /// to a lower T1 counts as valid here, while RhinoCommon's Box.IsValid requires all three
        /// intervals to be increasing.
        /// </summary>
        public bool IsValid => Plane.IsValid && X.IsValid && Y.IsValid && Z.IsValid && X.Length != 0 && Y.Length != 0 && Z.Length != 0;
        public Point3d Center => PointAt(0.5, 0.5, 0.5);
        public double Volume => Math.Abs(X.Length * Y.Length * Z.Length);
        public double Area => 2 * Math.Abs(X.Length * Y.Length + Y.Length * Z.Length + Z.Length * X.Length);

        public Point3d PointAt(double x, double y, double z) => Plane.PointAt(X.ParameterAt(x), Y.ParameterAt(y), Z.ParameterAt(z));

        public Point3d[] GetCorners() => new[]
        {
            PointAt(0, 0, 0), PointAt(1, 0, 0), PointAt(1, 1, 0), PointAt(0, 1, 0),
            PointAt(0, 0, 1), PointAt(1, 0, 1), PointAt(1, 1, 1), PointAt(0, 1, 1),
        };

        public BoundingBox BoundingBox => new BoundingBox(GetCorners());

        /// <summary>Moves the box's frame and sizes; works for rigid motions and axis-aligned scaling.</summary>
        public bool Transform(Transform xform)
        {
            var o = xform * Plane.PointAt(X.T0, Y.T0, Z.T0);
            // The unit axes are moved, not the sized edges, so a flat box (an edge of length 0) keeps its frame.
            var ex = xform * Plane.XAxis;
            var ey = xform * Plane.YAxis;
            var ez = xform * Plane.ZAxis;
            var p = new Plane(o, ex, ey);
            if (!p.IsValid)
            {
                return false;
            }
            this = new Box(p, new Interval(0, ex.Length * X.Length), new Interval(0, ey * p.YAxis * Y.Length), new Interval(0, ez * p.ZAxis * Z.Length));
            return true;
        }

        public Brep ToBrep() => Brep.CreateFromBox(this);
        public override string ToString() => $"Box({Plane.Origin}; {X}; {Y}; {Z})";
    }

    [Serializable]
    public struct Rectangle3d
    {
        public Rectangle3d(Plane plane, double width, double height) : this(plane, new Interval(0, width), new Interval(0, height)) { }

        public Rectangle3d(Plane plane, Interval x, Interval y)
        {
            Plane = plane; X = x; Y = y;
        }

        public Rectangle3d(Plane plane, Point3d cornerA, Point3d cornerB)
        {
            Plane = plane;
            plane.ClosestParameter(cornerA, out var a0, out var b0);
            plane.ClosestParameter(cornerB, out var a1, out var b1);
            X = new Interval(a0, a1);
            Y = new Interval(b0, b1);
        }

        public Plane Plane { get; set; }
        public Interval X { get; set; }
        public Interval Y { get; set; }

        public static Rectangle3d Unset => new Rectangle3d(Plane.Unset, Interval.Unset, Interval.Unset);
        public bool IsValid => Plane.IsValid && X.IsValid && Y.IsValid;
        /// <summary>Signed, as in the host: a rectangle built with a negative height has a negative Height.</summary>
        public double Width => X.Length;
        public double Height => Y.Length;
        public double Area => Math.Abs(Width * Height);
        public Point3d Center => Plane.PointAt(X.Mid, Y.Mid);
        public BoundingBox BoundingBox => new BoundingBox(new[] { Corner(0), Corner(1), Corner(2), Corner(3) });

        public Point3d Corner(int index) => index == 0 ? Plane.PointAt(X.T0, Y.T0) : index == 1 ? Plane.PointAt(X.T1, Y.T0)
            : index == 2 ? Plane.PointAt(X.T1, Y.T1) : Plane.PointAt(X.T0, Y.T1);

        public Polyline ToPolyline() => new Polyline(new[] { Corner(0), Corner(1), Corner(2), Corner(3), Corner(0) });
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(ToPolyline());

        public bool Transform(Transform xform)
        {
            var p = Plane;
            var c0 = xform * Corner(0);
            var c2 = xform * Corner(2);
            p.Transform(xform);
            this = new Rectangle3d(p, c0, c2);
            return true;
        }
    }

    [Serializable]
    public struct Circle
    {
        public Circle(Plane plane, double radius)
        {
            Plane = plane; Radius = radius;
        }

        public Circle(Point3d center, double radius) : this(new Plane(center, Vector3d.XAxis, Vector3d.YAxis), radius) { }

        public Plane Plane { get; set; }
        public double Radius { get; set; }
        public Point3d Center => Plane.Origin;
        public bool IsValid => Plane.IsValid && Radius > 0;
        public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));
        /// <summary>
        /// Builds the curve from sampled points rather than the exact rational circle RhinoCommon
        /// gives: a full turn of 2π at one segment per π/32 makes 64 segments, and the last point
        /// is set equal to the first so the curve closes exactly.
        /// </summary>
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(Arc.Sample(this, 0, 2 * Math.PI, true)) { IsCircleLike = true };
    }

    [Serializable]
    public struct Arc
    {
        public Arc(Plane plane, double radius, double angleRadians) : this(new Circle(plane, radius), new Interval(0, angleRadians)) { }

        public Arc(Circle circle, Interval angleIntervalRadians)
        {
            Plane = circle.Plane; Radius = circle.Radius; AngleDomain = angleIntervalRadians;
        }

        public Plane Plane { get; set; }
        public double Radius { get; set; }
        public Interval AngleDomain { get; set; }
        public double Angle => AngleDomain.Length;
        public Point3d Center => Plane.Origin;
        /// <summary>
        /// Allows any nonzero sweep, negative or beyond a full turn; RhinoCommon's Arc.IsValid also
        /// requires the angle to be positive and at most 2π.
        /// </summary>
        public bool IsValid => Plane.IsValid && Radius > 0 && Angle != 0;
        public double Length => Math.Abs(Angle) * Radius;
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(Sample(new Circle(Plane, Radius), AngleDomain.T0, AngleDomain.T1, false));

        internal static Polyline Sample(Circle c, double a0, double a1, bool closed)
        {
            // Arcs are sampled too, not exact as in RhinoCommon: a quarter turn of π/2 divided by
            // π/32 gives 16 segments, and any sweep below π/4 still gets the floor of 8.
            var n = Math.Max(8, (int)Math.Ceiling(Math.Abs(a1 - a0) / (Math.PI / 32)));
            var pts = Enumerable.Range(0, n + 1).Select(i => c.PointAt(a0 + (a1 - a0) * i / n)).ToList();
            if (closed)
            {
                pts[n] = pts[0];
            }
            return new Polyline(pts);
        }
    }

    /// <summary>An ordered list of points.</summary>
    [Serializable]
    public class Polyline : List<Point3d>
    {
        public Polyline() { }
        public Polyline(IEnumerable<Point3d> points) : base(points) { }

        public bool IsClosed => Count > 2 && this[0].EpsilonEquals(this[Count - 1], 1e-9);
        /// <summary>
        /// Only counts points; RhinoCommon's Polyline.IsValid also rejects a polyline with two
        /// equal consecutive points.
        /// </summary>
        public bool IsValid => Count > 1;
        public double Length => SegmentCount == 0 ? 0 : Enumerable.Range(0, SegmentCount).Sum(i => this[i].DistanceTo(this[i + 1]));
        public int SegmentCount => Math.Max(0, Count - 1);
        public Line SegmentAt(int i) => new Line(this[i], this[i + 1]);
        public Polyline Duplicate() => new Polyline(this);
        public void Transform(Transform xform)
        {
            for (var i = 0; i < Count; i++)
            {
                this[i] = xform * this[i];
            }
        }
    }
}
