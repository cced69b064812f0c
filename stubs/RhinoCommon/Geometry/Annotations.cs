// Stand-in for RhinoCommon.dll (Rhino): texts, text dots, hatches and block instances as geometry.
// Written from LegoPod's calls; not Rhino's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    public enum TextJustification
    {
        None, Left, Center, Right, Bottom, Middle, Top,
        BottomLeft, BottomCenter, BottomRight, MiddleLeft, MiddleCenter, MiddleRight, TopLeft, TopCenter, TopRight,
    }

    /// <summary>
    /// Text placed on a plane. Its style comes from the document's dimension style (by id) unless an
    /// override style or per-property values (height, font) are set. Glyphs are not shaped: a character
    /// is taken as 0.6 × height wide and a line as 1.2 × height tall.
    /// </summary>
    [Serializable]
    public abstract class AnnotationBase : GeometryBase
    {
        private double? _height;
        private Font _font;
        private DimensionStyle _override;
        private DimensionStyle _parent;

        public Plane Plane { get; set; } = Plane.WorldXY;
        public string PlainText { get; set; } = "";

        public Guid DimensionStyleId { get; set; }

        /// <summary>The style used for values the text does not set itself.</summary>
        public DimensionStyle ParentDimensionStyle
        {
            get => _parent;
            set
            {
                _parent = value?.Copy();
                if (value != null)
                {
                    DimensionStyleId = value.Id;
                }
            }
        }

        /// <summary>The style in use; a text's own height or font show in a copy of it.</summary>
        public DimensionStyle DimensionStyle
        {
            get
            {
                var s = _override ?? (_parent != null && _parent.Id == DimensionStyleId ? _parent : null)
                    ?? RhinoDoc.ActiveDoc?.DimStyles.Find(DimensionStyleId, true) ?? _parent ?? RhinoDoc.ActiveDoc?.DimStyles[0] ?? new DimensionStyle { Name = "Default" };
                if (!_height.HasValue && _font == null)
                {
                    return s;
                }
                s = s.Copy();
                s.TextHeight = _height ?? s.TextHeight;
                s.Font = _font ?? s.Font;
                return s;
            }
        }

        public double TextHeight
        {
            get => _height ?? DimensionStyle.TextHeight;
            set => _height = value;
        }

        public Font Font
        {
            get => _font ?? DimensionStyle.Font;
            set => _font = value;
        }

        public double DimensionScale => DimensionStyle.DimensionScale;

        public bool SetOverrideDimStyle(DimensionStyle overrideStyle)
        {
            _override = overrideStyle?.Copy();
            return true;
        }

        public void ClearPropertyOverrides()
        {
            _override = null;
            _height = null;
            _font = null;
        }

        /// <summary>
        /// Only the font's Bold flag is read in this stub; Rhino also takes into account bold
        /// formatting inside the text's rich text.
        /// </summary>
        public bool IsAllBold() => Font.Bold;
        public bool IsAllItalic() => Font.Italic;
        public override ObjectType ObjectType => ObjectType.Annotation;
        public override bool IsValid => Plane.IsValid;

        internal virtual Polyline Frame()
        {
            var lines = (PlainText ?? "").Split('\n');
            var h = TextHeight * DimensionScale;
            var w = Math.Max(1, lines.Max(l => l.TrimEnd('\r').Length)) * 0.6 * h;
            var t = lines.Length * 1.2 * h;
            return new Polyline(new[] { Plane.PointAt(0, 0), Plane.PointAt(w, 0), Plane.PointAt(w, t), Plane.PointAt(0, t), Plane.PointAt(0, 0) });
        }

        internal override IEnumerable<Point3d> DefiningPoints => Frame();

        public override bool Transform(Transform xform)
        {
            var p = Plane;
            var scale = (xform * Plane.XAxis).Length;
            p.Transform(xform);
            Plane = p;
            if (_height.HasValue || Math.Abs(scale - 1) > 1e-12)
            {
                _height = TextHeight * scale;
            }
            return true;
        }
    }

    [Serializable]
    public class TextEntity : AnnotationBase
    {
        public TextJustification Justification { get; set; } = TextJustification.BottomLeft;
        public bool MaskEnabled { get; set; }
        public bool MaskUsesViewportColor { get; set; }
        public double MaskOffset { get; set; }
        public bool TextIsWrapped { get; set; }
        public double FormatWidth { get; set; }
        public double TextRotationRadians { get; set; }

        /// <summary>A text on the plane with the style's settings.</summary>
        public static TextEntity Create(string text, Plane plane, DimensionStyle style, bool wrapped, double rectWidth, double rotationRadians)
        {
            var t = new TextEntity { PlainText = text ?? "", TextIsWrapped = wrapped, FormatWidth = rectWidth, TextRotationRadians = rotationRadians };
            if (style != null)
            {
                t.ParentDimensionStyle = style;
            }
            if (rotationRadians != 0)
            {
                plane.Rotate(rotationRadians, plane.ZAxis);
            }
            t.Plane = plane;
            return t;
        }

        public TextHorizontalAlignment TextHorizontalAlignment
        {
            get
            {
                var n = Justification.ToString();
                return n.EndsWith("Center") ? TextHorizontalAlignment.Center : n.EndsWith("Right") ? TextHorizontalAlignment.Right : TextHorizontalAlignment.Left;
            }
        }

        public TextVerticalAlignment TextVerticalAlignment
        {
            get
            {
                var n = Justification.ToString();
                return n.StartsWith("Top") ? TextVerticalAlignment.Top : n.StartsWith("Middle") ? TextVerticalAlignment.Middle : TextVerticalAlignment.Bottom;
            }
        }

        /// <summary>The text's box on its plane, moved so that the justification point is the plane's origin.</summary>
        internal override Polyline Frame()
        {
            var f = base.Frame();
            var w = f[0].DistanceTo(f[1]);
            var h = f[1].DistanceTo(f[2]);
            var dx = TextHorizontalAlignment == TextHorizontalAlignment.Center ? -w / 2 : TextHorizontalAlignment == TextHorizontalAlignment.Right ? -w : 0;
            var dy = TextVerticalAlignment == TextVerticalAlignment.Top ? -h : TextVerticalAlignment == TextVerticalAlignment.Middle ? -h / 2 : 0;
            f.Transform(Geometry.Transform.Translation(Plane.XAxis * dx + Plane.YAxis * dy));
            return f;
        }

        /// <summary>Outline curves of the text: one closed box per line of text.</summary>
        public Curve[] CreateCurves(DimensionStyle dimStyle, bool allowOpen, double smallCapsScale = 1.0, double spacing = 0.0)
        {
            // The dimStyle, allowOpen, smallCapsScale and spacing arguments are ignored in this
            // stub, unlike Rhino, which returns the outline curves of the glyphs themselves and
            // uses these arguments to shape them.
            var f = Frame();
            var lines = (PlainText ?? "").Split('\n');
            var h = f[1].DistanceTo(f[2]) / lines.Length;
            var o = f[3];
            return lines.Select((l, i) =>
            {
                var w = Math.Max(1, l.TrimEnd('\r').Length) * 0.6 * TextHeight * DimensionScale;
                var p0 = o - Plane.YAxis * (h * (i + 1));
                var p1 = p0 + Plane.XAxis * w;
                return (Curve)new PolylineCurve(new[] { p0, p1, p1 + Plane.YAxis * h, p0 + Plane.YAxis * h, p0 });
            }).ToArray();
        }

        public new TextEntity Duplicate() => (TextEntity)base.Duplicate();
    }

    [Serializable]
    public class TextDot : GeometryBase
    {
        public TextDot(string text, Point3d location)
        {
            Text = text ?? "";
            Point = location;
        }

        public string Text { get; set; }
        public Point3d Point { get; set; }
        public int FontHeight { get; set; } = 14;
        public string FontFace { get; set; } = "Arial";
        public override ObjectType ObjectType => ObjectType.TextDot;
        internal override IEnumerable<Point3d> DefiningPoints => new[] { Point };

        public override bool Transform(Transform xform)
        {
            Point = xform * Point;
            return true;
        }
    }

    /// <summary>A hatch: closed loops on a plane (the first is the outer one) filled with a pattern.</summary>
    [Serializable]
    public class Hatch : GeometryBase
    {
        internal List<Polyline> Loops = new List<Polyline>();

        public Plane Plane { get; internal set; } = Plane.WorldXY;
        public int PatternIndex { get; set; }
        public double PatternRotation { get; set; }
        public double PatternScale { get; set; } = 1;
        public Point3d BasePoint { get; set; }
        public override ObjectType ObjectType => ObjectType.Hatch;
        public override bool IsValid => Loops.Count > 0;
        internal override IEnumerable<Point3d> DefiningPoints => Loops.SelectMany(l => l);

        /// <summary>One hatch per outer loop found among the closed planar curves; inner curves become holes.</summary>
        public static Hatch[] Create(IEnumerable<Curve> curves, int hatchPatternIndex, double rotationRadians, double scale, double tolerance)
        {
            var breps = Brep.CreatePlanarBreps(curves.Where(c => c != null), tolerance);
            if (breps == null)
            {
                return new Hatch[0];
            }
            return breps.SelectMany(b => b.FaceList).Select(f => new Hatch
            {
                Plane = f.Plane,
                Loops = f.Loops.Select(l => new Polyline(l)).ToList(),
                PatternIndex = hatchPatternIndex,
                PatternRotation = rotationRadians,
                PatternScale = scale,
                BasePoint = f.Plane.Origin,
            }).ToArray();
        }

        public static Hatch[] Create(Curve curve, int hatchPatternIndex, double rotationRadians, double scale, double tolerance) =>
            Create(new[] { curve }, hatchPatternIndex, rotationRadians, scale, tolerance);

        public override bool Transform(Transform xform)
        {
            foreach (var l in Loops)
            {
                l.Transform(xform);
            }
            var p = Plane;
            var s = (xform * Plane.XAxis).Length;
            p.Transform(xform);
            Plane = p;
            BasePoint = xform * BasePoint;
            PatternScale *= s;
            return true;
        }

        public Curve[] Get3dCurves(bool outer) => (outer ? Loops.Take(1) : Loops.Skip(1)).Select(l => (Curve)new PolylineCurve(l)).ToArray();

        /// <summary>
        /// Boundaries (one curve per loop), the pattern's lines clipped to the region (none for a solid
        /// pattern), and the filled region as a planar brep.
        /// </summary>
        public void CreateDisplayGeometry(HatchPattern pattern, double patternScale, out Curve[] bounds, out Line[] lines, out Brep solidBrep)
        {
            bounds = Loops.Select(l => (Curve)new PolylineCurve(l)).ToArray();
            solidBrep = new Brep();
            solidBrep.AddFace(Plane, Loops.Select(l => new Polyline(l)).ToList());
            var result = new List<Line>();
            foreach (var hl in pattern?.Lines ?? new List<HatchLine>())
            {
                result.AddRange(PatternLines(hl.Angle + PatternRotation, hl.Spacing * PatternScale * patternScale));
            }
            lines = result.ToArray();
        }

        private IEnumerable<Line> PatternLines(double angle, double spacing)
        {
            if (spacing <= 0)
            {
                yield break;
            }
            var local = Loops.Select(l => l.Select(p =>
            {
                Plane.ClosestParameter(p, out var s, out var t);
                return new Point2d(s, t);
            }).ToList()).ToList();
            Plane.ClosestParameter(BasePoint, out var bx, out var by);
            double dx = Math.Cos(angle), dy = Math.Sin(angle), nx = -dy, ny = dx;
            var offsets = local.SelectMany(l => l).Select(p => (p.X - bx) * nx + (p.Y - by) * ny).ToList();
            var k0 = (int)Math.Ceiling(offsets.Min() / spacing);
            var k1 = (int)Math.Floor(offsets.Max() / spacing);
            if (k1 - k0 > 100000)
            {
                yield break;
            }
            for (var k = k0; k <= k1; k++)
            {
                var c = k * spacing;
                var hits = new List<double>();
                foreach (var loop in local)
                {
                    for (var i = 0; i + 1 < loop.Count; i++)
                    {
                        double o0 = (loop[i].X - bx) * nx + (loop[i].Y - by) * ny - c;
                        double o1 = (loop[i + 1].X - bx) * nx + (loop[i + 1].Y - by) * ny - c;
                        if ((o0 < 0) != (o1 < 0))
                        {
                            var f = o0 / (o0 - o1);
                            var x = loop[i].X + (loop[i + 1].X - loop[i].X) * f;
                            var y = loop[i].Y + (loop[i + 1].Y - loop[i].Y) * f;
                            hits.Add((x - bx) * dx + (y - by) * dy);
                        }
                    }
                }
                hits.Sort();
                for (var i = 0; i + 1 < hits.Count; i += 2)
                {
                    Point3d At(double u) => Plane.PointAt(bx + u * dx + c * nx, by + u * dy + c * ny);
                    yield return new Line(At(hits[i]), At(hits[i + 1]));
                }
            }
        }
    }

    /// <summary>A block instance: the definition's id and the transform that places it.</summary>
    [Serializable]
    public class InstanceReferenceGeometry : GeometryBase
    {
        public InstanceReferenceGeometry(Guid instanceDefinitionId, Transform transform)
        {
            ParentIdefId = instanceDefinitionId;
            Xform = transform;
        }

        public Guid ParentIdefId { get; internal set; }
        public Transform Xform { get; private set; }
        public override ObjectType ObjectType => ObjectType.InstanceReference;

        /// <summary>Corners of the definition's box (from the active document) placed by Xform.</summary>
        internal override IEnumerable<Point3d> DefiningPoints
        {
            get
            {
                var def = RhinoDoc.ActiveDoc?.InstanceDefinitions.Find(ParentIdefId, true);
                var box = BoundingBox.Empty;
                foreach (var o in def?.GetObjects() ?? new RhinoObject[0])
                {
                    box.Union(o.Geometry.GetBoundingBox(true));
                }
                var x = Xform;
                return box.IsValid ? box.GetCorners().Select(p => x * p) : new[] { x * Point3d.Origin };
            }
        }

        public override bool Transform(Transform xform)
        {
            Xform = xform * Xform;
            return true;
        }
    }
}
