/*
 * Bakes the input geometry into the active Rhino document once per activated solve, offset into a
 * grid cell chosen by the iteration count, and bakes the boundary rectangle moved into the same
 * cell as a frame. The cell's column is Count modulo RowSize and its row is Count divided by
 * RowSize, each scaled by the rectangle's width or height. Grouping settings live in the value
 * table. solveGroupStructure turns them into the Gcoder, Harvest and Boundle delegates, so it runs
 * on adding to a document, on Read and on each menu click, before SolveInstance uses them.
 * chooseStyle finds or creates the shared Ovulation dimension style that Baker sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;
using LegoPod.Template_Components;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Display;
using LegoPod.Params;
using Grasshopper.GUI;

namespace LegoPod.Tools
{
    public class Tools_Ovulation:GH_Component_Baker
    {
        public int RowSize { get; set; } = 8;
        private Rectangle3d _histoframe;
        private Vector3d Translation;
        /// <summary>
        /// Creates the per-key Rhino groups for an iteration number; it does nothing in None mode.
        /// </summary>
        private Action<int> Boundle;
        /// <summary>
        /// Maps an item's attributes to its sub-group key. In None mode it is not reassigned, and
        /// Harvest ignores whatever key it gives.
        /// </summary>
        private Func<ObjectAttributes, string> Gcoder;
        /// <summary>
        /// Maps each key to the ids baked in the current solve. SolveInstance replaces the
        /// dictionary before baking, and the Harvest and Boundle lambdas read the field when
        /// called, so they use the fresh one.
        /// </summary>
        private Dictionary<string, List<Guid>> guidBank;
        private Action<string, Guid> Harvest;
        /// <summary>
        /// This field is static, so every instance shares one style reference, and Baker needs
        /// chooseStyle to have set it first.
        /// </summary>
        private static DimensionStyle StyleM;
        /// <summary>
        /// Holds the text height set by the latest solve: the boundary's height divided by 65.
        /// </summary>
        private static double FontSize = 1.0;

        public Tools_Ovulation() : base("Ovulate", "Ovulate", "Bake multiple items by sequence, ordered in a grid.", "Generate!", Kernel.Cats.Odds)
        {
            RowSize = 8;
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Ovulate;

        public override Guid ComponentGuid => new Guid("{A4D56174-78C6-4157-8BD9-058F9E5E48AC}");

        /// <summary>
        /// Baking happens in SolveInstance, so the base's after-solve hook has nothing to add here.
        /// </summary>
        protected override void Backeron(RhinoDoc doc)
        {
        }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            Menu_AppendSeparator(menu);

            // Group All defaults to on when the value table has no entry for it.
            Menu_AppendItem(menu, "Group All", Menu_Clicked, true, GetValue(Properties.Resources.GroupAll, true)).ToolTipText = "Group All objects including the frame and the text";

            var GroupingMode = GetValue(Properties.Resources.GroupBy, "Layer");
            var mnu = Menu_AppendItem(menu, "Grouping:", Menu_Clicked, true, GroupingMode != "None");
            mnu.ToolTipText = "Grouping the results in each step";
            var dlg = mnu.DropDown;
            Menu_AppendItem(dlg, "None", Menu_Clicked, true, GroupingMode == "None").ToolTipText = "Doesn't Group object in subcategories";
            Menu_AppendItem(dlg, "By Branch", Menu_Clicked, true, GroupingMode == "Branch").ToolTipText = "Group objects in same Brace of the tree in subcategories";
            Menu_AppendItem(dlg, "By Layer", Menu_Clicked, true, GroupingMode == "Layer").ToolTipText = "Group objects in a same Layer in subcategories";
            Menu_AppendItem(dlg, "By Name", Menu_Clicked, true, GroupingMode == "Name").ToolTipText = "Group objects in a same Name in subcategories";
            Menu_AppendItem(dlg, "By Color", Menu_Clicked, true, GroupingMode == "Color").ToolTipText = "Group objects in a same Color in subcategories";


            Menu_AppendSeparator(menu);

            //ROW SIZE
            var rowSizeItem = Menu_AppendItem(menu, "Row Size:", Menu_Clicked, true, GroupingMode != "None");
            rowSizeItem.ToolTipText = "Number of items in a row";

            rowSizeItem.ToolTipText = "The number of baking item in each row";
            // The control's Tag keeps the row size from when the menu opened, so Escape in
            // Menu_RowSizeKeyDown can restore it. The minimum of 1 keeps Count % RowSize from
            // dividing by zero.
            RowSize = GetValue("RowSize", 8);
            var num = new System.Windows.Forms.NumericUpDown
            {
                Maximum = 500,
                ThousandsSeparator = true,
                Increment = 1,
                Minimum = 1,
                Value = RowSize,
                DecimalPlaces = 0,
                Tag = RowSize
            };
            num.ValueChanged += Menu_RowSizeChanged;
            Menu_AppendCustomItem(rowSizeItem.DropDown, num, Menu_RowSizeKeyDown, true, 200);

            Menu_AppendSeparator(menu);
        }

        protected void Menu_RowSizeChanged(object sender, EventArgs e)
        {
            var num = (System.Windows.Forms.NumericUpDown)sender;
            // Skipping an unchanged value avoids an undo record and a re-solve that would change
            // nothing.
            if (RowSize == Convert.ToInt32(num.Value))
                return;
            RecordUndoEvent("BarGraph Count");
            RowSize = Convert.ToInt32(num.Value);
            SetValue("RowSize", RowSize);
            Attributes.ExpireLayout();
            ExpireSolution(true);
        }

        protected void Menu_RowSizeKeyDown(GH_MenuCustomControl sender, System.Windows.Forms.KeyEventArgs e)
        {
            var n = e.KeyCode;
            if (n == System.Windows.Forms.Keys.Cancel || n == System.Windows.Forms.Keys.Escape)
            {
                // Restores the row size the menu opened with, kept in the control's Tag, and its
                // stored value.
                SetValue("RowSize", RowSize = Convert.ToInt32((sender.Control.Tag)));
                Attributes.ExpireLayout();
                ExpireSolution(true);
            }
        }

        private void Menu_Clicked(object sender, EventArgs e)
        {
            RecordUndoEvent("Ovulation Grouping Mode");
            // A menu item's ToString is its text, so "By Layer" stores "Layer". Clicks on the
            // "Grouping:" or "Row Size:" parents match no case and only re-solve.
            var mode = sender.ToString();
            switch (mode)
            {
                case ("Group All"):
                    SetValue(Properties.Resources.GroupAll, !GetValue(Properties.Resources.GroupAll, true));
                    break;
                case ("None"):
                    SetValue(Properties.Resources.GroupBy, "None");
                    break;
                default:
                    if (mode.StartsWith("By "))
                    {
                        var arg = mode.Substring(3);
                        SetValue(Properties.Resources.GroupBy, arg);
                    }
                    break;
            }
            // Rebuilding the delegates before the re-solve makes the new mode take effect in this
            // solution.
            solveGroupStructure();
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Geometry to bake", GH_ParamAccess.tree);

            var att = new Param_Attribute();
            pManager.AddParameter(att, "Attribute (Optional)", "A", att.Description, GH_ParamAccess.tree);

            pManager.AddRectangleParameter("Boundary", "R", "Bounding rectangle bound for baking geometry", GH_ParamAccess.item);

            pManager.AddIntegerParameter("Iteration (Optional)", "N", "Optional external forced iteration number, if omitted the internal incremental number would be used", GH_ParamAccess.item);

            // Without N, SolveInstance advances the internal Count by one on each activated solve.
            pManager[1].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_VectorParam("Vector", "V", "Vector of current position");
            pManager.Register_IntegerParam("Number", "N", "Number of iteration");
            pManager.Register_RectangleParam("Rectangle", "R", "The latest baking frame");
        }

        private void solveGroupStructure()
        {
            var groupmode = GetValue(Properties.Resources.GroupBy, "Layer");
            // With Group All on, the label is bracketed, for example "[ Group by Layer ]".
            Message = groupmode != "None" ? $"Group by {groupmode}" : "None";
            if (GetValue(Properties.Resources.GroupAll, true))
            {
                Message = $"[ {Message} ]";
            }

            switch (groupmode)
            {
                case "None":
                    Harvest = (s, g) =>
                    { };
                    Boundle = (i) =>
                    { };
                    return;

                case "Layer":
                    Gcoder = (i) => i.LayerIndex.ToString();
                    break;

                case "Color":
                    Gcoder = (i) => i.ObjectColor.ToString();
                    break;

                case "Name":
                    Gcoder = (i) => i.Name;
                    break;

                default:
                    // Any other mode, such as Branch, keys by the attribute object's hash code, so
                    // items that share one attributes object share a group.
                    Gcoder = (i) => i.GetHashCode().ToString();
                    break;
            }
            Harvest = (s, g) =>
             {
                 if (!guidBank.ContainsKey(s))
                 {
                     guidBank.Add(s, new List<Guid>());
                 }
                 guidBank[s].Add(g);
             };
            var doc = Kernel.Server.ActiveRhinoDoc;
            // The document is captured now, and group names join the iteration number and the key:
            // Count 5 with layer index 2 gives "Ovulate 5-2".
            Boundle = (i) => guidBank.Keys.ToList().ForEach(k => doc.Groups.Add($"Ovulate {i}-{k}", guidBank[k]));
        }

        public override void OnDoubleClick()
        {
            // Resetting Count restarts the grid at its first cell, and the style reference is
            // refreshed from the active document.
            Count = 0;
            chooseStyle();
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            var flag = base.Read(reader);
            solveGroupStructure();
            chooseStyle();
            // RowSize comes back from the value table, defaulting to 8.
            RowSize = GetValue("RowSize", 8);
            return flag;
        }

        private void chooseStyle()
        {
            var styleName = "Ovulation";
            var doc = LegoPod.Kernel.Server.ActiveRhinoDoc;
            var oTable = doc.DimStyles;
            StyleM = oTable.FindName(styleName);
            // An existing Ovulation style is reused unchanged; only a newly added one gets the
            // font and bottom alignment.
            if (StyleM != null) return;
            var sI = oTable.Add(styleName);
            StyleM = oTable[sI];
            StyleM.Font = new Rhino.DocObjects.Font("Lucida Sans Typewriter");
            StyleM.TextVerticalAlignment = TextVerticalAlignment.Bottom;
        }

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            chooseStyle();
            solveGroupStructure();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // This is the same Activate test as the base's after-solve hook, so baking happens
            // only when the lock is on or the base activates.
            if (!Activate) return;

            var doc = LegoPod.Kernel.Server.ActiveRhinoDoc;

            var undorec = doc.BeginUndoRecord("Ovulate!");

            int n = 0;
            // A supplied N sets Count outright; otherwise Count grows by one, so repeated runs
            // fill successive cells.
            if (DA.GetData(3, ref n))
            {
                Count = n;
            }
            else Count++;

            var r = new Rectangle3d();
            if (!DA.GetData("Boundary", ref r))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Use a Rectangle as boundary");
                // Every early return closes the undo record opened above.
                doc.EndUndoRecord(undorec);
                return;
            }

            // An interval's length can be negative for a reversed interval, so Abs keeps the text
            // height positive; a rectangle 130 high gives 2.
            var textsize = r.Y.Length / 65;
            textsize = Math.Abs(textsize);

            FontSize = textsize;

            var colcount = Count % RowSize;
            GH_Structure<IGH_GeometricGoo> gs;
            DA.GetDataTree(0, out gs);

            // Count has already advanced, so an empty geometry input still uses up a grid cell.
            if (gs.IsEmpty)
            {
                doc.EndUndoRecord(undorec);
                return;
            }

            GH_Structure<GH_Attribute> gA;
            DA.GetDataTree(1, out gA);
            if (gA.IsEmpty)
            {
                // With no attributes given, one attribute built from "Ovulate" is added, and by
                // the reuse rules below every item shares it.
                gA.Append(new GH_Attribute("Ovulate"));
            }

            // With RowSize 8 and Count 19, the column is 3 and the row is (19-3)/8 = 2, so T is 3
            // widths along X and 2 heights along Y.
            var T = new Point3d(colcount * r.X.Length
                , (Count - colcount) / RowSize * r.Y.Length, 0);

            var txP = T + r.Corner(0);
            Translation = new Vector3d(T);

            guidBank = new Dictionary<string, List<Guid>>();

            var golist = new List<Guid>();

            var enm = gA.Branches.GetEnumerator();
            var attlist = new List<GH_Attribute>();
            // Attribute branches pair with geometry branches by order; once they run out, the last
            // attribute branch is reused from its start.
            foreach (var branch in gs.Branches)
            {
                if (enm.MoveNext())
                {
                    attlist = enm.Current.ToList();
                }
                var gl = new List<object>(branch);
                var attitr = attlist.GetEnumerator();
                var att = new ObjectAttributes();
                foreach (var item in gl)
                {
                    // Within a branch, items beyond the attribute count keep the last attribute,
                    // and an empty attribute branch leaves a default ObjectAttributes.
                    if (attitr.MoveNext())
                    {
                        att = attitr.Current.Value;
                    }
                    var objg = Baker(item, att, Transform.Translation(Translation));
                    golist.Add(objg);
                    // Gcoder can be null when None was the only mode ever set; None's Harvest
                    // ignores the key.
                    var subGroup = Gcoder?.Invoke(att);
                    Harvest(subGroup, objg);
                }
                attitr.Dispose();
            }
            enm.Dispose();

            // The text anchor sits 4 text heights right of the cell's corner 0 and one text height
            // above it.
            txP += new Vector3d(4 * textsize, textsize, 0);

            DA.SetData(1, Count);
            DA.SetData(0, Translation);
            _histoframe = r;
            _histoframe.Transform(Transform.Translation(Translation));
            DA.SetData(2, _histoframe);

            Plane txtPlane = Plane.WorldXY;
            txtPlane.Translate(new Vector3d(txP));
            // The moved boundary is baked as a curve with default attributes and added to golist,
            // so Group All includes the frame.
            var nc = _histoframe.ToNurbsCurve();
            Guid ncB = Guid.Empty;
            new GH_Curve(nc).BakeGeometry(doc, new ObjectAttributes(), ref ncB);
            golist.Add(ncB);

            if (GetValue(Properties.Resources.GroupAll, true))
            {
                doc.Groups.Add(golist);
            }
            // Sub-groups are made after the all-items group, from the ids Harvest collected during
            // this solve.
            Boundle(Count);

            doc.EndUndoRecord(undorec);
        }

        private static Guid Baker(object g, ObjectAttributes attrib, Transform transform)
        {
            return Baker(LegoPod.Kernel.Server.ActiveRhinoDoc, g, attrib, transform);
        }

        private static Guid Baker(RhinoDoc doc, object g, ObjectAttributes attrib, Transform transform)
        {
            // The shared style's height is written back to the document's style table only when it
            // differs from the current FontSize.
            if (StyleM.TextHeight != FontSize)
            {
                StyleM.TextHeight = FontSize;
                doc.DimStyles.Modify(StyleM, StyleM.Index, true);
            }
            var objg = Guid.Empty;

            var bo = g as IGH_BakeAwareData;

            if (bo != null)
            {
                bo.BakeGeometry(doc, attrib, out objg);
            }

            // Moves the baked object into its grid cell; the returned id is the one that baking
            // gave.
            doc.Objects.Transform(objg, transform, true);

            return objg;
        }
    }
}
