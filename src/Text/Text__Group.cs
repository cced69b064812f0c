/*
 * Input texts are grouped by one of eight properties picked by an integer mode. The mode is
 * wrapped into range and mapped to a GroupingMode. The texts are grouped by an integer derived
 * from the chosen property, and the first text of each group supplies a readable key value.
 * ToIDTree then places each group and its key on matching branch paths. The Modes labels and the
 * GroupingMode members must stay in the same order, because one index selects both.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using GrasshopperDataTree = Grasshopper.DataTree<string>;
using LegoPod.Kernel;
using LegoPod.Params;
using LegoPod.Template_Components;

namespace LegoPod.Text
{
    public class Text__Group : LegoPod_Component
    {
        #region Basic Properties

        private Transform xform = Transform.Unset;
        private RhinoObject[] wonden = new RhinoObject[0];
        private ObjectAttributes natt = new ObjectAttributes();

        #endregion Basic Properties

        public Text__Group()
            : base("Text-Group by Property", "TextG-Prop", "Groups text objects by their properties",
                  Kernel.Cats.Text) { }

        public override GH_Exposure Exposure { get { return Exposurium.TextExtera; } }

        /// <summary>
        /// Labels shown in the component's Message; position i must describe GroupingMode member i.
        /// </summary>
        private string[] Modes = new[]{
                "Style", "Font-Size", "Content", "Direction", "Font-Face", "Font-Family", "Color", "Layer"
            };

        #region Not important

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Text(), "Text", "T", "Text objects' ids to group",
                GH_ParamAccess.list);
            // The default mode 1 selects TextHeight ("Font-Size").
            pManager.AddIntegerParameter("Mode", "M", "Grouping Mode", GH_ParamAccess.item, 1);
            pManager[1].Optional = true;
            var param1 = pManager[1] as Param_Integer;
            // Each enum member becomes a named value whose number is its position, 0 for Style
            // through 7 for Layer.
            Enum.GetValues(typeof(GroupingMode)).Cast<GroupingMode>().ToList()
                .ForEach(i => param1.AddNamedValue(i.ToString(), i.GetHashCode()));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Text(), "Text", "T", "Texts in Groups", GH_ParamAccess.tree);
            pManager.Register_GenericParam("Keys", "K", "Grouping keys", GH_ParamAccess.tree);
        }

        #endregion Not important

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_Text> txts = new List<GH_Text>();
            DA.GetDataList(0, txts);
            int mode_id = 0;
            DA.GetData(1, ref mode_id);
            // Null entries are dropped with a warning so the key selectors below never dereference
            // a null text.
            if (txts.Any(i => (i == null)))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid Annotation is found");
                txts = txts.Where(i => (i != null)).ToList();
            }

            // The double modulo also wraps negative values: with 8 modes, -1 gives ((-1 % 8) + 8)
            // % 8 = 7 (Layer), and 9 gives 1 (TextHeight).
            mode_id = ((mode_id % Modes.Length) + Modes.Length) % Modes.Length;
            // Enum.GetValues lists members in value order, so mode_id indexes the same member that
            // Modes[mode_id] names.
            var mode = Enum.GetValues(typeof(GroupingMode)).Cast<GroupingMode>()
                   .ToList()[mode_id];
            Message = Modes[mode_id];
            GH_Path targetPath = DA.ParameterTargetPath(0);
            RhinoDoc doc = LegoPod.Kernel.Server.ActiveRhinoDoc;
            // Every branch groups on an int: a hash of the property value, or for Layer the layer
            // index itself. This gives all modes one IGrouping<int, GH_Text> type, and GroupBy
            // keeps groups in order of first appearance.
            var grouped = (mode == GroupingMode.TextHeight) ?
                                txts.GroupBy(i => (i.Value.TextHeight.GetHashCode())) :
                          (mode == GroupingMode.FontFamily) ?
                                txts.GroupBy(i => (i.Value.Font.FamilyName.GetHashCode())) :
                          (mode == GroupingMode.FontFace) ?
                                txts.GroupBy(i => (i.Value.Font.FaceName.GetHashCode())) :
                          (mode == GroupingMode.Content) ?
                                txts.GroupBy(i => (i.Value.PlainText.GetHashCode())) :
                          (mode == GroupingMode.Direction) ?
                                txts.GroupBy(i => (i.Value.Plane.XAxis.GetHashCode())) :
                          (mode == GroupingMode.Layer) ?
                                txts.GroupBy(i => (i.Attributes(doc).LayerIndex)) :
                          (mode == GroupingMode.Color) ?
                                txts.GroupBy(i => (i.Attributes(doc).ObjectColor.GetHashCode())) :
                          (mode == GroupingMode.Style) ?
                                txts.GroupBy(i => (i.Value.DimensionStyleId.GetHashCode())) :
                          (IEnumerable<IGrouping<int, GH_Text>>)null;
            // The first text of each group stands in for the whole group when the displayed key is
            // built below.
            var grouped_obj = grouped.Select(i => i.First()).ToList();
            // Keys are rebuilt from that representative as typed goo (number, string, vector or
            // colour), because the int grouping keys are not meant for display.
            var grouped_key = (mode == GroupingMode.TextHeight) ?
                                grouped_obj.Select(i => (IGH_Goo)new GH_Number(i.Value.TextHeight))
                              : (mode == GroupingMode.FontFamily) ?
                                grouped_obj.Select(i => (IGH_Goo)new GH_String(i.Value.Font.FamilyName))
                              : (mode == GroupingMode.FontFace) ?
                                grouped_obj.Select(i => (IGH_Goo)new GH_String(i.Value.Font.FaceName))
                              : (mode == GroupingMode.Content) ?
                                grouped_obj.Select(i => (IGH_Goo)new GH_String(i.Value.PlainText))
                              : (mode == GroupingMode.Direction) ?
                                grouped_obj.Select(i => (IGH_Goo)new GH_Vector(i.Value.Plane.XAxis))
                              : (mode == GroupingMode.Layer) ?
                                grouped_obj.Select(i => (IGH_Goo)new GH_String(i.Layer(doc)))
                              : (mode == GroupingMode.Color) ?
                                grouped_obj.Select(i => (IGH_Goo)new GH_Colour(i.TextColor ?? Color.Black))
                              : (mode == GroupingMode.Style) ?
                                grouped_obj.Select(i => (IGH_Goo)new GH_String(i.StyleName))
                              : throw new InvalidOperationException();
            GH_Structure<IGH_Goo> gh_Texts;
            // ToIDTree fills gh_Texts through its out parameter before SetDataTree(1) reads it on
            // the next line.
            DA.SetDataTree(0, ToIDTree(grouped.ToList(), grouped_key.ToList(), targetPath, out gh_Texts));
            DA.SetDataTree(1, gh_Texts);
        }

        /// <summary>
        /// m and k must be aligned: k[i] is the key of group m[i], and k needs at least m.Count
        /// entries. Each group i and its key share the path prepath + i, so prepath {0} with three
        /// groups gives {0;0}, {0;1} and {0;2}.
        /// </summary>
        public static GH_Structure<GH_Text> ToIDTree(List<IGrouping<int, GH_Text>> m, List<IGH_Goo> k, GH_Path prepath,
                        out GH_Structure<IGH_Goo> kk)
        {
            GH_Structure<GH_Text> tree = new GH_Structure<GH_Text>();
            kk = new GH_Structure<IGH_Goo>();
            for (int i = 0; i < m.Count; i++)
            {
                var path = prepath.AppendElement(i);
                tree.AppendRange(m[i], path);
                kk.Append(k[i], path);
            }
            return tree;
        }

        /// <summary>
        /// Builds one branch per inner list at prepath + i, holding the plain text of each
        /// annotation in list order.
        /// </summary>
        public static GrasshopperDataTree ToStringTree(List<List<AnnotationObjectBase>> m, GH_Path prepath)
        {
            var tree = new GrasshopperDataTree();
            for (int i = 0; i < m.Count; i++)
            {
                tree.AddRange(m[i].Select(x => x.AnnotationGeometry.PlainText), prepath.AppendElement(i));
            }
            return tree;
        }

        protected override Bitmap Icon { get { return Properties.Resources.TextGroup; } }

        public override Guid ComponentGuid
        {
            get { return new Guid("{5706e11c-ef26-4e05-9816-19476140f122}"); }
        }

        /// <summary>
        /// Member order has to match Modes; reordering either one changes which property a mode
        /// number selects.
        /// </summary>
        private enum GroupingMode { Style, TextHeight, Content, Direction, FontFace, FontFamily, Color, Layer }
    }
}
