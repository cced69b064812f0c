// Stand-in for Grasshopper.dll: the built-in goo types, GH_Convert and the literal parser behind text casts.
// Written from LegoPod's calls; not Grasshopper's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Point = Rhino.Geometry.Point;

namespace Grasshopper.Kernel.Expressions
{
    /// <summary>Reads a literal typed by a user: "quoted text", true/false, integers and decimals.</summary>
    public static class GH_LiteralParser
    {
        public static object Evaluate(string expression)
        {
            var s = (expression ?? "").Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
            {
                return s.Substring(1, s.Length - 2);
            }
            if (bool.TryParse(s, out var b))
            {
                return b;
            }
            if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
            {
                return i;
            }
            if (TryNumber(s, out var d))
            {
                return d;
            }
            return s;
        }

        public static bool TryNumber(string text, out double value) =>
            double.TryParse((text ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }
}

namespace Grasshopper.Kernel
{
    public enum GH_Conversion { Primary, Secondary, Both }

    /// <summary>Conversions between plain values, Rhino geometry and goo.</summary>
    public static class GH_Convert
    {
        /// <summary>Wraps a plain value or Rhino object in its goo type; goo stays as is, unknown values are wrapped in GH_ObjectWrapper.</summary>
        public static IGH_Goo ToGoo(object value)
        {
            switch (value)
            {
                case null: return null;
                case IGH_Goo goo: return goo;
                case string s: return new GH_String(s);
                case double d: return new GH_Number(d);
                case float f: return new GH_Number(f);
                case int i: return new GH_Integer(i);
                case bool b: return new GH_Boolean(b);
                case Color c: return new GH_Colour(c);
                case Guid g: return new GH_Guid(g);
                case Interval iv: return new GH_Interval(iv);
                case Transform x: return new GH_Transform(x);
                case DisplayMaterial m: return new GH_Material(m);
                default: return (IGH_Goo)ToGeometricGoo(value) ?? new GH_ObjectWrapper(value);
            }
        }

        public static IGH_GeometricGoo ToGeometricGoo(object value)
        {
            switch (value)
            {
                case IGH_GeometricGoo goo: return goo;
                case Point3d p: return new GH_Point(p);
                case Point p: return new GH_Point(p.Location);
                case Vector3d v: return new GH_Vector(v);
                case Plane pl: return new GH_Plane(pl);
                case Line l: return new GH_Line(l);
                case Circle c: return new GH_Circle(c);
                case Arc a: return new GH_Arc(a);
                case Box b: return new GH_Box(b);
                case Rectangle3d r: return new GH_Rectangle(r);
                case Curve c: return new GH_Curve(c);
                case Mesh m: return new GH_Mesh(m);
                case Brep br: return new GH_Surface(br);
                case Surface s: return new GH_Surface(s);
                default: return null;
            }
        }

        /// <summary>The Rhino geometry behind a goo or value (points, lines, rectangles and boxes become geometry objects).</summary>
        public static GeometryBase ToGeometryBase(object value)
        {
            if (value is GH_GeometryGroup)
            {
                return null;
            }
            if (value is IGH_Goo goo)
            {
                value = goo.ScriptVariable();
            }
            switch (value)
            {
                case GeometryBase g: return g;
                case Point3d p: return new Point(p);
                case Line l: return new LineCurve(l);
                case Rectangle3d r: return r.ToNurbsCurve();
                case Box b: return b.ToBrep();
                default: return null;
            }
        }

        public static bool ToPlane(object data, ref Plane plane, GH_Conversion conversion)
        {
            if (data is IGH_Goo goo && !(data is GH_Point))
            {
                data = goo.ScriptVariable();
            }
            bool secondary = conversion != GH_Conversion.Primary;
            switch (data)
            {
                case Plane p:
                    plane = p;
                    return true;
                case Rectangle3d r when secondary:
                    plane = r.Plane;
                    return true;
                case Box b when secondary:
                    plane = b.Plane;
                    return true;
                case Brep brep when secondary && brep.Faces.Count > 0:
                    return brep.Faces[0].TryGetPlane(out plane);
                case Surface s when secondary:
                    return s.TryGetPlane(out plane);
                case GH_Point pt when secondary:
                    plane = new Plane(pt.Value, Vector3d.ZAxis);
                    return true;
                default:
                    return false;
            }
        }
    }
}

namespace Grasshopper.Kernel.Types
{
    public class GH_String : GH_Goo<string>
    {
        public GH_String() : base("")
        {
        }

        public GH_String(string value) : base(value)
        {
        }

        public override string TypeName => "Text";
        public override string TypeDescription => "A text string";

        /// <summary>Any goo becomes its text.</summary>
        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case null: return false;
                case string s: m_value = s; return true;
                case GH_Number n: m_value = n.Value.ToString(CultureInfo.InvariantCulture); return true;
                case IGH_Goo g: m_value = g.ToString(); return true;
                case IFormattable f: m_value = f.ToString(null, CultureInfo.InvariantCulture); return true;
                default: m_value = source.ToString(); return true;
            }
        }
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number()
        {
        }

        public GH_Number(double value) : base(value)
        {
        }

        public override string TypeName => "Number";
        public override string ToString() => m_value.ToString(CultureInfo.InvariantCulture);

        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case double d: m_value = d; return true;
                case int i: m_value = i; return true;
                case GH_Number n: m_value = n.Value; return true;
                case GH_Integer i: m_value = i.Value; return true;
                case GH_Boolean b: m_value = b.Value ? 1 : 0; return true;
                case GH_String s: return GH_LiteralParser.TryNumber(s.Value, out m_value);
                case string s: return GH_LiteralParser.TryNumber(s, out m_value);
                default: return base.CastFrom(source);
            }
        }
    }

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer()
        {
        }

        public GH_Integer(int value) : base(value)
        {
        }

        public override string TypeName => "Integer";

        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case int i: m_value = i; return true;
                case GH_Integer i: m_value = i.Value; return true;
                case GH_Boolean b: m_value = b.Value ? 1 : 0; return true;
                case double d: m_value = (int)Math.Round(d); return true;
                case GH_Number n: m_value = (int)Math.Round(n.Value); return true;
                case GH_String s when GH_LiteralParser.TryNumber(s.Value, out var d):
                    m_value = (int)Math.Round(d);
                    return true;
                default: return base.CastFrom(source);
            }
        }
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean()
        {
        }

        public GH_Boolean(bool value) : base(value)
        {
        }

        public override string TypeName => "Boolean";

        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case bool b: m_value = b; return true;
                case GH_Boolean b: m_value = b.Value; return true;
                case GH_Integer i: m_value = i.Value != 0; return true;
                case GH_Number n: m_value = n.Value != 0; return true;
                case GH_String s:
                    switch (s.Value.Trim().ToLowerInvariant())
                    {
                        case "true": case "yes": case "1": m_value = true; return true;
                        case "false": case "no": case "0": m_value = false; return true;
                        default: return false;
                    }
                default: return base.CastFrom(source);
            }
        }
    }

    public class GH_Colour : GH_Goo<Color>
    {
        public GH_Colour()
        {
        }

        public GH_Colour(Color value) : base(value)
        {
        }

        public override string TypeName => "Colour";
        public override bool IsValid => true;

        /// <summary>Also reads "r,g,b", "a,r,g,b", a colour name, or an integer ARGB.</summary>
        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case GH_Integer i:
                    m_value = Color.FromArgb(i.Value);
                    return true;
                case GH_String s:
                    var parts = s.Value.Split(',').Select(p => p.Trim()).ToArray();
                    if (parts.Length >= 3 && parts.All(p => int.TryParse(p, out _)))
                    {
                        var n = parts.Select(int.Parse).ToArray();
                        m_value = n.Length == 3 ? Color.FromArgb(n[0], n[1], n[2]) : Color.FromArgb(n[0], n[1], n[2], n[3]);
                        return true;
                    }
                    m_value = Color.FromName(s.Value.Trim());
                    return m_value.IsKnownColor;
                default:
                    return base.CastFrom(source);
            }
        }
    }

    public class GH_Guid : GH_Goo<Guid>
    {
        public GH_Guid()
        {
        }

        public GH_Guid(Guid value) : base(value)
        {
        }

        public override string TypeName => "Guid";
        public override bool IsValid => true;

        /// <summary>Also takes text ids and the id of referenced geometry.</summary>
        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case GH_String s: return Guid.TryParse(s.Value, out m_value);
                case string s: return Guid.TryParse(s, out m_value);
                case IGH_GeometricGoo g when g.IsReferencedGeometry:
                    m_value = g.ReferenceID;
                    return true;
                default: return base.CastFrom(source);
            }
        }
    }

    public class GH_Interval : GH_Goo<Interval>
    {
        public GH_Interval()
        {
        }

        public GH_Interval(Interval value) : base(value)
        {
        }

        public override string TypeName => "Interval";
    }

    public class GH_Transform : GH_Goo<Transform>
    {
        public GH_Transform()
        {
            m_value = Transform.Identity;
        }

        public GH_Transform(Transform value) : base(value)
        {
        }

        public override string TypeName => "Transform";
    }

    /// <summary>A display material; RdkMaterialId refers to a render material of the document when set.</summary>
    public class GH_Material : GH_Goo<DisplayMaterial>
    {
        public GH_Material()
        {
            m_value = new DisplayMaterial(Color.White);
        }

        public GH_Material(DisplayMaterial value) : base(value)
        {
        }

        public GH_Material(Color colour) : base(new DisplayMaterial(colour))
        {
        }

        public Guid RdkMaterialId { get; set; }
        public override string TypeName => "Shader";

        public override bool CastFrom(object source)
        {
            if (source is GH_Colour c)
            {
                m_value = new DisplayMaterial(c.Value);
                return true;
            }
            return base.CastFrom(source);
        }
    }

    /// <summary>Wraps any object; baking hands on to the wrapped goo or geometry.</summary>
    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper()
        {
        }

        public GH_ObjectWrapper(object value) : base(value)
        {
        }

        public override string TypeName => "Generic Data";

        public override bool CastFrom(object source)
        {
            m_value = source is GH_ObjectWrapper w ? w.Value : source;
            return source != null;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (m_value is IGH_Goo goo && goo.CastTo(out Q inner))
            {
                target = inner;
                return true;
            }
            return base.CastTo(ref target);
        }

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, ref Guid obj_guid)
        {
            if (m_value is IGH_BakeAwareData bake)
            {
                return bake.BakeGeometry(doc, att, out obj_guid);
            }
            var geometry = GH_Convert.ToGeometryBase(m_value);
            if (geometry == null || doc == null)
            {
                return false;
            }
            obj_guid = doc.Objects.Add(geometry, att ?? new ObjectAttributes());
            return obj_guid != Guid.Empty;
        }
    }

    public class GH_Point : GH_GeometricGoo<Point3d>
    {
        public GH_Point()
        {
        }

        public GH_Point(Point3d value) : base(value)
        {
        }

        public override string TypeName => "Point";

        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case Point p: m_value = p.Location; return true;
                case GH_Plane pl: m_value = pl.Value.Origin; return true;
                default: return base.CastFrom(source);
            }
        }
    }

    public class GH_Vector : GH_GeometricGoo<Vector3d>
    {
        public GH_Vector()
        {
        }

        public GH_Vector(Vector3d value) : base(value)
        {
        }

        public override string TypeName => "Vector";
    }

    public class GH_Plane : GH_GeometricGoo<Plane>
    {
        public GH_Plane()
        {
            m_value = Plane.WorldXY;
        }

        public GH_Plane(Plane value) : base(value)
        {
        }

        public override string TypeName => "Plane";

        public override bool CastFrom(object source)
        {
            var plane = Plane.WorldXY;
            if (!(source is GH_Point) && GH_Convert.ToPlane(source, ref plane, GH_Conversion.Both))
            {
                m_value = plane;
                return true;
            }
            return base.CastFrom(source);
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(Point3d) || typeof(Q) == typeof(GH_Point))
            {
                target = typeof(Q) == typeof(Point3d) ? (Q)(object)m_value.Origin : (Q)(object)new GH_Point(m_value.Origin);
                return true;
            }
            return base.CastTo(ref target);
        }
    }

    public class GH_Line : GH_GeometricGoo<Line>
    {
        public GH_Line()
        {
        }

        public GH_Line(Line value) : base(value)
        {
        }

        public override string TypeName => "Line";
    }

    public class GH_Circle : GH_GeometricGoo<Circle>
    {
        public GH_Circle()
        {
        }

        public GH_Circle(Circle value) : base(value)
        {
        }

        public override string TypeName => "Circle";
        public override bool CastTo<Q>(ref Q target) => GH_Curve.CastCurve(new ArcCurve(m_value), ref target) || base.CastTo(ref target);
    }

    public class GH_Arc : GH_GeometricGoo<Arc>
    {
        public GH_Arc()
        {
        }

        public GH_Arc(Arc value) : base(value)
        {
        }

        public override string TypeName => "Arc";
        public override bool CastTo<Q>(ref Q target) => GH_Curve.CastCurve(new ArcCurve(m_value), ref target) || base.CastTo(ref target);
    }

    public class GH_Box : GH_GeometricGoo<Box>
    {
        public GH_Box()
        {
        }

        public GH_Box(Box value) : base(value)
        {
        }

        public override string TypeName => "Box";

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(Brep))
            {
                target = (Q)(object)m_value.ToBrep();
                return true;
            }
            return base.CastTo(ref target);
        }
    }

    public class GH_Rectangle : GH_GeometricGoo<Rectangle3d>
    {
        public GH_Rectangle()
        {
        }

        public GH_Rectangle(Rectangle3d value) : base(value)
        {
        }

        public override string TypeName => "Rectangle";

        public override bool CastTo<Q>(ref Q target) => GH_Curve.CastCurve(m_value.ToNurbsCurve(), ref target) || base.CastTo(ref target);
    }

    public class GH_Curve : GH_GeometricGoo<Curve>
    {
        public GH_Curve()
        {
        }

        public GH_Curve(Curve value) : base(value)
        {
        }

        public override string TypeName => "Curve";

        /// <summary>Hands a curve out as a Curve or a GH_Curve (the casts of goo that are curves).</summary>
        internal static bool CastCurve<Q>(Curve curve, ref Q target)
        {
            if (typeof(Q) != typeof(Curve) && typeof(Q) != typeof(GH_Curve))
            {
                return false;
            }
            target = typeof(Q) == typeof(Curve) ? (Q)(object)curve : (Q)(object)new GH_Curve(curve);
            return true;
        }

        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case Line l: m_value = new LineCurve(l); return true;
                case GH_Line l: m_value = new LineCurve(l.Value); return true;
                case GH_Rectangle r: m_value = r.Value.ToNurbsCurve(); return true;
                default: return base.CastFrom(source);
            }
        }
    }

    /// <summary>A surface, kept as a single-face Brep.</summary>
    public class GH_Surface : GH_GeometricGoo<Brep>
    {
        public GH_Surface()
        {
        }

        public GH_Surface(Brep value) : base(value)
        {
        }

        public GH_Surface(Surface value) : base(value?.ToBrep())
        {
        }

        public override string TypeName => "Surface";

        public override bool CastFrom(object source)
        {
            if (source is Surface s)
            {
                m_value = s.ToBrep();
                return true;
            }
            // A Brep of any face count is taken through the base cast here. Grasshopper's Surface
            // goo accepts only single-face Breps.
            return base.CastFrom(source);
        }
    }

    public class GH_Mesh : GH_GeometricGoo<Mesh>
    {
        public GH_Mesh()
        {
        }

        public GH_Mesh(Mesh value) : base(value)
        {
        }

        public override string TypeName => "Mesh";
    }

    /// <summary>A group of geometric goo transformed, morphed and measured together.</summary>
    public class GH_GeometryGroup : GH_GeometricGoo<List<IGH_GeometricGoo>>
    {
        public GH_GeometryGroup()
        {
            m_value = new List<IGH_GeometricGoo>();
        }

        public List<IGH_GeometricGoo> Objects => m_value;
        public override string TypeName => "Group";
        public override string ToString() => $"Group ({m_value.Count} objects)";

        public override IGH_Goo Duplicate()
        {
            var copy = new GH_GeometryGroup();
            copy.Objects.AddRange(m_value.Select(o => o?.DuplicateGeometry()));
            return copy;
        }

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            var box = BoundingBox.Empty;
            foreach (var o in m_value.Where(o => o != null))
            {
                box.Union(o.GetBoundingBox(xform));
            }
            return box;
        }

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            var copy = new GH_GeometryGroup();
            copy.Objects.AddRange(m_value.Select(o => o?.Transform(xform)));
            return copy;
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            var copy = new GH_GeometryGroup();
            copy.Objects.AddRange(m_value.Select(o => o?.Morph(xmorph)));
            return copy;
        }
    }
}
