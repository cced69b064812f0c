/*
 * Registers the plugin's category icon and server at load time, adds small extension helpers, and
 * defines three Grasshopper components. The first builds an object attribute from optional inputs
 * over an optional base attribute; each input that is given sets a matching override flag. The
 * second creates or updates block definitions in the active Rhino document from geometry placed on
 * a reference plane. The third links block definitions to external .3dm files and sets their link
 * mode through a scripted block manager command. Both block components write to the document when
 * triggered; otherwise they output what they kept from their last triggered run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Instances;
using Rhino.Geometry;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using GH_IO;
using GH_IO.Serialization;
using LegoPod.Kernel;
using System.Collections;
using Rhino.DocObjects;
using LegoPod.Attributes;
using LegoPod.Properties;
using Rhino.DocObjects.Tables;
using LegoPod.Template_Components;
using LegoPod.Params;
using Rhino;
using System.Windows.Forms;
using LegoPod.Text;
using System.Text;
using System.IO;
using GH_IO.Types;

namespace LegoPod
{
    public class LegoPodPriority : GH_AssemblyPriority
    {
        /// <summary>
        /// Registers the category icon, then calls Server.Register, and returns Proceed so
        /// Grasshopper goes on loading the assembly.
        /// </summary>
        public override GH_LoadingInstruction PriorityLoad()
        {
            ComponentServer.AddCategoryIcon(Resources.t_MainCat, Resources.LegoPod16);
            Server.Register();
            return GH_LoadingInstruction.Proceed;
        }
    }
    public static class LegoExt
    {
        /// <summary>
        /// Drops the first six characters and turns underscores into spaces, so a type named
        /// Param_Block_Definition gives "Block Definition". A name shorter than six characters
        /// makes Substring throw.
        /// </summary>
        public static String ParamName(this Type a) => a.Name.Substring(6).Replace("_", " ");
        public static Vector3d To3D(this Vector2d a) => new Vector3d(a.X, a.Y, 0);
        /// <summary>
        /// Pairs each value with its position and keeps a running maximum. The strict comparison
        /// keeps the first of equal values, so {3, 7, 7} gives 1. Aggregate without a seed throws
        /// on an empty sequence.
        /// </summary>
        public static int MaxIndex(this IEnumerable<double> a) =>
            a.Select((v, i) => new IndexedValue<double, int>(v, i)).Aggregate((max, next) => next.value > max.value ? next : max).index;
        /// <summary>
        /// Mirror of MaxIndex with a strict less-than, so {5, 2, 2} gives 1; it also throws on an
        /// empty sequence.
        /// </summary>
        public static int MinIndex(this IEnumerable<double> a) =>
            a.Select((v, i) => new IndexedValue<double, int>(v, i)).Aggregate((min, next) => next.value < min.value ? next : min).index;
        /// <summary>
        /// Scores each element once with f and returns the position of the highest score, the first
        /// one on ties.
        /// </summary>
        public static int MaxIndex<T>(this IEnumerable<T> a,Func<T,double> f) =>
            a.Select((v, i) => new IndexedValue<double, int>(f(v), i)).Aggregate((max, next) => next.value > max.value ? next : max).index;
        public static int MinIndex<T>(this IEnumerable<T> a, Func<T, double> f) =>
        a.Select((v, i) => new IndexedValue<double, int>(f(v), i)).Aggregate((min, next) => next.value < min.value ? next : min).index;

    }
    /// <summary>
    /// A value with its position, for the index searches above.
    /// </summary>
    public class IndexedValue<TValue, TIndex>
    {
        public TValue value;
        public TIndex index;
        public IndexedValue(TValue value, TIndex index) { this.value = value; this.index = index; }
    }
    /// <summary>
    /// An index with its name, as the pattern lists use it.
    /// </summary>
    public class NamedIndex<T1, T2>
    {
        public T1 index;
        public T2 name;
        public NamedIndex(T1 index, T2 name) { this.index = index; this.name = name; }
    }
    public class BlockAttBuild : GH_Component_With_Reset
    {
        /// <summary>
        /// Its order matches the ArrowHead input's named values 0 to 3, so the input integer
        /// indexes this array directly.
        /// </summary>
        readonly ObjectDecoration[] Arrowtype = new ObjectDecoration[] { ObjectDecoration.None, ObjectDecoration.EndArrowhead, ObjectDecoration.StartArrowhead, ObjectDecoration.BothArrowhead };
        public BlockAttBuild() : base("Build Attribute", "AttBuild", "Construct an Obj.Attribute", Cats.Atts) { }
        public override GH_Exposure Exposure => Exposurium.Attribute;
        protected override Bitmap Icon => Resources.AttributeBuild;
        public override Guid ComponentGuid => new Guid("{3497e94a-b35d-4d20-aae3-9eb2f7d09542}");
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Name", GH_ParamAccess.item);
            pManager.AddTextParameter("Layer", "L", "Layer", GH_ParamAccess.item);
            pManager.AddColourParameter("Color", "C", "Color", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Material(), "Material", "M", "Material", GH_ParamAccess.item);
            pManager.AddNumberParameter("Thickness", "T", "Plot LineWeight\n 0:Default LineWeight\n-1:By Layer\n-2:By Parent\n-3:No Print", GH_ParamAccess.item);
            int indextype = pManager.AddIntegerParameter("ArrowHead", "A", "Arrowhead type", GH_ParamAccess.item);
            Param_Integer paramtype = pManager[indextype] as Param_Integer;
            paramtype.AddNamedValue("No Arrow", 0);
            paramtype.AddNamedValue("Arrow at End", 1);
            paramtype.AddNamedValue("Arrow at Start", 2);
            paramtype.AddNamedValue("BothSide Arrow", 3);
            pManager.AddParameter(new Param_Dictionary());
            pManager.AddParameter(new Param_Attribute(), "Attribute", "A", "Base attribute to modify", GH_ParamAccess.item);
            pManager.AddTextParameter("Lable", "L", "Grouping Lable implemented by QuickBake component", GH_ParamAccess.item);
            // All nine inputs (indices 0 to 8) are optional. An input left unset leaves that
            // property as the base attribute or a new attribute has it, and its override flag
            // stays unset.
            for (int i = 0; i < 9; i++) pManager[i].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Attribute(), "Attribute", "A", "Rhino geometry attribute", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            RhinoDoc doc = Server.ActiveRhinoDoc;
            GH_Attribute res = new GH_Attribute();
            // The override flags record which properties came from inputs; each branch below sets
            // its own flag.
            GH_Attribute.Change overrides = res.Overrides;
            ObjectAttributes att = null;
            // The base attribute comes from input 7. Edits go to a duplicate that has its own
            // private copy, so the incoming attribute is not changed.
            bool hasBase = DA.GetData(7, ref att);
            if (hasBase)
            {
                att = att.Duplicate();
                att.EnsurePrivateCopy();
                res.Value = att;
            }
            else att = res.Value;
            string named = "";
            string layername = "";
            int indexType = 0;
            // Defaults to 1.0. It is still written to the layer in layer edit mode when no
            // thickness input is given.
            double width = 1.0;
            GH_Colour color = new GH_Colour();
            if (DA.GetData(0, ref named))
            {
                att.Name = named;
                overrides.name = true;
            }
            if (DA.GetData(2, ref color))
            {
                Color c = color.Value;
                // SColors classifies the colour. Only the Normal tag stores the colour itself; the
                // other tags only switch the colour source to layer, parent or material.
                SColors.ColorTags tag = SColors.GetTag(c);
                switch (tag)
                {
                    case SColors.ColorTags.Normal:
                        att.ObjectColor = c;
                        att.ColorSource = ObjectColorSource.ColorFromObject;
                        att.PlotColorSource = ObjectPlotColorSource.PlotColorFromObject;
                        break;
                    case SColors.ColorTags.Layer:
                        att.ColorSource = ObjectColorSource.ColorFromLayer;
                        break;
                    case SColors.ColorTags.Parent:
                        att.ColorSource = ObjectColorSource.ColorFromParent;
                        break;
                    case SColors.ColorTags.Material:
                        att.ColorSource = ObjectColorSource.ColorFromMaterial;
                        break;
                }
                // Set after the switch so every tag ends with the plot colour taken from the
                // object.
                att.PlotColorSource = ObjectPlotColorSource.PlotColorFromObject;
                overrides.color = true;
            }
            if (DA.GetData(1, ref layername))
            {
                // The layer goes through res.SetLayer rather than the attribute directly.
                // layername is also compared with the name further down.
                res.SetLayer(layername);
            }
            // Values of 4 or more are ignored and leave the decoration as it was.
            if (DA.GetData(5, ref indexType) && indexType < 4)
            {
                att.ObjectDecoration = Arrowtype[indexType]; overrides.arrow = true;
            }
            if (DA.GetData(4, ref width))
            {
                // The cast truncates, so -1.5 becomes -1 and selects the layer's weight. Only -1
                // and -2 choose a source; any other value, such as 0, -3 or 0.35, is stored as the
                // object's own plot weight.
                switch ((int)width)
                {
                    case -1: att.PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromLayer; break;
                    case -2: att.PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromParent; break;
                    default: att.PlotWeight = width; att.PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromObject; break;
                }
                overrides.thickness = true;
            }
            MatGoo mat = null;
            if (DA.GetData(3, ref mat))
            {
                string name = mat.Desciption;
                switch (mat.MatSource)
                {
                    case MatGoo.MSource.ByLayer: att.MaterialSource = ObjectMaterialSource.MaterialFromLayer; break;
                    case MatGoo.MSource.ByParrent: att.MaterialSource = ObjectMaterialSource.MaterialFromParent; break;
                    // ByObject and Reference both take the material from the object and use the
                    // goo's index as the material index.
                    case MatGoo.MSource.ByObject:
                    case MatGoo.MSource.Reference: att.MaterialSource = ObjectMaterialSource.MaterialFromObject; att.MaterialIndex = mat.index; break;
                }
                overrides.material = true;
            }
            // A non-empty layer name equal to the name input switches to layer edit mode. The
            // layer at att.LayerIndex then gets the attribute's object colour and the width,
            // default 1.0, and is committed with Layers.Modify.
            if (layername.Length > 0 && layername == named)
            {
                Message = "Layer Edit Mode";
                int index = att.LayerIndex;
                Rhino.DocObjects.Layer PropsIn = doc.Layers[index];
                PropsIn.Color = att.ObjectColor;
                PropsIn.PlotWeight = width;
                doc.Layers.Modify(PropsIn, index, true);

            }
            else Message = "";
            string lable = "";
            GH_Dictionary dict = null;

            // The dictionary is used only when it is present and valid. Over a base attribute it
            // goes through SetDataBy with merge mode Override; otherwise SetupData starts the data
            // from it.
            if (DA.GetData(6, ref dict) && dict != null && dict.IsValid)
            {
                if (hasBase) { res.SetDataBy(dict); res.Overrides.merge = DataMergeMethod.Override; }
                else res.SetupData(dict);
            }
            if (DA.GetData(8, ref lable))
            {
                res.Lable = lable;
            }
            // Reassigned so the result holds the edited attribute in both the base and no-base
            // paths.
            res.Value = att;
            DA.SetData(0, res);
        }
        /// <summary>
        /// Writes the channels in A, R, G, B order, so opaque colour (10, 20, 30) gives
        /// "A255R10G20B30".
        /// </summary>
        static string Format(Color c)
        {
            return new StringBuilder("A").Append(c.A).
                Append("R").Append(c.R).Append("G").Append(c.G).Append("B").Append(c.B).ToString();
        }
        /// <summary>
        /// Offers the active document's layer names on input 1 and material names on input 3 as
        /// value lists.
        /// </summary>
        public override void OnDoubleClick()
        {
            AddValuList(1, Rhino.RhinoDoc.ActiveDoc.Layers.Select(i => i.Name));
            AddValuList(3, Rhino.RhinoDoc.ActiveDoc.Materials.Select(i => i.Name));
        }
    }
    public class def_BlockInstanceDefine : GH_Component_Text_WithButton
    {
        /// <summary>
        /// Holds one definition per iteration from the last active solve; later inactive solves
        /// replay them by DA.Iteration.
        /// </summary>
        List<BlockDefGoo> MEMORY = new List<BlockDefGoo>();
        public def_BlockInstanceDefine()
          : base("Define Block", "DefBlock", "Define or modify an instance definition ", "Define", Cats.Blocks)
        {
        }
        public override GH_Exposure Exposure =>Exposurium.Block;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometries", "G", "Geometries", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Attribute(), "Attributes (Optional)", "A", "Optional attributes ", GH_ParamAccess.list);
            pManager.AddTextParameter("Name", "N", "Name", GH_ParamAccess.item);
            pManager.AddPlaneParameter("RefPlane", "P", "Reference Plane", GH_ParamAccess.item, Plane.WorldXY);
            pManager[1].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Block_Definition(), "Definition", "D", "Instance reference definition", GH_ParamAccess.item);
        }
        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Plane pl = Plane.Unset;
            List<IGH_GeometricGoo> goo = new List<IGH_GeometricGoo>();
            string name = "";
            DA.GetDataList(0, goo);
            List<GeometryBase> geos = new List<GeometryBase>();
            foreach (IGH_GeometricGoo g in goo)
            {
                // Block instances are duplicated from their value directly; other goo is converted
                // to geometry, and any item that converts to null is skipped.
                if (g is GH_Block_Instance) geos.Add((g as GH_Block_Instance).Value.DuplicateShallow());
                else
                {
                    GeometryBase gg = GH_Convert.ToGeometryBase(g);
                    if (gg != null) geos.Add(gg.DuplicateShallow());
                }
            }

            DA.GetData(2, ref name);
            DA.GetData(3, ref pl);
            List<ObjectAttributes> att = new List<ObjectAttributes>();
            List<GH_Attribute> attrs = new List<GH_Attribute>();
            bool hasAttributes = DA.GetDataList(1, attrs);
            if (hasAttributes)
            {
                // Pads with the last attribute until there is one per geometry, so 2 attributes
                // for 5 geometries repeat the second three times. Extra attributes are kept as
                // they are.
                att = attrs.Select(j => j.Value).ToList();
                while (att.Count < geos.Count) att.Add(att.Last());
            }
            int index = 0;
            string newnam = name.Trim();
            if (Activate)
            {
                RhinoDoc doc = Server.ActiveRhinoDoc;
                BlockDefGoo def=null;
                // Cleared at the first iteration so the list restarts each active solve and its
                // positions match the iteration numbers.
                if (DA.Iteration == 0) MEMORY.Clear();
                // Maps the reference plane onto world XY so the geometry is stored around the
                // origin, which is the definition's base point below.
                Transform xform = Transform.PlaneToPlane(pl, Plane.WorldXY);
                geos.ForEach(i => i.Transform(xform));
                // Looks up the trimmed name. An existing definition keeps its index and only its
                // geometry is replaced; otherwise a new one is added with the description "Hetero
                // Block".
                InstanceDefinition tmp = doc.InstanceDefinitions.Find(newnam);
                if (tmp != null)
                {
                    index = tmp.Index;
                    if (hasAttributes) doc.InstanceDefinitions.ModifyGeometry(index, geos, att);
                    else doc.InstanceDefinitions.ModifyGeometry(index, geos);
                    def = new BlockDefGoo(tmp);
                }
                else
                {
                    if (hasAttributes) index = doc.InstanceDefinitions.Add(newnam, "Hetero Block", Point3d.Origin, geos, att);
                    else index = doc.InstanceDefinitions.Add(newnam, "Hetero Block", Point3d.Origin, geos);
                    // GetList(false) includes deleted entries, so the list position matches the
                    // table index returned by Add.
                    def = new BlockDefGoo(doc.InstanceDefinitions.GetList(false)[index]);
                }
                MEMORY.Add(def);
                DA.SetData(0, def);
            }
            else {
                    // Replays the definition stored for this iteration. If that iteration stored
                    // none, the index error is caught and the output stays empty.
                    try
                    {
                        DA.SetData(0, MEMORY[DA.Iteration]);
                    }
                    catch (Exception)
                    {
                    }
           }
        }
        protected override Bitmap Icon => Resources.Define_Blocks;
        public override Guid ComponentGuid => new Guid("{44578fdc-bd75-4477-b782-04b4fc1d6d67}");
    }
    public class DefBlockXref : GH_Component_With_Button
    {
        /// <summary>
        /// Link mode: 0 Embed, 1 Embed and Link, 2 Link. It is saved as the component value
        /// "referenceAll", which defaults to 2.
        /// </summary>
        int index = 2;
        readonly string[] modestr = new string[] { "Embed", "Embed and Link", "Link" };
        List<BlockDefGoo> blocks = new List<BlockDefGoo>();
        /// <summary>
        /// Holds the option letters passed to the block manager script, indexed by the same link
        /// mode.
        /// </summary>
        readonly string[] mode = new string[] { "E", "L", "I" };
        public DefBlockXref() : base("X-Ref Block", "XRef", "External Block from other .3dm files", "Define", Cats.Blocks) { }
        public override GH_Exposure Exposure => Exposurium.Block;
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Embed", Menu_Clicked, true, GetValue("referenceAll", 2) == 0);
            Menu_AppendItem(menu, "Embed and Link", Menu_Clicked, true, GetValue("referenceAll", 2) == 1);
            Menu_AppendItem(menu, "Link", Menu_Clicked, true, GetValue("referenceAll", 2) == 2);
        }
        void Menu_Clicked(object sender, EventArgs e)
        {
            // A menu item's ToString gives its text, so the clicked label selects the mode.
            switch (sender.ToString())
            {
                case "Link": index = 2; break;
                case "Embed and Link": index = 1; break;
                case "Embed": index = 0; break;
            }
            // The undo event is recorded before the mode is stored, so undo restores it, and the
            // solution is expired with a recompute so the new mode applies at once.
            RecordUndoEvent("reference mode");
            SetValue("referenceAll", index);
            ExpireSolution(true);

        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "F", "Reference File", GH_ParamAccess.list);
            pManager.AddTextParameter("Name (Optional)", "N", "Optional Name for the definition ,if omitted the filename will be used", GH_ParamAccess.list);
            pManager[1].Optional = true;
            pManager.AddBooleanParameter("Define", "D", "Define activation or updating toggle ", GH_ParamAccess.item, false);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Block_Definition(), "Definitions", "D", "Instance Reference definitions", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The label reads the saved mode, using the current field only as the fallback; the
            // field is then reloaded from the saved value.
            Message = modestr[GetValue("referenceAll", index)];
            this.index = GetValue("referenceAll", 2);
            bool update = false;
            DA.GetData(2, ref update);
            if (update || Activate)
            {
                List<string> file = new List<string>();
                this.blocks = new List<BlockDefGoo>();
                DA.GetDataList(0, file);
                var names = new List<string>();
                DA.GetDataList(1, names);
                // Names are used only when there is exactly one per file. Otherwise every name is
                // the file name without its extension, so "parts/chair.3dm" gives "chair".
                bool rename = (names.Count != file.Count);
                int i = 0;
                RhinoDoc doc = Server.ActiveRhinoDoc;
                InstanceDefinitionTable definitions = doc.InstanceDefinitions;
                foreach (string f in file)
                {
                    string name = rename ? Path.GetFileNameWithoutExtension(f) : names[i];
                    var def = definitions.Find(name);
                    int index;
                    if (def == null)
                    {
                        // A new definition starts with a single point at the origin. This gives a
                        // table index, which UpdateLinkedInstanceDefinition then fills from the
                        // file.
                        index = definitions.Add(name, ("Instance Definition linked to " + f), Point3d.Origin, new Rhino.Geometry.Point(Point3d.Origin), new ObjectAttributes());
                        def = definitions.GetList(false)[index];
                    }
                    else { index = def.Index; }
                    definitions.UpdateLinkedInstanceDefinition(index, f, true, true);
                    // Made once the file is loaded, so the goo's box is that of the file's geometry.
                    blocks.Add(new BlockDefGoo(def));
                    // Expects the numeric UpdateType to be one above the menu mode. When they
                    // differ, the block manager script is run to set the mode.
                    if ((int)def.UpdateType != this.index + 1) LinkedBlock(name);
                    i++;
                }
            }
            // When neither the toggle nor Activate is set, the list from the last triggered run is
            // output again.
            DA.SetDataList(0, blocks);
        }

        void LinkedBlock(string name)
        {
            // A name holding a quote or a line break would break the quoted script argument, so no
            // command is run for it.
            if (name == null || name.IndexOfAny(new[] { '"', '\r', '\n' }) >= 0) return;
            // Runs without echo, passing the name and then the letter for the current mode.
            Rhino.RhinoApp.RunScript("-Blockmanager  _P \"" + name + "\" _P " + this.mode[index] + " _enter  _enter", false);
        }
        protected override Bitmap Icon => Resources.X_Ref_Block_1;
        public override Guid ComponentGuid => new Guid("{418d8cc8-c46a-4bfa-8c4d-ca6c10f766bc}");
    }

    public class LegoPodInfo : GH_AssemblyInfo
    {
        public override string Name => "LegoPod";
        public override Bitmap Icon => Resources.legopod;
        public override string Version => "0.4.1";
        public override string Description => "LegoPod, formerly was named Instance_Manager, helps rhino users to manipulate rhino objects specially  Rhino-Blocks and Text objects.";
        public override Guid Id => new Guid("6d3694d5-c60c-4998-9072-e9050fc82272");
        public override string AuthorName => "Plugin Author";
        public override string AuthorContact => "contact@plugin-author.example";
        public override Bitmap AssemblyIcon => Resources.legopod;
    }
}
