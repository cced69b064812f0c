// Stand-in for Grasshopper.dll: parameters (sources and recipients, volatile and persistent data, prompts).
// Written from LegoPod's calls; not Grasshopper's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Getters;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Input;

namespace Grasshopper.Getters
{
    /// <summary>
    /// Stands in for the dialogs a user types values into: prompts take the answers queued here beforehand
    /// (one per prompt; several values separated by new lines) and cancel when none is queued.
    /// </summary>
    public static class GH_UserInput
    {
        public static Queue<string> Answers { get; } = new Queue<string>();
        public static List<string> Prompts { get; } = new List<string>();

        public static string GetText(string prompt)
        {
            Prompts.Add(prompt);
            return Answers.Count > 0 ? Answers.Dequeue() : null;
        }
    }
}

namespace Grasshopper.Kernel
{
    public enum GH_DataMapping { None, Flatten, Graft }

    internal interface IPersistentLink
    {
        void SetPersistentData(params object[] values);
    }

    /// <summary>What a component needs from its parameters whatever their goo type.</summary>
    internal interface IParamLink
    {
        IGH_Component OwnerComponent { get; set; }
        GH_ParamKind ParamKind { set; }
        void AppendValue(object value, GH_Path path);
        void EnsurePath(GH_Path path);
        void DataCollected();
    }

    public interface IGH_Param : IGH_ActiveObject
    {
        GH_ParamKind Kind { get; }
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        IList<IGH_Param> Sources { get; }
        int SourceCount { get; }
        IList<IGH_Param> Recipients { get; }
        void AddSource(IGH_Param source);
        void RemoveSource(IGH_Param source);
        void RemoveAllSources();
        IGH_Structure VolatileData { get; }
        Type Type { get; }
        string TypeName { get; }
        void CollectData();
    }

    /// <summary>A parameter holding a tree of T: collected from its sources, or set by its component.</summary>
    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IParamLink where T : class, IGH_Goo
    {
        protected GH_Structure<T> m_data = new GH_Structure<T>();
        private readonly List<IGH_Param> m_sources = new List<IGH_Param>();
        private readonly List<IGH_Param> m_recipients = new List<IGH_Param>();
        internal IGH_Component m_owner;
        internal GH_ParamKind m_kind = GH_ParamKind.floating;

        protected GH_Param(IGH_InstanceDescription tag) : base(tag)
        {
        }

        protected GH_Param(IGH_InstanceDescription tag, GH_ParamAccess access) : base(tag)
        {
            Access = access;
        }

        public GH_ParamKind Kind => m_kind;
        IGH_Component IParamLink.OwnerComponent { get => m_owner; set => m_owner = value; }
        GH_ParamKind IParamLink.ParamKind { set => m_kind = value; }
        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        /// <summary>
        /// Only Flatten, Graft and Simplify are offered here; Grasshopper's parameters also carry a
        /// Reverse setting, which this stub lacks, so a tree is never reversed on collection.
        /// </summary>
        public GH_DataMapping DataMapping { get; set; }
        public bool Simplify { get; set; }
        public IList<IGH_Param> Sources => m_sources;
        public int SourceCount => m_sources.Count;
        public IList<IGH_Param> Recipients => m_recipients;
        public GH_Structure<T> VolatileData => m_data;
        IGH_Structure IGH_Param.VolatileData => m_data;
        public Type Type => typeof(T);
        public virtual string TypeName => typeof(T).Name;
        public override GH_Document OnPingDocument() => m_owner != null ? m_owner.OnPingDocument() : base.OnPingDocument();

        public override void CreateAttributes() => m_attributes = new GH_FloatingParamAttributes(this);

        public void AddSource(IGH_Param source)
        {
            if (source == null || m_sources.Contains(source))
            {
                return;
            }
            m_sources.Add(source);
            if (!source.Recipients.Contains(this))
            {
                source.Recipients.Add(this);
            }
            ExpireDownStream(new HashSet<IGH_ActiveObject>());
        }

        public void RemoveSource(IGH_Param source)
        {
            if (source != null && m_sources.Remove(source))
            {
                source.Recipients.Remove(this);
                ExpireDownStream(new HashSet<IGH_ActiveObject>());
            }
        }

        public void RemoveAllSources()
        {
            foreach (var s in m_sources.ToList())
            {
                RemoveSource(s);
            }
        }

        /// <summary>Fills the volatile data from the sources (converting each item to T), or else from CollectVolatileData_Custom.</summary>
        public void CollectData()
        {
            m_data.Clear();
            if (m_sources.Count > 0)
            {
                foreach (var source in m_sources)
                {
                    var tree = source.VolatileData;
                    foreach (var path in tree.Paths)
                    {
                        var branch = m_data.EnsurePath(path);
                        foreach (var item in tree.get_Branch(path).Cast<IGH_Goo>())
                        {
                            branch.Add(Convert(item, true));
                        }
                    }
                }
            }
            else
            {
                CollectVolatileData_Custom();
            }
            ApplyMapping();
            DataCollected();
        }

        /// <summary>Runs OnVolatileDataCollected; as in a solve, an exception stays on the parameter as an error (its component reports it too).</summary>
        private void DataCollected()
        {
            try
            {
                OnVolatileDataCollected();
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }
        }

        protected virtual void CollectVolatileData_Custom()
        {
        }

        protected virtual void OnVolatileDataCollected()
        {
        }

        private void ApplyMapping()
        {
            if (DataMapping == GH_DataMapping.None && !Simplify)
            {
                return;
            }
            var old = m_data.Paths.Zip(m_data.Branches, (p, b) => new { p, b }).ToList();
            m_data = new GH_Structure<T>();
            int common = Simplify && old.Count > 1 ? Enumerable.Range(0, old.Min(o => o.p.Length) - 1).TakeWhile(i => old.All(o => o.p[i] == old[0].p[i])).Count() : 0;
            foreach (var o in old)
            {
                var path = new GH_Path(o.p.Indices.Skip(common).ToArray());
                if (DataMapping == GH_DataMapping.Flatten)
                {
                    m_data.AppendRange(o.b, new GH_Path(0));
                }
                else if (DataMapping == GH_DataMapping.Graft)
                {
                    for (int i = 0; i < o.b.Count; i++)
                    {
                        m_data.Append(o.b[i], path.AppendElement(i));
                    }
                }
                else
                {
                    m_data.AppendRange(o.b, path);
                }
            }
        }

        /// <summary>Turns a value into a T: as is when it already is one, else through T's CastFrom or the item's CastTo.</summary>
        internal T Convert(object value, bool report)
        {
            if (value == null || value is T)
            {
                return Prepare(value as T);
            }
            if (value is string || value is double || value is int || value is bool)
            {
                // Plain values travel as their goo, as they do on a wire.
                value = GH_Convert.ToGoo(value);
                if (value is T same)
                {
                    return Prepare(same);
                }
            }
            T result = null;
            if (!typeof(T).IsAbstract && !typeof(T).IsInterface && typeof(T).GetConstructor(Type.EmptyTypes) != null)
            {
                var goo = (T)Activator.CreateInstance(typeof(T));
                if (goo.CastFrom(value))
                {
                    result = goo;
                }
            }
            if (result == null && value is IGH_Goo source && source.CastTo(out T cast))
            {
                result = cast;
            }
            if (result == null && !(value is IGH_Goo))
            {
                result = (typeof(IGH_GeometricGoo).IsAssignableFrom(typeof(T)) ? GH_Convert.ToGeometricGoo(value) : GH_Convert.ToGoo(value)) as T;
            }
            if (result == null && report)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {(value as IGH_Goo)?.TypeName ?? value.GetType().Name} to {TypeName}");
            }
            return Prepare(result);
        }

        internal virtual T Prepare(T item) => item;

        void IParamLink.AppendValue(object value, GH_Path path) => m_data.Append(Convert(value, true), path);
        void IParamLink.EnsurePath(GH_Path path) => m_data.EnsurePath(path);
        void IParamLink.DataCollected() => DataCollected();

        /// <summary>An output's data comes from its component, so expiring an output expires its component (which solves again).</summary>
        public override void ExpireSolution(bool recompute)
        {
            if (m_kind == GH_ParamKind.output)
            {
                m_owner.ExpireSolution(recompute);
                return;
            }
            base.ExpireSolution(recompute);
        }

        internal override void ClearData() => m_data.Clear();

        internal override void ComputeData()
        {
            ClearRuntimeMessages();
            CollectData();
        }

        internal override IEnumerable<IGH_ActiveObject> UpStream() =>
            m_kind == GH_ParamKind.output ? Enumerable.Empty<IGH_ActiveObject>() : m_sources.Select(TopLevel);

        internal override IEnumerable<IGH_ActiveObject> DownStream() =>
            m_kind == GH_ParamKind.input ? new IGH_ActiveObject[] { m_owner } : m_recipients.Select(TopLevel);

        internal static IGH_ActiveObject TopLevel(IGH_Param p) => p is IParamLink l && l.OwnerComponent != null ? (IGH_ActiveObject)l.OwnerComponent : p;

        public void Menu_AppendFlattenParameter(ToolStripDropDown menu) =>
            Menu_AppendItem(menu, "Flatten", (s, e) => ToggleMapping(GH_DataMapping.Flatten), true, DataMapping == GH_DataMapping.Flatten);

        public void Menu_AppendGraftParameter(ToolStripDropDown menu) =>
            Menu_AppendItem(menu, "Graft", (s, e) => ToggleMapping(GH_DataMapping.Graft), true, DataMapping == GH_DataMapping.Graft);

        public void Menu_AppendSimplifyParameter(ToolStripDropDown menu) =>
            Menu_AppendItem(menu, "Simplify", (s, e) => { RecordUndoEvent("Simplify"); Simplify = !Simplify; ExpireSolution(true); }, true, Simplify);

        private void ToggleMapping(GH_DataMapping mapping)
        {
            RecordUndoEvent(mapping.ToString());
            DataMapping = DataMapping == mapping ? GH_DataMapping.None : mapping;
            ExpireSolution(true);
        }

        /// <summary>Preview of the volatile data: each item that previews draws its wires.</summary>
        protected void Preview_DrawWires(IGH_PreviewArgs args)
        {
            var wire = new GH_PreviewWireArgs(args.Viewport, args.Display, Attributes.Selected ? args.WireColour_Selected : args.WireColour, args.DefaultCurveThickness);
            foreach (var item in m_data.FlattenData().OfType<IGH_PreviewData>())
            {
                item.DrawViewportWires(wire);
            }
        }

        protected void Preview_DrawMeshes(IGH_PreviewArgs args)
        {
            var mesh = new GH_PreviewMeshArgs(args.Viewport, args.Display, Attributes.Selected ? args.ShadeMaterial_Selected : args.ShadeMaterial, args.MeshingParameters);
            foreach (var item in m_data.FlattenData().OfType<IGH_PreviewData>())
            {
                item.DrawViewportMeshes(mesh);
            }
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetInt32("Access", (int)Access);
            writer.SetBoolean("Optional", Optional);
            writer.SetInt32("Mapping", (int)DataMapping);
            writer.SetBoolean("Simplify", Simplify);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            int n = 0;
            bool b = false;
            if (reader.TryGetInt32("Access", ref n)) Access = (GH_ParamAccess)n;
            if (reader.TryGetBoolean("Optional", ref b)) Optional = b;
            if (reader.TryGetInt32("Mapping", ref n)) DataMapping = (GH_DataMapping)n;
            if (reader.TryGetBoolean("Simplify", ref b)) Simplify = b;
            return base.Read(reader);
        }
    }

    /// <summary>A parameter with its own (persistent) data, used when it has no sources.</summary>
    public abstract class GH_PersistentParam<T> : GH_Param<T>, IPersistentLink where T : class, IGH_Goo
    {
        private GH_Structure<T> m_persistent = new GH_Structure<T>();

        protected GH_PersistentParam(IGH_InstanceDescription tag) : base(tag)
        {
        }

        public GH_Structure<T> PersistentData => m_persistent;

        public void SetPersistentData(params object[] values)
        {
            m_persistent.Clear();
            foreach (var v in values)
            {
                m_persistent.Append(Convert(v, false));
            }
        }

        protected override void CollectVolatileData_Custom()
        {
            foreach (var path in m_persistent.Paths)
            {
                m_data.AppendRange(m_persistent[path].Select(i => Prepare(i)), path);
            }
        }

        protected override void AppendBaseMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendPromptOne(menu);
            Menu_AppendPromptMore(menu);
            Menu_AppendItem(menu, "Manage " + Name + " collection", (s, e) =>
            {
                var copy = m_persistent.Duplicate();
                if (Prompt_ManageCollection(copy))
                {
                    RecordUndoEvent("Manage collection");
                    m_persistent = copy;
                    ExpireSolution(true);
                }
            }, SourceCount == 0);
            Menu_AppendItem(menu, "Clear values", (s, e) => { RecordUndoEvent("Clear values"); m_persistent.Clear(); ExpireSolution(true); }, SourceCount == 0 && !m_persistent.IsEmpty);
            Menu_AppendSeparator(menu);
        }

        protected virtual void Menu_AppendPromptOne(ToolStripDropDown menu) =>
            Menu_AppendItem(menu, "Set one " + Name, (s, e) => PromptOne(), SourceCount == 0);

        protected virtual void Menu_AppendPromptMore(ToolStripDropDown menu) =>
            Menu_AppendItem(menu, "Set multiple " + Name + "s", (s, e) => PromptMore(), SourceCount == 0);

        private void PromptOne()
        {
            T value = null;
            var result = Prompt_Singular(ref value);
            if (result == GH_GetterResult.cancel || value == null)
            {
                return;
            }
            RecordUndoEvent("Set one " + Name);
            m_persistent.Clear();
            m_persistent.Append(value);
            ExpireSolution(true);
        }

        private void PromptMore()
        {
            List<T> values = null;
            var result = Prompt_Plural(ref values);
            if (result == GH_GetterResult.cancel || values == null)
            {
                return;
            }
            RecordUndoEvent("Set multiple " + Name);
            m_persistent.Clear();
            m_persistent.AppendRange(values);
            ExpireSolution(true);
        }

        /// <summary>Asks the user for one value as text (see GH_UserInput).</summary>
        protected virtual GH_GetterResult Prompt_Singular(ref T value)
        {
            var text = GH_UserInput.GetText("Enter a " + Name);
            if (text == null)
            {
                return GH_GetterResult.cancel;
            }
            value = Convert(new GH_String(text), true);
            return value == null ? GH_GetterResult.cancel : GH_GetterResult.success;
        }

        /// <summary>Asks the user for values as text, one per line.</summary>
        protected virtual GH_GetterResult Prompt_Plural(ref List<T> values)
        {
            var text = GH_UserInput.GetText("Enter " + Name + " values, one per line");
            if (text == null)
            {
                return GH_GetterResult.cancel;
            }
            values = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => Convert(new GH_String(l), true)).Where(v => v != null).ToList();
            return GH_GetterResult.success;
        }

        /// <summary>Edits a copy of the persistent data; the stand-in has no collection editor, so nothing changes.</summary>
        protected virtual bool Prompt_ManageCollection(GH_Structure<T> values) => false;

        public override bool Write(GH_IWriter writer)
        {
            var chunk = writer.CreateChunk("PersistentData");
            int i = 0;
            foreach (var path in m_persistent.Paths)
            {
                foreach (var item in m_persistent[path].Where(x => x != null))
                {
                    var c = chunk.CreateChunk("Item", i++);
                    c.SetString("Path", string.Join(";", path.Indices));
                    c.SetString("Type", item.GetType().AssemblyQualifiedName);
                    item.Write(c.CreateChunk("Data"));
                }
            }
            return base.Write(writer);
        }

        /// <summary>Restores the persistent data; when an item cannot be read, the current data is kept.</summary>
        public override bool Read(GH_IReader reader)
        {
            var chunk = reader.FindChunk("PersistentData");
            if (chunk != null)
            {
                var data = new GH_Structure<T>();
                bool ok = true;
                foreach (var c in chunk.Chunks.Where(x => x.Name == "Item"))
                {
                    var type = Type.GetType(c.GetString("Type"));
                    var item = type == null ? null : Activator.CreateInstance(type) as T;
                    ok &= item != null && item.Read(c.FindChunk("Data"));
                    var path = new GH_Path(c.GetString("Path").Split(';').Select(int.Parse).ToArray());
                    data.Append(item, path);
                }
                if (ok)
                {
                    m_persistent = data;
                }
            }
            return base.Read(reader);
        }
    }

    /// <summary>A persistent parameter of geometry: referenced items are loaded from the Rhino document; prompts pick Rhino objects.</summary>
    public abstract class GH_PersistentGeometryParam<T> : GH_PersistentParam<T> where T : class, IGH_GeometricGoo
    {
        protected GH_PersistentGeometryParam(IGH_InstanceDescription tag) : base(tag)
        {
        }

        internal override T Prepare(T item)
        {
            if (item != null && item.IsReferencedGeometry && !item.IsGeometryLoaded)
            {
                item.LoadGeometry(RhinoDoc.ActiveDoc);
            }
            return item;
        }

        private T FromObject(ObjRef objRef)
        {
            var obj = objRef?.Object();
            if (obj == null)
            {
                return null;
            }
            var goo = Convert(obj.Geometry, false);
            if (goo != null)
            {
                goo.ReferenceID = obj.Id;
            }
            return goo;
        }

        protected override GH_GetterResult Prompt_Singular(ref T value)
        {
            RhinoGet.GetOneObject("Select a " + Name, true, ObjectType.AnyObject, out ObjRef objRef);
            value = FromObject(objRef);
            return value == null ? GH_GetterResult.cancel : GH_GetterResult.success;
        }

        protected override GH_GetterResult Prompt_Plural(ref List<T> values)
        {
            RhinoGet.GetMultipleObjects("Select some " + Name + "s", true, ObjectType.AnyObject, out ObjRef[] objRefs);
            if (objRefs == null)
            {
                return GH_GetterResult.cancel;
            }
            values = objRefs.Select(FromObject).Where(v => v != null).ToList();
            return GH_GetterResult.success;
        }
    }
}
