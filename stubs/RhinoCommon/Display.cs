// Stand-in for RhinoCommon.dll (Rhino): display (a pipeline that records draw calls), render materials,
// space morphs and meshing parameters. Written from LegoPod's calls; not Rhino's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
    public enum PointStyle { Simple = 0, ControlPoint = 1, ActivePoint = 2, X = 3, Circle = 4, Square = 5 }

    /// <summary>Colours of a shaded preview.</summary>
    public class DisplayMaterial
    {
        public DisplayMaterial() : this(Color.White) { }

        public DisplayMaterial(Color diffuse)
        {
            Diffuse = diffuse;
        }

        public DisplayMaterial(Color diffuse, double transparency) : this(diffuse)
        {
            Transparency = transparency;
        }

        public DisplayMaterial(DisplayMaterial other)
        {
            Diffuse = other.Diffuse;
            Specular = other.Specular;
            Emission = other.Emission;
            Transparency = other.Transparency;
            Shine = other.Shine;
        }

        public Color Diffuse { get; set; }
        public Color Specular { get; set; } = Color.White;
        public Color Emission { get; set; } = Color.Black;
        public double Transparency { get; set; }
        public double Shine { get; set; }
    }

    /// <summary>A view: its name only.</summary>
    public class RhinoViewport
    {
        public string Name { get; set; } = "Perspective";
    }

    /// <summary>One draw call: the method's name and its arguments.</summary>
    public class DrawCall
    {
        internal DrawCall(string method, object[] arguments)
        {
            Method = method; Arguments = arguments;
        }

        public string Method { get; }
        public object[] Arguments { get; }
        public override string ToString() => Method + "(" + string.Join(", ", Arguments.Select(a => a is System.Collections.IEnumerable e && !(a is string) ? "[" + e.Cast<object>().Count() + "]" : a?.ToString() ?? "null")) + ")";
    }

    /// <summary>Draws nothing on screen: each call is recorded in Calls, in order.</summary>
    public class DisplayPipeline
    {
        public List<DrawCall> Calls { get; } = new List<DrawCall>();

        private void Record(string method, params object[] args) => Calls.Add(new DrawCall(method, args));

        public void DrawCurve(Curve curve, Color color) => Record(nameof(DrawCurve), curve, color);
        public void DrawCurve(Curve curve, Color color, int thickness) => Record(nameof(DrawCurve), curve, color, thickness);
        public void DrawLine(Line line, Color color) => Record(nameof(DrawLine), line, color);
        public void DrawLine(Line line, Color color, int thickness) => Record(nameof(DrawLine), line, color, thickness);
        public void DrawLines(IEnumerable<Line> lines, Color color) => Record(nameof(DrawLines), lines?.ToArray(), color);
        public void DrawLines(IEnumerable<Line> lines, Color color, int thickness) => Record(nameof(DrawLines), lines?.ToArray(), color, thickness);
        public void DrawPoint(Point3d point, Color color) => Record(nameof(DrawPoint), point, color);
        public void DrawPoints(IEnumerable<Point3d> points, PointStyle style, int radius, Color color) => Record(nameof(DrawPoints), points?.ToArray(), style, radius, color);
        public void DrawDot(Point3d worldPosition, string text, Color dotColor, Color textColor) => Record(nameof(DrawDot), worldPosition, text, dotColor, textColor);
        public void DrawBrepShaded(Brep brep, DisplayMaterial material) => Record(nameof(DrawBrepShaded), brep, material);
        public void DrawBrepWires(Brep brep, Color color) => Record(nameof(DrawBrepWires), brep, color);
        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) => Record(nameof(DrawMeshShaded), mesh, material);
        public void DrawMeshWires(Mesh mesh, Color color) => Record(nameof(DrawMeshWires), mesh, color);
        public void DrawBox(Box box, Color color) => Record(nameof(DrawBox), box, color);

        public void Draw3dText(string text, Color color, Plane textPlane, double height, string fontface, bool bold, bool italic,
            TextHorizontalAlignment horizontalAlignment, TextVerticalAlignment verticalAlignment) =>
            Record(nameof(Draw3dText), text, color, textPlane, height, fontface, bold, italic, horizontalAlignment, verticalAlignment);
    }
}

namespace Rhino.Render
{
    /// <summary>Render content of the document: here the document's materials, found by id.</summary>
    public abstract class RenderContent
    {
        public Guid Id { get; protected set; }
        public string Name { get; protected set; }

        /// <summary>The render material of the document's material with this id (null when there is none).</summary>
        public static RenderContent FromId(RhinoDoc doc, Guid renderContentId)
        {
            var m = doc?.Materials.FindId(renderContentId);
            return m == null ? null : new RenderMaterial(m);
        }
    }

    public class RenderMaterial : RenderContent
    {
        internal RenderMaterial(Material material)
        {
            Material = material;
            Id = material.Id;
            Name = material.Name;
        }

        internal Material Material { get; }

        /// <summary>A swatch of the material's diffuse colour.</summary>
        public bool Icon(Size size, out Bitmap bitmap)
        {
            bitmap = null;
            if (size.Width <= 0 || size.Height <= 0)
            {
                return false;
            }
            bitmap = new Bitmap(size.Width, size.Height);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Material.DiffuseColor);
            }
            return true;
        }
    }
}

namespace Rhino.Geometry
{
    /// <summary>Bends space: each point of a geometry is moved by MorphPoint.</summary>
    public abstract class SpaceMorph
    {
        public abstract Point3d MorphPoint(Point3d point);

        /// <summary>
        /// Only curves (by moving their control points), points and meshes are changed, and any
        /// other geometry, a Brep for one, is left as it was and gives false; RhinoCommon's
        /// SpaceMorph also morphs surfaces and Breps.
        /// </summary>
        public bool Morph(GeometryBase geometry)
        {
            switch (geometry)
            {
                case Curve c:
                    for (var i = 0; i < c.Points.Count; i++)
                    {
                        c.Points[i] = MorphPoint(c.Points[i]);
                    }
                    return true;
                case Point p:
                    p.Location = MorphPoint(p.Location);
                    return true;
                case Mesh m:
                    for (var i = 0; i < m.Vertices.Count; i++)
                    {
                        m.Vertices[i] = MorphPoint(m.Vertices[i]);
                    }
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>How surfaces are turned into meshes for shading.</summary>
    public class MeshingParameters
    {
        public static MeshingParameters Default => new MeshingParameters();
        public double Tolerance { get; set; }
    }
}
