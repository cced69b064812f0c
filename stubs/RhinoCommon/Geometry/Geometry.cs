// Stand-in for RhinoCommon.dll (Rhino): geometry objects (GeometryBase, curves, points, meshes, breps).
// Written from LegoPod's calls; not Rhino's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry.Collections;
using Rhino.Runtime;

namespace Rhino.Geometry
{
    /// <summary>Base of all geometry; deep copies go through the object's own serialized form.</summary>
    [Serializable]
    public abstract class GeometryBase : CommonObject
    {
        private ArchivableDictionary _userDictionary;

        public ArchivableDictionary UserDictionary => _userDictionary ?? (_userDictionary = new ArchivableDictionary());
        public abstract ObjectType ObjectType { get; }
        public virtual bool IsValid => true;

        /// <summary>The points that define the geometry (used for boxes and transforms).</summary>
        internal abstract IEnumerable<Point3d> DefiningPoints { get; }

        public abstract bool Transform(Transform xform);
        public bool Translate(Vector3d motion) => Transform(Geometry.Transform.Translation(motion));
        public bool Rotate(double angleRadians, Vector3d axis, Point3d center) => Transform(Geometry.Transform.Rotation(angleRadians, axis, center));
        public bool Scale(double factor) => Transform(Geometry.Transform.Scale(Point3d.Origin, factor));

        /// <summary>
        /// The accurate flag is ignored, so the box always encloses the defining points; for a
        /// NURBS curve that means its control polygon, whereas Rhino's accurate box fits the curve
        /// itself.
        /// </summary>
        public BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(DefiningPoints);
        public BoundingBox GetBoundingBox(Transform xform) => new BoundingBox(DefiningPoints.Select(p => xform * p));
        public BoundingBox GetBoundingBox(Plane plane)
        {
            var toPlane = Geometry.Transform.ChangeBasis(Plane.WorldXY, plane);
            return GetBoundingBox(toPlane);
        }

        public GeometryBase Duplicate() => (GeometryBase)DeepCopy();
        public GeometryBase DuplicateShallow() => Duplicate();

        public bool SetUserString(string key, string value)
        {
            // User strings are kept in UserDictionary under keys with a "~" prefix in this stub,
            // so they appear among that dictionary's entries; Rhino stores user strings apart from
            // UserDictionary.
            UserDictionary.Set("~" + key, value);
            return true;
        }

        public string GetUserString(string key) => UserDictionary.TryGetValue("~" + key, out var v) ? v as string : null;
    }

    /// <summary>Any curve, kept as a polyline of its defining points.</summary>
    [Serializable]
    public abstract class Curve : GeometryBase
    {
        internal Polyline Points = new Polyline();

        protected Curve() { }
        protected Curve(IEnumerable<Point3d> points)
        {
            Points = new Polyline(points);
        }

        public override ObjectType ObjectType => ObjectType.Curve;
        internal override IEnumerable<Point3d> DefiningPoints => Points;
        public override bool IsValid => Points.Count > 1;
        public bool IsClosed => Points.IsClosed;
        public Interval Domain => new Interval(0, Math.Max(1, Points.SegmentCount));
        public Point3d PointAtStart => Points.Count == 0 ? Point3d.Unset : Points[0];
        public Point3d PointAtEnd => Points.Count == 0 ? Point3d.Unset : Points[Points.Count - 1];

        public override bool Transform(Transform xform)
        {
            Points.Transform(xform);
            return true;
        }

        /// <summary>Parameter t runs over the segments: segment i spans [i, i+1].</summary>
        public Point3d PointAt(double t)
        {
            if (Points.Count == 1)
            {
                return Points[0];
            }
            var i = (int)Math.Floor(Math.Max(0, Math.Min(Points.SegmentCount - 1, t)));
            return Points.SegmentAt(i).PointAt(t - i);
        }

        public double GetLength() => Points.Length;

        public bool IsPlanar() => IsPlanar(1e-8);

        public bool IsPlanar(double tolerance) => TryGetPlane(out _, tolerance);

        public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, 1e-8);

        public bool TryGetPlane(out Plane plane, double tolerance)
        {
            plane = Plane.Unset;
            if (!PlaneMath.TryFit(Points, out var p))
            {
                return false;
            }
            if (Points.Any(q => Math.Abs(p.DistanceTo(q)) > Math.Max(tolerance, 1e-8)))
            {
                return false;
            }
            plane = p;
            return true;
        }

        /// <summary>Area enclosed by a closed planar curve (0 otherwise).</summary>
        internal double EnclosedArea => IsClosed && TryGetPlane(out var p) ? Math.Abs(PlaneMath.SignedArea(Points, p)) : 0;

        public new Curve Duplicate() => (Curve)base.Duplicate();
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(Points);
        public bool Reverse()
        {
            Points.Reverse();
            return true;
        }

    }

    [Serializable]
    public class LineCurve : Curve
    {
        public LineCurve(Line line) : base(new[] { line.From, line.To }) { }
        public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }
        public Line Line => new Line(PointAtStart, PointAtEnd);
    }

    [Serializable]
    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points) : base(points) { }
        public Point3d Point(int index) => Points[index];
        public Polyline ToPolyline() => new Polyline(Points);
    }

    /// <summary>A NURBS curve here is its control polygon.</summary>
    [Serializable]
    public class NurbsCurve : Curve
    {
        internal bool IsCircleLike;

        public NurbsCurve(IEnumerable<Point3d> points) : base(points) { }

        /// <summary>
        /// The periodic and degree arguments are ignored here, and the points stay a polyline,
        /// whereas Rhino builds a curve of the given degree with these as control points.
        /// </summary>
        public static NurbsCurve Create(bool periodic, int degree, IEnumerable<Point3d> points) => new NurbsCurve(points);
    }

    [Serializable]
    public class ArcCurve : Curve
    {
        public ArcCurve(Circle circle) : base(circle.ToNurbsCurve().Points) { }
        public ArcCurve(Arc arc) : base(arc.ToNurbsCurve().Points) { }
    }

    [Serializable]
    public class Point : GeometryBase
    {
        public Point(Point3d location)
        {
            Location = location;
        }

        public Point3d Location { get; set; }
        public override ObjectType ObjectType => ObjectType.Point;
        internal override IEnumerable<Point3d> DefiningPoints => new[] { Location };

        public override bool Transform(Transform xform)
        {
            Location = xform * Location;
            return true;
        }
    }

    [Serializable]
    public class Mesh : GeometryBase
    {
        public Mesh()
        {
            Vertices = new MeshVertexList();
            Faces = new MeshFaceList();
        }

        public MeshVertexList Vertices { get; private set; }
        public MeshFaceList Faces { get; private set; }
        public override ObjectType ObjectType => ObjectType.Mesh;
        public override bool IsValid => Vertices.Count > 0;
        internal override IEnumerable<Point3d> DefiningPoints => Vertices;

        public override bool Transform(Transform xform)
        {
            for (var i = 0; i < Vertices.Count; i++)
            {
                Vertices[i] = xform * Vertices[i];
            }
            return true;
        }

        public new Mesh Duplicate() => (Mesh)base.Duplicate();
    }

    /// <summary>A flat surface: a plane with its u and v extents.</summary>
    [Serializable]
    public class Surface : GeometryBase
    {
        internal Surface(Plane plane, Interval u, Interval v)
        {
            Plane = plane; U = u; V = v;
        }

        internal Plane Plane;
        internal Interval U, V;
        public override ObjectType ObjectType => ObjectType.Surface;
        public Interval Domain(int direction) => direction == 0 ? U : V;
        public Point3d PointAt(double u, double v) => Plane.PointAt(u, v);
        public Vector3d NormalAt(double u, double v) => Plane.ZAxis;
        public bool TryGetPlane(out Plane plane)
        {
            plane = Plane;
            return true;
        }

        internal override IEnumerable<Point3d> DefiningPoints => new[] { PointAt(U.T0, V.T0), PointAt(U.T1, V.T0), PointAt(U.T1, V.T1), PointAt(U.T0, V.T1) };

        public override bool Transform(Transform xform)
        {
            var o = xform * Plane.Origin;
            var x = xform * (Plane.Origin + Plane.XAxis) - o;
            var y = xform * (Plane.Origin + Plane.YAxis) - o;
            Plane = new Plane(o, x, y);
            U = new Interval(U.T0 * x.Length, U.T1 * x.Length);
            V = new Interval(V.T0 * y.Length, V.T1 * y.Length);
            return true;
        }

        public Brep ToBrep()
        {
            var b = new Brep();
            var loop = new Polyline(DefiningPoints) { PointAt(U.T0, V.T0) };
            b.AddFace(Plane, new List<Polyline> { loop });
            return b;
        }
    }

    /// <summary>A boundary representation made of flat faces, each an outer loop and holes.</summary>
    [Serializable]
    public class Brep : GeometryBase
    {
        internal readonly List<BrepFace> FaceList = new List<BrepFace>();

        public Brep()
        {
        }

        public BrepFaceList Faces => new BrepFaceList(FaceList);
        /// <summary>
        /// Each loop becomes a single edge in this stub, and edges shared by two faces are not
        /// merged, so a box from CreateFromBox gives 6 edges where Rhino gives 12.
        /// </summary>
        public BrepEdgeList Edges => new BrepEdgeList(FaceList.SelectMany(f => f.Loops).Select(l => new BrepEdge(new PolylineCurve(l))).ToList());
        public BrepSurfaceList Surfaces => new BrepSurfaceList(FaceList.Select(f => f.ToSurface()).ToList());
        public override ObjectType ObjectType => ObjectType.Brep;
        public override bool IsValid => FaceList.Count > 0;
        /// <summary>
        /// Any brep with four or more faces counts as solid here; Rhino instead requires the brep
        /// to be closed, so an open brep with six faces is not solid there.
        /// </summary>
        public bool IsSolid => FaceList.Count >= 4;
        internal override IEnumerable<Point3d> DefiningPoints => FaceList.SelectMany(f => f.Loops).SelectMany(l => l);

        internal BrepFace AddFace(Plane plane, List<Polyline> loops)
        {
            var f = new BrepFace(this, plane, loops);
            FaceList.Add(f);
            return f;
        }

        public override bool Transform(Transform xform)
        {
            foreach (var f in FaceList)
            {
                f.TransformFace(xform);
            }
            return true;
        }

        public void Flip()
        {
            foreach (var f in FaceList)
            {
                f.FlipFace();
            }
        }

        public double GetArea() => FaceList.Sum(f => f.Area);
        public new Brep Duplicate() => (Brep)base.Duplicate();

        /// <summary>One planar face per closed planar curve; curves lying inside another become its holes.</summary>
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            var loops = inputLoops.Where(c => c != null && c.IsClosed && c.TryGetPlane(out _, tolerance)).ToList();
            if (loops.Count == 0)
            {
                return null;
            }
            loops.TryGetPlane(out var plane);
            var outer = new List<Polyline>();
            var owned = new Dictionary<Polyline, List<Polyline>>();
            foreach (var c in loops.OrderByDescending(c => c.EnclosedArea))
            {
                var host = outer.FirstOrDefault(o => PlaneMath.Contains(o, c.Points[0], plane) && !owned[o].Any(h => PlaneMath.Contains(h, c.Points[0], plane)));
                if (host == null)
                {
                    var p = new Polyline(c.Points);
                    outer.Add(p);
                    owned[p] = new List<Polyline>();
                }
                else
                {
                    owned[host].Add(new Polyline(c.Points));
                }
            }
            return outer.Select(o =>
            {
                var b = new Brep();
                b.AddFace(plane, new[] { o }.Concat(owned[o]).ToList());
                return b;
            }).ToArray();
        }

        public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance) => CreatePlanarBreps(new[] { inputLoop }, tolerance);

        public static Brep CreateFromBox(Box box)
        {
            var c = box.GetCorners();
            var b = new Brep();
            int[][] faces = { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } };
            foreach (var f in faces)
            {
                var loop = new Polyline(f.Select(i => c[i])) { c[f[0]] };
                b.AddFace(new Plane(c[f[0]], c[f[1]] - c[f[0]], c[f[3]] - c[f[0]]), new List<Polyline> { loop });
            }
            return b;
        }
    }

    [Serializable]
    public class BrepFace
    {
        internal BrepFace(Brep brep, Plane plane, List<Polyline> loops)
        {
            Brep = brep; Plane = plane; Loops = loops;
        }

        internal Plane Plane;
        internal List<Polyline> Loops;

        public Brep Brep { get; }
        public bool OrientationIsReversed { get; private set; }
        public Vector3d NormalAt(double u, double v) => OrientationIsReversed ? -Plane.ZAxis : Plane.ZAxis;

        public bool TryGetPlane(out Plane plane)
        {
            plane = Plane;
            if (OrientationIsReversed)
            {
                plane.Flip();
            }
            return true;
        }
        public double Area => Math.Max(0, Math.Abs(PlaneMath.SignedArea(Loops[0], Plane)) - Loops.Skip(1).Sum(l => Math.Abs(PlaneMath.SignedArea(l, Plane))));

        internal void FlipFace() => OrientationIsReversed = !OrientationIsReversed;

        internal void TransformFace(Transform xform)
        {
            Plane.Transform(xform);
            foreach (var l in Loops)
            {
                l.Transform(xform);
            }
        }

        internal Surface ToSurface()
        {
            var b = new BoundingBox(Loops[0].Select(p =>
            {
                Plane.ClosestParameter(p, out var s, out var t);
                return new Point3d(s, t, 0);
            }));
            return new Surface(Plane, new Interval(b.Min.X, b.Max.X), new Interval(b.Min.Y, b.Max.Y));
        }
    }

    [Serializable]
    public class BrepEdge
    {
        internal BrepEdge(Curve curve)
        {
            EdgeCurve = curve;
        }

        public Curve EdgeCurve { get; }
    }

    /// <summary>Plane fitting and area helpers shared by curves, breps and hatches.</summary>
    internal static class PlaneMath
    {
        /// <summary>Plane through the points using Newell's normal; a line or a point gets a plane containing it.</summary>
        public static bool TryFit(IList<Point3d> pts, out Plane plane)
        {
            plane = Plane.Unset;
            if (pts.Count == 0)
            {
                return false;
            }
            var n = new Vector3d();
            var c = new Vector3d();
            for (var i = 0; i < pts.Count; i++)
            {
                Point3d a = pts[i], b = pts[(i + 1) % pts.Count];
                n += new Vector3d((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
                c += new Vector3d(a);
            }
            var o = new Point3d(c / pts.Count);
            if (n.Length < 1e-12)
            {
                var far = pts.OrderByDescending(p => p.DistanceTo(pts[0])).First() - pts[0];
                if (far.Length < 1e-12)
                {
                    plane = new Plane(o, Vector3d.XAxis, Vector3d.YAxis);
                    return true;
                }
                var other = new Vector3d();
                other.PerpendicularTo(far);
                plane = Vector3d.CrossProduct(far, Vector3d.ZAxis).Length > 1e-12 ? new Plane(o, far, Vector3d.CrossProduct(Vector3d.ZAxis, far)) : new Plane(o, far, other);
                return true;
            }
            plane = n.IsParallelTo(Vector3d.ZAxis, 1e-9) != 0 ? new Plane(o, Vector3d.XAxis, n.Z > 0 ? Vector3d.YAxis : -Vector3d.YAxis) : new Plane(o, n);
            return true;
        }

        public static bool TryGetPlane(this IEnumerable<Curve> curves, out Plane plane) => TryFit(curves.SelectMany(c => c.Points).ToList(), out plane);

        /// <summary>Shoelace area in the plane's coordinates (positive when counter-clockwise about its normal).</summary>
        public static double SignedArea(IList<Point3d> pts, Plane plane)
        {
            double a = 0;
            for (var i = 0; i < pts.Count; i++)
            {
                plane.ClosestParameter(pts[i], out var x0, out var y0);
                plane.ClosestParameter(pts[(i + 1) % pts.Count], out var x1, out var y1);
                a += x0 * y1 - x1 * y0;
            }
            return a / 2;
        }

        /// <summary>Even-odd point-in-polygon test in the plane's coordinates.</summary>
        public static bool Contains(IList<Point3d> loop, Point3d p, Plane plane)
        {
            plane.ClosestParameter(p, out var px, out var py);
            var inside = false;
            for (int i = 0, j = loop.Count - 1; i < loop.Count; j = i++)
            {
                plane.ClosestParameter(loop[i], out var xi, out var yi);
                plane.ClosestParameter(loop[j], out var xj, out var yj);
                if ((yi > py) != (yj > py) && px < (xj - xi) * (py - yi) / (yj - yi) + xi)
                {
                    inside = !inside;
                }
            }
            return inside;
        }
    }
}

namespace Rhino.Geometry.Collections
{
    [Serializable]
    public class MeshVertexList : List<Point3d>
    {
        public int Add(double x, double y, double z)
        {
            Add(new Point3d(x, y, z));
            return Count - 1;
        }
    }

    [Serializable]
    public class MeshFaceList : List<int[]>
    {
        public int AddFace(int a, int b, int c)
        {
            Add(new[] { a, b, c });
            return Count - 1;
        }

        public int AddFace(int a, int b, int c, int d)
        {
            Add(new[] { a, b, c, d });
            return Count - 1;
        }
    }

    public class BrepFaceList : List<BrepFace>
    {
        internal BrepFaceList(IEnumerable<BrepFace> faces) : base(faces) { }
    }

    public class BrepEdgeList : List<BrepEdge>
    {
        internal BrepEdgeList(IEnumerable<BrepEdge> edges) : base(edges) { }
    }

    public class BrepSurfaceList : List<Surface>
    {
        internal BrepSurfaceList(IEnumerable<Surface> surfaces) : base(surfaces) { }
    }
}
