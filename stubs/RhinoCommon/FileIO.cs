// Stand-in for RhinoCommon.dll (Rhino): reading .3dm files (through node and the rhino3dm package),
// picking objects, asking numbers, and text fields. Written from LegoPod's calls; not Rhino's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Geometry
{
    /// <summary>A block definition as stored in a file: its id, name, description and objects.</summary>
    public class InstanceDefinitionGeometry
    {
        public Guid Id { get; internal set; }
        public string Name { get; internal set; } = "";
        public string Description { get; internal set; } = "";
        internal List<FileIO.File3dmObject> Objects = new List<FileIO.File3dmObject>();
        public override string ToString() => Name;
    }
}

namespace Rhino.FileIO
{
    public class File3dmObject
    {
        public GeometryBase Geometry { get; internal set; }
        public ObjectAttributes Attributes { get; internal set; }
        public Guid Id => Attributes.ObjectId;
        public string Name => Attributes.Name;
    }

    public class File3dmInstanceDefinitionTable : IEnumerable<InstanceDefinitionGeometry>
    {
        internal readonly List<InstanceDefinitionGeometry> Items = new List<InstanceDefinitionGeometry>();
        public int Count => Items.Count;
        public InstanceDefinitionGeometry FindId(Guid id) => Items.FirstOrDefault(d => d.Id == id);
        public InstanceDefinitionGeometry FindName(string name) => Items.FirstOrDefault(d => d.Name == name);
        public IEnumerator<InstanceDefinitionGeometry> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The contents of a .3dm file. Read runs `node read3dm.js path` (found from LEGOPOD_READ3DM or by
    /// walking up from this assembly to stubs/RhinoCommon/rhino3dm/read3dm.js) and rebuilds the objects
    /// from its JSON: curves as polylines through their points, meshes as vertices, breps as the box
    /// around their points.
    /// </summary>
    public class File3dm : IDisposable
    {
        public File3dmInstanceDefinitionTable AllInstanceDefinitions { get; } = new File3dmInstanceDefinitionTable();
        public List<File3dmObject> Objects { get; } = new List<File3dmObject>();

        /// <summary>The read file holds no native memory here.</summary>
        public void Dispose() { }

        public static File3dm Read(string path)
        {
            try
            {
                var script = FindScript();
                if (string.IsNullOrEmpty(path) || !File.Exists(path) || script == null)
                {
                    return null;
                }
                var psi = new ProcessStartInfo("node")
                {
                    Arguments = Quote(script) + " " + Quote(Path.GetFullPath(path)),
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                };
                using (var p = Process.Start(psi))
                {
                    var errors = p.StandardError.ReadToEndAsync();
                    var output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    errors.Wait();
                    return p.ExitCode != 0 ? null : FromJson(output);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string Quote(string s) => "\"" + s.Replace("\"", "\\\"") + "\"";

        private static string FindScript()
        {
            var env = Environment.GetEnvironmentVariable("LEGOPOD_READ3DM");
            if (!string.IsNullOrEmpty(env) && File.Exists(env))
            {
                return env;
            }
            // CodeBase is where the assembly was loaded from, also when the runner shadow-copies it.
            var dir = Path.GetDirectoryName(new Uri(typeof(File3dm).Assembly.CodeBase).LocalPath);
            while (!string.IsNullOrEmpty(dir))
            {
                var candidate = Path.Combine(dir, "stubs", "RhinoCommon", "rhino3dm", "read3dm.js");
                if (File.Exists(candidate))
                {
                    return candidate;
                }
                dir = Path.GetDirectoryName(dir);
            }
            return null;
        }

        internal static File3dm FromJson(string json)
        {
            var root = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(json) as Dictionary<string, object>;
            if (root == null)
            {
                return null;
            }
            var f = new File3dm();
            foreach (var d in List(root, "definitions").OfType<Dictionary<string, object>>())
            {
                var def = new InstanceDefinitionGeometry { Id = ToGuid(Value(d, "id")), Name = Value(d, "name") as string ?? "", Description = Value(d, "description") as string ?? "" };
                def.Objects.AddRange(List(d, "objects").OfType<Dictionary<string, object>>().Select(ToObject).Where(o => o != null));
                f.AllInstanceDefinitions.Items.Add(def);
            }
            f.Objects.AddRange(List(root, "objects").OfType<Dictionary<string, object>>().Select(ToObject).Where(o => o != null));
            return f;
        }

        private static object Value(Dictionary<string, object> d, string key) => d.TryGetValue(key, out var v) ? v : null;
        private static IEnumerable<object> List(Dictionary<string, object> d, string key) => Value(d, key) as IEnumerable<object> ?? new object[0];
        private static Guid ToGuid(object o) => Guid.TryParse(o as string, out var g) ? g : Guid.Empty;
        private static double ToDouble(object o) => Convert.ToDouble(o, System.Globalization.CultureInfo.InvariantCulture);

        private static File3dmObject ToObject(Dictionary<string, object> d)
        {
            var pts = List(d, "points").OfType<IEnumerable<object>>().Select(p => p.Select(ToDouble).ToArray())
                .Select(a => new Point3d(a.Length > 0 ? a[0] : 0, a.Length > 1 ? a[1] : 0, a.Length > 2 ? a[2] : 0)).ToList();
            var closed = Value(d, "closed") is bool b && b;
            if (closed && pts.Count > 2 && pts[0] != pts[pts.Count - 1])
            {
                pts.Add(pts[0]);
            }
            var at = pts.Count > 0 ? pts[0] : Point3d.Origin;
            GeometryBase g;
            switch (Value(d, "type") as string)
            {
                case "Point": g = new Point(at); break;
                case "Curve": g = pts.Count > 1 ? new PolylineCurve(pts) : null; break;
                case "Mesh":
                    var m = new Mesh();
                    m.Vertices.AddRange(pts);
                    g = m;
                    break;
                case "Brep": g = pts.Count > 0 ? Brep.CreateFromBox(new Box(new BoundingBox(pts))) : null; break;
                case "TextDot": g = new TextDot(Value(d, "text") as string ?? "", at); break;
                case "Annotation":
                    var pl = Plane.WorldXY;
                    pl.Origin = at;
                    g = new TextEntity { PlainText = Value(d, "text") as string ?? "", Plane = pl };
                    break;
                case "Hatch": g = pts.Count > 3 ? Hatch.Create(new PolylineCurve(pts), 0, 0, 1, 1e-6).FirstOrDefault() : null; break;
                case "InstanceReference":
                    var x = List(d, "xform").Select(ToDouble).ToArray();
                    var t = Transform.Identity;
                    for (var i = 0; i < 16 && i < x.Length; i++)
                    {
                        t[i / 4, i % 4] = x[i];
                    }
                    g = new InstanceReferenceGeometry(ToGuid(Value(d, "parentIdefId")), t);
                    break;
                default: g = null; break;
            }
            // Some objects are left out of the file's objects: any other type, a curve with fewer
            // than two points, a brep with no points and a hatch with three or fewer points.
            // RhinoCommon's File3dm keeps every object it reads.
            if (g == null)
            {
                return null;
            }
            // Only the name, id and layer index are carried over. Every other attribute, such as
            // colours, material and user strings, keeps its default, unlike a file read by
            // RhinoCommon.
            var a = new ObjectAttributes { Name = Value(d, "name") as string ?? "", ObjectId = ToGuid(Value(d, "id")) };
            if (Value(d, "layer") != null)
            {
                a.LayerIndex = Convert.ToInt32(Value(d, "layer"));
            }
            return new File3dmObject { Geometry = g, Attributes = a };
        }
    }
}

namespace Rhino.Commands
{
    public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3 }
}

namespace Rhino.Input
{
    /// <summary>
    /// Prompts without a user: a pick returns the active document's selected objects of the asked type,
    /// and GetInteger returns the answer set beforehand in NextInteger.
    /// </summary>
    public static class RhinoGet
    {
        /// <summary>The answer the next GetInteger gives (used once); null means the user cancels.</summary>
        public static int? NextInteger { get; set; }

        private static ObjRef[] Selected(ObjectType filter) => RhinoDoc.ActiveDoc?.Objects.GetSelectedObjects(false, false)
            .Where(o => (o.ObjectType & filter) != 0).Select(o => new ObjRef(o)).ToArray() ?? new ObjRef[0];

        /// <summary>
        /// Both picks ignore acceptNothing. When no selected object matches, they give Cancel,
        /// never the Result.Nothing that RhinoCommon gives when nothing is accepted and the user
        /// picks nothing.
        /// </summary>
        public static Result GetOneObject(string prompt, bool acceptNothing, ObjectType filter, out ObjRef rhObject)
        {
            rhObject = Selected(filter).FirstOrDefault();
            return rhObject == null ? Result.Cancel : Result.Success;
        }

        public static Result GetMultipleObjects(string prompt, bool acceptNothing, ObjectType filter, out ObjRef[] rhObjects)
        {
            var s = Selected(filter);
            rhObjects = s.Length == 0 ? null : s;
            return rhObjects == null ? Result.Cancel : Result.Success;
        }

        public static Result GetInteger(string prompt, bool acceptNothing, ref int outputNumber)
        {
            if (!NextInteger.HasValue)
            {
                return Result.Cancel;
            }
            outputNumber = NextInteger.Value;
            NextInteger = null;
            return Result.Success;
        }
    }
}

namespace Rhino.Input.Custom
{
    /// <summary>Present because LegoPod names this namespace; nothing of it is used.</summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Rhino.Octree
{
    /// <summary>Present because LegoPod names this namespace; nothing of it is used.</summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Rhino.Runtime
{
    /// <summary>Values of text fields such as %&lt;Area("id")&gt;%, computed from the active document's objects.</summary>
    public static class TextFields
    {
        private static GeometryBase Find(string id) => Guid.TryParse(id, out var g) ? RhinoDoc.ActiveDoc?.Objects.FindId(g)?.Geometry : null;

        /// <summary>Area of a closed planar curve, hatch, brep (0 for anything else).</summary>
        public static double Area(string id)
        {
            switch (Find(id))
            {
                case Curve c: return c.EnclosedArea;
                case Hatch h:
                    h.CreateDisplayGeometry(null, 1, out _, out _, out var solid);
                    return solid.GetArea();
                case Brep b: return b.GetArea();
                default: return 0;
            }
        }

        public static double CurveLength(string id) => Find(id) is Curve c ? c.GetLength() : 0;

        /// <summary>The object's user string under the key ("" when missing).</summary>
        public static string UserText(string id, string key) =>
            Guid.TryParse(id, out var g) ? RhinoDoc.ActiveDoc?.Objects.FindId(g)?.Attributes.GetUserString(key) ?? "" : "";
    }
}
