// Stand-in for Grasshopper.dll: components (parameter managers, iterations, data access).
// Written from LegoPod's calls; not Grasshopper's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public interface IGH_Component : IGH_ActiveObject
    {
        GH_ComponentParamServer Params { get; }
        string Message { get; set; }
    }

    /// <summary>The input and output parameters of a component.</summary>
    public class GH_ComponentParamServer
    {
        internal GH_ComponentParamServer(IGH_Component owner)
        {
            Owner = owner;
        }

        public IGH_Component Owner { get; }
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    public interface IGH_DataAccess
    {
        int Iteration { get; }
        GH_Path ParameterTargetPath(int index);
        bool GetData<T>(int index, ref T destination);
        bool GetData<T>(string name, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataList<T>(string name, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool GetDataTree<T>(string name, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetData(string name, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataList(string name, IEnumerable data);
        bool SetDataTree(int index, IGH_DataTree tree);
        bool SetDataTree(string name, IGH_DataTree tree);
    }

    /// <summary>A component: registers its parameters, then solves once per iteration of its matched input data.</summary>
    public abstract class GH_Component : GH_ActiveObject, IGH_Component, IGH_BakeAwareObject, IGH_PreviewObject
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(new GH_InstanceDescription(name, nickname, description, category, subCategory))
        {
            Params = new GH_ComponentParamServer(this);
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
            CreateAttributes();
        }

        public GH_ComponentParamServer Params { get; }
        public string Message { get; set; }
        public bool Hidden { get; set; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        protected virtual void BeforeSolveInstance()
        {
        }

        protected virtual void AfterSolveInstance()
        {
        }

        public override void CreateAttributes() => m_attributes = new GH_ComponentAttributes(this);

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu) => AppendAdditionalComponentMenuItems(menu);

        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
        }

        /// <summary>Items of every component: preview and bake.</summary>
        protected override void AppendBaseMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "Preview", (s, e) => { RecordUndoEvent("Preview"); Hidden = !Hidden; ExpirePreview(true); }, IsPreviewCapable, !Hidden);
            Menu_AppendItem(menu, "Bake…", (s, e) => BakeGeometry(RhinoDoc.ActiveDoc, Baked), IsBakeCapable);
            Menu_AppendSeparator(menu);
        }

        /// <summary>Ids added by the context menu's "Bake…".</summary>
        public List<Guid> Baked { get; } = new List<Guid>();

        public virtual bool IsPreviewCapable => Params.Output.Any(p => typeof(IGH_PreviewData).IsAssignableFrom(p.Type) || typeof(IGH_GeometricGoo).IsAssignableFrom(p.Type));
        public virtual bool IsBakeCapable => Params.Output.Any(p => p.VolatileData.AllData(true).Any(i => i is IGH_BakeAwareData));

        public virtual BoundingBox ClippingBox
        {
            get
            {
                var box = BoundingBox.Empty;
                foreach (var g in Params.Output.SelectMany(p => p.VolatileData.AllData(true)).OfType<IGH_GeometricGoo>())
                {
                    box.Union(g.Boundingbox);
                }
                return box;
            }
        }

        public virtual void DrawViewportWires(IGH_PreviewArgs args)
        {
            var wire = new GH_PreviewWireArgs(args.Viewport, args.Display, Attributes.Selected ? args.WireColour_Selected : args.WireColour, args.DefaultCurveThickness);
            foreach (var item in Params.Output.SelectMany(p => p.VolatileData.AllData(true)).OfType<IGH_PreviewData>())
            {
                item.DrawViewportWires(wire);
            }
        }

        public virtual void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            var mesh = new GH_PreviewMeshArgs(args.Viewport, args.Display, Attributes.Selected ? args.ShadeMaterial_Selected : args.ShadeMaterial, args.MeshingParameters);
            foreach (var item in Params.Output.SelectMany(p => p.VolatileData.AllData(true)).OfType<IGH_PreviewData>())
            {
                item.DrawViewportMeshes(mesh);
            }
        }

        public virtual void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids) => BakeGeometry(doc, new ObjectAttributes(), obj_ids);

        /// <summary>Bakes every bake-aware output item.</summary>
        public virtual void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            foreach (var item in Params.Output.SelectMany(p => p.VolatileData.AllData(true)).OfType<IGH_BakeAwareData>())
            {
                if (item.BakeGeometry(doc, att, out Guid id))
                {
                    obj_ids.Add(id);
                }
            }
        }

        internal override void ClearData()
        {
            foreach (var p in Params.Output.OfType<GH_ActiveObject>())
            {
                p.ClearData();
            }
        }

        internal override IEnumerable<IGH_ActiveObject> UpStream() => Params.Input.SelectMany(p => p.Sources).Select(p => GH_Param<IGH_Goo>.TopLevel(p));

        internal override IEnumerable<IGH_ActiveObject> DownStream() => Params.Output.SelectMany(p => p.Recipients).Select(p => GH_Param<IGH_Goo>.TopLevel(p));

        /// <summary>One solution: collect the inputs, then BeforeSolveInstance, the iterations, the outputs' collected data and AfterSolveInstance.</summary>
        internal override void ComputeData()
        {
            ClearRuntimeMessages();
            ClearData();
            foreach (var p in Params.Input)
            {
                p.ClearRuntimeMessages();
                p.CollectData();
                foreach (var level in new[] { GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Error })
                {
                    foreach (var m in p.RuntimeMessages(level))
                    {
                        AddRuntimeMessage(level, m);
                    }
                }
            }
            BeforeSolveInstance();
            var missing = Params.Input.FirstOrDefault(p => !p.Optional && p.VolatileData.IsEmpty);
            if (missing != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {missing.NickName} failed to collect data");
            }
            else
            {
                var access = new GH_DataAccess(this);
                try
                {
                    access.Run(SolveInstance);
                }
                catch (Exception e)
                {
                    // A failing solve stays on its component: its message becomes an error and the solution goes on.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                }
            }
            foreach (var p in Params.Output.OfType<IParamLink>())
            {
                p.DataCollected();
            }
            AfterSolveInstance();
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetString("Message", Message ?? "");
            for (int i = 0; i < Params.Input.Count; i++)
            {
                Params.Input[i].Write(writer.CreateChunk("param_input", i));
            }
            for (int i = 0; i < Params.Output.Count; i++)
            {
                Params.Output[i].Write(writer.CreateChunk("param_output", i));
            }
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            string message = null;
            if (reader.TryGetString("Message", ref message))
            {
                Message = message;
            }
            for (int i = 0; i < Params.Input.Count; i++)
            {
                var c = reader.FindChunk("param_input", i);
                if (c != null)
                {
                    Params.Input[i].Read(c);
                }
            }
            for (int i = 0; i < Params.Output.Count; i++)
            {
                var c = reader.FindChunk("param_output", i);
                if (c != null)
                {
                    Params.Output[i].Read(c);
                }
            }
            return base.Read(reader);
        }

        /// <summary>Adds parameters to a component; each Add* makes the matching built-in parameter.</summary>
        public abstract class GH_ParamManager
        {
            private readonly GH_Component m_owner;
            private readonly bool m_input;

            internal GH_ParamManager(GH_Component owner, bool input)
            {
                m_owner = owner;
                m_input = input;
            }

            private List<IGH_Param> List => m_input ? m_owner.Params.Input : m_owner.Params.Output;
            public IGH_Param this[int index] => List[index];

            public int AddParameter(IGH_Param param)
            {
                var link = (IParamLink)param;
                link.OwnerComponent = m_owner;
                link.ParamKind = m_input ? GH_ParamKind.input : GH_ParamKind.output;
                List.Add(param);
                return List.Count - 1;
            }

            public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
            {
                param.Name = name;
                param.NickName = nickname;
                param.Description = description;
                param.Access = access;
                return AddParameter(param);
            }

            private int Add<P>(P param, string name, string nickname, string description, GH_ParamAccess access, object @default)
                where P : IGH_Param
            {
                if (@default != null && param is IPersistentLink persistent)
                {
                    persistent.SetPersistentData(@default);
                }
                return AddParameter(param, name, nickname, description, access);
            }

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default = null) => Add(new Param_String(), name, nickname, description, access, @default);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double? @default = null) => Add(new Param_Number(), name, nickname, description, access, @default);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int? @default = null) => Add(new Param_Integer(), name, nickname, description, access, @default);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool? @default = null) => Add(new Param_Boolean(), name, nickname, description, access, @default);
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access, Color? @default = null) => Add(new Param_Colour(), name, nickname, description, access, @default);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access, Point3d? @default = null) => Add(new Param_Point(), name, nickname, description, access, @default);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Plane? @default = null) => Add(new Param_Plane(), name, nickname, description, access, @default);
            public int AddBoxParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Box(), name, nickname, description, access, null);
            public int AddRectangleParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Rectangle(), name, nickname, description, access, null);
            public int AddTransformParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Transform(), name, nickname, description, access, null);
            public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Line(), name, nickname, description, access, null);
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Curve(), name, nickname, description, access, null);
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Mesh(), name, nickname, description, access, null);
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Geometry(), name, nickname, description, access, null);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_GenericObject(), name, nickname, description, access, null);
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(GH_Component owner) : base(owner, true)
            {
            }
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(GH_Component owner) : base(owner, false)
            {
            }

            public int RegisterParam(IGH_Param param) => AddParameter(param);
            public int RegisterParam(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => AddParameter(param, name, nickname, description, access);
            public int Register_StringParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => AddTextParameter(name, nickname, description, access);
            public int Register_DoubleParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => AddNumberParameter(name, nickname, description, access);
            public int Register_IntegerParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => AddIntegerParameter(name, nickname, description, access);
            public int Register_ColourParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => AddColourParameter(name, nickname, description, access);
            public int Register_PlaneParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => AddPlaneParameter(name, nickname, description, access);
            public int Register_VectorParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => AddParameter(new Param_Vector(), name, nickname, description, access);
            public int Register_BoxParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => AddBoxParameter(name, nickname, description, access);
            public int Register_RectangleParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => AddRectangleParameter(name, nickname, description, access);
            public int Register_TransformParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => AddTransformParameter(name, nickname, description, access);
            public int Register_LineParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => AddLineParameter(name, nickname, description, access);
            public int Register_CurveParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => AddCurveParameter(name, nickname, description, access);
            public int Register_GenericParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => AddGenericParameter(name, nickname, description, access);
        }
    }
}
