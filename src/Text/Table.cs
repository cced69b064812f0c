/*
 * Builds a text table in Rhino from a Grasshopper data tree: heading and value texts, separator
 * lines and a bounding rectangle on an input plane. On the first iteration the tree's paths are
 * grouped by parent path, and each iteration lays out the group at its own index as one table,
 * with branches as columns or, when flipped with headings, as rows. Layout is worked out in local
 * XY coordinates and then mapped onto the plane. Texts, lines and frames from every iteration are
 * collected for baking. The last group's cells are kept as string rows for the clipboard, which
 * can be filled after the solve.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using LegoPod.Kernel;
using LegoPod.Params;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;


namespace LegoPod.Text
{
    public class Table : LegoPod.Template_Components.GH_Component_With_Reset
    {
        const string LEFTTORIGHT = "Left-To-Right";
        const string FLIP = "Flip Table";
        const string ANSIREVISE = "Revise Ansi-Code";
        const string AUTOCLIP = "Auto-Copy";
        const string INCLUDEHEADERS = "Include Headers";

        /// <summary>
        /// Read once on iteration 0 and reused by later iterations, which look up their branches in
        /// it by path.
        /// </summary>
        GH_Structure<GH_String> dataTree;
        /// <summary>
        /// Texts, lines and frames from every iteration of one solve, reset in BeforeSolveInstance;
        /// the BakeGeometry overloads bake these rather than the outputs.
        /// </summary>
        List<GH_Text> ALL_TEXT;
        List<Line> ALL_LINES;
        List<Rectangle3d> ALL_FRAMES;

        /// <summary>
        /// toggleHandler finds the clicked item's index in this array and acts on index 2 (the
        /// Ansi-Code option); the other toggles are not listed here and give -1.
        /// </summary>
        readonly string[] tableOptions = { LEFTTORIGHT, FLIP, ANSIREVISE };


        /// <summary>
        /// Set per iteration in SolveInstance; the lambdas from AlignerFor and measureHeight read
        /// these fields when they run, not when they are made.
        /// </summary>
        double x_margin;
        double y_margin;


        public Table() : base("Create Table", "Table", "Creates a table of data", Kernel.Cats.Text)
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane", "P", "Table location", GH_ParamAccess.item);
            pManager.AddTextParameter("Headings", "H", "Table Headings", GH_ParamAccess.list);
            pManager.AddTextParameter("Data", "D", "Datatree to put into a table", GH_ParamAccess.tree);
            pManager.AddTextParameter("Header-Style", "HS", "TextStyle for Headers", GH_ParamAccess.item);
            pManager.AddTextParameter("Data-Style", "DS", "TextStyle for values", GH_ParamAccess.item);
            pManager.AddNumberParameter("X-Margin", "X", "", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Y-Margin", "Y", "", GH_ParamAccess.item, 1.0);

            // Headings and both style inputs may be left empty; each empty case has its own branch
            // in SolveInstance.
            foreach (int i in new int[] { 1, 3, 4 }) pManager[i].Optional = true;
        }

        public override GH_Exposure Exposure
        {
            get { return Exposurium.Table; }
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The two outputs share a name: index 0 gets the heading texts and index 1 the value
            // texts.
            pManager.RegisterParam(new Param_Text(), "Text", "T", "Texts", GH_ParamAccess.list);
            pManager.RegisterParam(new Param_Text(), "Text", "T", "Texts", GH_ParamAccess.list);
            pManager.Register_RectangleParam("Bound", "R", "", GH_ParamAccess.item);
            // Output "H" gets the horizontal row lines and "V" the vertical column lines, as set
            // at the end of SolveInstance.
            pManager.AddLineParameter("H", "", "", GH_ParamAccess.list);
            pManager.AddLineParameter("V", "", "", GH_ParamAccess.list);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            Menu_AppendItem(menu, LEFTTORIGHT, toggleHandler, true, GetValue(LEFTTORIGHT, false));
            Menu_AppendItem(menu, FLIP, toggleHandler, true, GetValue(FLIP, false));
            Menu_AppendItem(menu, ANSIREVISE, toggleHandler, true, GetValue(ANSIREVISE, false));
            Menu_AppendSeparator(menu);

            // The one-off copy item is enabled only while auto-copy is off, since auto-copy
            // already fills the clipboard after every solve.
            bool copy_checked = GetValue(AUTOCLIP, false);
            Menu_AppendItem(menu, "Copy Data To Clipboard", copyHandler, !copy_checked, false);
            Menu_AppendItem(menu, AUTOCLIP, toggleHandler, true, copy_checked).ToolTipText = "Copy data in clipboard by each iteration";
            Menu_AppendItem(menu, INCLUDEHEADERS, toggleHandler, true, GetValue(INCLUDEHEADERS, false));
        }

        private void copyHandler(object sender, EventArgs e)
        {
            CaptureData();
        }

        void CaptureData()
        {
            // Each inner list becomes one tab-separated line and the lines are joined with
            // newlines, so the text pastes as a grid into spreadsheet-like programs.
            Clipboard.SetText(string.Join("\n", U_Data.Select(i => string.Join("\t", i))));
        }

        void toggleHandler(object sender, EventArgs e)

        {
            // The menu item's text is used as the stored value's key, so it must match one of the
            // option constants.
            var trig = sender.ToString();
            var ind = tableOptions.ToList().IndexOf(trig);
            RecordUndoEvent("menu_change");
            // Inverts the stored flag; an option that was never set counts as false and becomes
            // true on its first click.
            var cst = !GetValue(trig, false);
            SetValue(trig, cst);

            // Only the Ansi-Code option also switches the text gate, at once, to the new flag.
            if (ind == 2) GH_Text.ActivateUTFGate(cst);

            ExpireSolution(true);
        }

        protected override void BeforeSolveInstance()
        {
            // Clears per-solve state so iteration 0 regroups the tree and baking holds only this
            // solve's geometry.
            dataTree = null;
            bank.Clear();
            ALL_FRAMES = new List<Rectangle3d>();
            ALL_LINES = new List<Line>();
            ALL_TEXT = new List<GH_Text>();
        }
        /// <summary>
        /// One inner list of paths per table; its position in this list is the iteration that draws
        /// it.
        /// </summary>
        List<List<GH_Path>> bank = new List<List<GH_Path>>();

        /// <summary>
        /// Rows of cell strings for the clipboard, replaced on each iteration, so it holds the last
        /// group that was drawn.
        /// </summary>
        List<List<string>> U_Data = new List<List<string>>();
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            int current_iteration = DA.Iteration;
            if (current_iteration == 0)
            {
                DA.GetDataTree(2, out dataTree);
                // Paths are grouped by their parent path when the first path has more than one
                // index. For example {0;0}, {0;1}, {1;0} give groups [{0;0},{0;1}] and [{1;0}],
                // two tables. With single-index paths every branch falls into one group.
                bank = (dataTree.Paths.First().Length > 1 ?
                    dataTree.Paths.GroupBy(i => i.CullElement().GetHashCode()) :
                    dataTree.Paths.GroupBy(i => new GH_Path(0).GetHashCode())
                    ).Select(i => i.ToList()).ToList();
            }
            // Iterations past the number of groups set no outputs.
            if (current_iteration > bank.Count - 1) return;

            // Each inner list is one branch of the group; in the default layout a branch is one
            // column, and in the flipped layout it is one row.
            // A null item (a gap) is an empty cell.
            var dumDat = bank[current_iteration].Select(p => dataTree.EnsurePath(p).Select(i => i?.Value ?? "").ToList()).ToList();

            Plane P = Plane.Unset;
            DA.GetData(0, ref P);

            // Geometry below is built in world XY with the table's top-left corner at the origin,
            // with rows running down negative Y, then moved onto P by this transform.
            Transform xform = Rhino.Geometry.Transform.PlaneToPlane(Plane.WorldXY, P);

            var H = new List<string>();
            var hasHeadings = DA.GetDataList(1, H);
            // A null heading list marks "no headings" for the later null-conditional calls.
            if (!hasHeadings) H = null;

            string H_sty = "";
            string V_sty = "";
            var H_boolean = DA.GetData(3, ref H_sty);
            var V_boolean = DA.GetData(4, ref V_sty);

            DimensionStyle headingStyle;
            DimensionStyle valuesStyle;

            // With no style names the first style in the table serves for both; with only one
            // name, that style serves for headings and values alike.
            if (V_boolean == false && H_boolean == false)
            {
                valuesStyle = headingStyle = GH_Text.GetStyleTable().First();
            }
            else if (V_boolean && H_boolean)
            {
                headingStyle = GH_Text.GetStyleByName(H_sty);
                valuesStyle = GH_Text.GetStyleByName(V_sty);
            }
            else
            {
                DimensionStyle s = (V_boolean ? GH_Text.GetStyleByName(V_sty) : GH_Text.GetStyleByName(H_sty));
                valuesStyle = headingStyle = s;
            }




            // Reset before each read so that an unread margin does not keep the value left by the
            // previous iteration.
            x_margin = 1.0;
            y_margin = 1.0;
            DA.GetData(5, ref x_margin);
            DA.GetData(6, ref y_margin);

            var LH = H?.Select(i => new GH_Text(i, headingStyle)).ToList();
            var replicaTextbank = dumDat.Select(i => i.Select(u => new GH_Text(u, valuesStyle)).ToList()).ToList();

            List<GH_Text> text_headers = new List<GH_Text>();
            List<GH_Text> text_values = new List<GH_Text>();
            List<Line> columnLines = new List<Line>();
            List<Line> rowLines = new List<Line>();
            Rectangle3d BoundRect = Rectangle3d.Unset;


            // The aligners map a column start and width to the text's x anchor from each style's
            // horizontal alignment.
            Func<double, double, double> X_Xaligner = AlignerFor(headingStyle);
            Func<double, double, double> X_Daligner = AlignerFor(valuesStyle);

            var ftable = GetValue(FLIP, false);

            if (hasHeadings && ftable)
            {
                // One height serves every row, sized to the taller of the two styles plus a margin
                // above and below.
                double rowHeight = Math.Max(headingStyle.TextHeight, valuesStyle.TextHeight) + y_margin * 2;
                // In the flipped layout the first column holds the headings and every later column
                // is sized by its widest value across all rows; the longest branch gives the
                // column count, and a shorter branch leaves its last cells empty.
                var X_Nodes = new List<double>() { LH.Max(i => i.Width()) + 2 * x_margin };

                for (int i = 0; i < replicaTextbank.Max(u => u.Count); i++) X_Nodes.Add(replicaTextbank.Max(u => i < u.Count ? u[i].Width() : 0) + 2 * x_margin);

                int rows = LH.Count;
                // Width is the sum of all column widths; the negative height makes the rectangle
                // reach down from the plane origin, one row per heading.
                BoundRect = new Rectangle3d(P, X_Nodes.Sum(), -rows * rowHeight);

                var gx = BoundRect.Width;
                var gy = BoundRect.Height;
                double node = 0;
                List<double> x_nodes = new List<double>();
                // Each step adds a column's width to the running position, giving the right edge
                // of every column but the last, which is the rectangle's own edge; the same
                // positions are kept in x_nodes.
                columnLines = X_Nodes.Take(X_Nodes.Count - 1).Select(d =>
                 {
                     node += d;
                     x_nodes.Add(node);
                     var ln = new Rhino.Geometry.Line(node, 0, 0, node, gy, 0);
                     ln.Transform(xform);
                     return ln;
                 }
                ).ToList();


                // One line between each pair of adjacent rows, so rows minus one lines; the outer
                // edges come from the rectangle.
                for (int i = 0; i < rows - 1; i++)
                {
                    var ny = -(i + 1) * rowHeight;
                    var ln = new Rhino.Geometry.Line(0, ny, 0, gx, ny, 0);
                    ln.Transform(xform);
                    rowLines.Add(ln);
                }


                //Text guts
                var halfLen = measureHeight(headingStyle);


                // Values are anchored at the row top plus a margin, the row bottom minus a margin,
                // or the row's middle, following the value style's vertical alignment.
                var forRows = valuesStyle.TextVerticalAlignment == TextVerticalAlignment.Top ? y_margin :
                     (valuesStyle.TextVerticalAlignment == TextVerticalAlignment.Bottom ? rowHeight - y_margin : rowHeight / 2.0);


                // With 0 in front, x_nodes holds the start of every column and lines up one-to-one
                // with the widths in X_Nodes.
                x_nodes.Insert(0, 0);

                var COL_Xaligned = x_nodes.Zip(X_Nodes, (nod, ww) => X_Daligner(nod, ww)).ToList();

                // The heading column is dropped, so index u of COL_Xaligned is value column u.
                COL_Xaligned.RemoveAt(0);


                // Headings all sit in the first column, so their x anchor is the same for every
                // row.
                var X_const = X_Xaligner(0, X_Nodes[0]);


                for (int i = 0; i < LH.Count; i++)
                {
                    // Heading i is placed measureHeight below the top of row i.
                    var cntrlY = -i * rowHeight - halfLen;

                    var txt_H = LH[i];
                    var plane = Plane.WorldXY;
                    plane.Origin = new Point3d(X_const, cntrlY, 0);
                    plane.Transform(xform);
                    txt_H.Value.Plane = plane;
                    text_headers?.Add(txt_H);

                    var valueY = -i * rowHeight - forRows;
                    for (int u = 0; u < X_Nodes.Count - 1; u++)
                    {
                        var align_x = COL_Xaligned[u];

                        // Row i of the values comes from branch i; a heading without a branch, or
                        // a branch shorter than the columns, leaves its cells empty.
                        if (i >= replicaTextbank.Count || u >= replicaTextbank[i].Count) break;
                        var txt_V = replicaTextbank[i][u];
                        plane = Plane.WorldXY;
                        plane.Origin = new Point3d(align_x, valueY, 0);
                        plane.Transform(xform);
                        txt_V.Value.Plane = plane;
                        text_values.Add(txt_V);
                    }
                }
            }
            else
            {
                // The option reverses the order of headings and branches for the drawn table only;
                // dumDat, and so the clipboard text, keeps the tree's order.
                if (GetValue(LEFTTORIGHT, false))
                {
                    LH?.Reverse();
                    replicaTextbank.Reverse();
                }

                // Height of the heading row, or zero when there are no headings, so the value rows
                // then start at the top edge.
                var HTI = hasHeadings ? headingStyle.TextHeight + y_margin * 2 : 0;
                var RH = valuesStyle.TextHeight + y_margin * 2;

                // With headings, each column is as wide as the wider of its heading and widest
                // value; a branch beyond the headings has only its values. Without headings, only
                // the values count.
                var Cwidths = hasHeadings ? replicaTextbank
                    .Select((v, c) => Math.Max(c < LH.Count ? LH[c].Width() : 0, v.Max(i => i.Width()))
                    + x_margin * 2).ToList()
                    : replicaTextbank.Select(u => u.Max(i => i.Width() + 2 * x_margin)).ToList();

                // The row count comes from the longest branch; a shorter branch leaves its last
                // cells empty.
                var colLenTots = replicaTextbank.Max(b => b.Count) + 1;

                // Example: longest branch 3, row height 4, heading row 5 gives a height of -(3 *
                // 4) - 5 = -17.
                BoundRect = new Rectangle3d(P, Cwidths.Sum(), -(colLenTots - 1) * RH - HTI);

                var gx = BoundRect.Width;
                var gy = BoundRect.Height;


                double colX = 0;
                var Xconstants = new List<double>();
                var RowAlign = new List<double>();



                // For each column, the heading and value x anchors come from its start and width
                // before the start moves on, and a line is drawn at its right edge.
                foreach (var item in Cwidths)
                {
                    Xconstants.Add(X_Xaligner(colX, item));
                    RowAlign.Add(X_Daligner(colX, item));

                    colX += item;
                    var ln = new Rhino.Geometry.Line(colX, 0, 0, colX, gy, 0);
                    ln.Transform(xform);
                    columnLines.Add(ln);
                }

                // The last column's right edge is the rectangle's edge, so that line is dropped.
                columnLines.RemoveAt(columnLines.Count - 1);

                var ydist = 0.0;
                // One line at the top of each value row except the last: at -HTI, -HTI - RH, and
                // so on, so with headings the first one divides the headings from the values.
                for (int i = 0; i < colLenTots - 1; i++)
                {
                    ydist = -i * RH - HTI;
                    var ln = new Rhino.Geometry.Line(0, ydist, 0, gx, ydist, 0);
                    ln.Transform(xform);
                    rowLines.Add(ln);
                }

                // The enumerator is advanced once for each heading; there are as many alignments
                // as widths, so extra headings beyond the columns are left out.
                var xconsta = Xconstants.GetEnumerator();
                // Headings sit measureHeight below the top edge, inside the heading row.
                var halfLen = measureHeight(headingStyle);
                LH?.ForEach(t =>
                {
                    if (!xconsta.MoveNext()) return;
                    var plane = Plane.WorldXY;
                    plane.Origin = new Point3d(xconsta.Current, -halfLen, 0);
                    plane.Transform(xform);
                    t.Value.Plane = plane;
                    text_headers.Add(t);
                }
                );

                halfLen = measureHeight(valuesStyle);

                // Example: RH 4, HTI 5 and halfLen 3 put row 0 at -8 and row 1 at -12; the list
                // has one entry more than the longest branch needs.
                var rowHeights = Enumerable.Range(0, colLenTots)
                    .Select(i => -(i * RH + HTI + halfLen)).ToList();

                // Branch i is drawn as column i, its item u going in row u.
                for (int i = 0; i < replicaTextbank.Count; i++)
                {
                    var ux = RowAlign[i];
                    var currentBin = replicaTextbank[i];
                    for (int u = 0; u < currentBin.Count; u++)
                    {
                        var rowY = rowHeights[u];
                        var T = currentBin[u];
                        var plane = Plane.WorldXY;
                        plane.Origin = new Point3d(ux, rowY, 0);
                        plane.Transform(xform);
                        T.Value.Plane = plane;
                        text_values.Add(T);
                    }
                }
            }

            // Only this iteration's table goes to the outputs; the ALL_ lists below collect it for
            // baking.
            DA.SetDataList(0, text_headers);
            DA.SetDataList(1, text_values);
            DA.SetData(2, BoundRect);
            DA.SetDataList(3, rowLines);
            DA.SetDataList(4, columnLines);

            ALL_FRAMES.Add(BoundRect);
            ALL_LINES.AddRange(rowLines);
            ALL_LINES.AddRange(columnLines);
            ALL_TEXT.AddRange(text_headers);
            ALL_TEXT.AddRange(text_values);

            // Headings are prepended only for the clipboard text, after the geometry has been
            // built; a branch without a heading gets an empty one, and extra headings are left out.
            if (GetValue(INCLUDEHEADERS, false) && H != null)
                for (int i =0; i< dumDat.Count; i++) dumDat[i].Insert(0, i < H.Count ? H[i] : "");
           

            if (ftable)
            {
                // In the flipped layout each branch is already a row, so the rows are copied as
                // they are.
                U_Data = dumDat.Select(i => i.ToList()).ToList();
            }
            else
            {
                U_Data = new List<List<string>>();
                // Otherwise branches are columns and are transposed into rows, using the longest
                // branch's length as the row count; a shorter branch gives empty cells.
                int eachHeaderCount = dumDat.Max(u => u.Count);
                for (int header_i = 0; header_i < eachHeaderCount; header_i++)
                { U_Data.Add(dumDat.Select(u => header_i < u.Count ? u[header_i] : "").ToList()); }
            }

        }

        /// <summary>
        /// Copying after the solve has finished puts the last drawn group's rows on the clipboard,
        /// once per solve.
        /// </summary>
        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();
            if (GetValue(AUTOCLIP, false)) CaptureData();
        }

        /// <summary>
        /// Gives the distance from a row's top down to the text anchor. Example with height 2 and
        /// margin 1: Top gives 1, Middle 2, and Bottom or any other alignment 3.
        /// </summary>
        double measureHeight(DimensionStyle stl)
        {
            switch (stl.TextVerticalAlignment)
            {
                case TextVerticalAlignment.Top:
                    return y_margin;
                case TextVerticalAlignment.Middle:
                    return stl.TextHeight / 2.0 + y_margin;
                default: return y_margin + stl.TextHeight;
            }
        }

        /// <summary>
        /// Bakes with the shared default attributes; the overload below takes the caller's
        /// attributes. Texts come first, then frames, then lines, and each new object's id is added
        /// to r.
        /// </summary>
        public override void BakeGeometry(Rhino.RhinoDoc doc, List<Guid> r)
        {
            var att = GH_Attribute.BaseAtt;
            r.AddRange(ALL_TEXT.Select(i => {
                Guid ID;
                i.BakeGeometry(doc, att, out ID);
                return ID; }));

            r.AddRange(ALL_FRAMES.Select(i => doc.Objects.AddRectangle(i, att)));
            r.AddRange(ALL_LINES.Select(i => doc.Objects.AddLine(i, att)));

        }

        public override void BakeGeometry(Rhino.RhinoDoc doc,ObjectAttributes att, List<Guid> r)
        {
            r.AddRange(ALL_TEXT.Select(i => {
                Guid ID;
                i.BakeGeometry(doc, att, out ID);
                return ID;
            }));

            r.AddRange(ALL_FRAMES.Select(i => doc.Objects.AddRectangle(i, att)));
            r.AddRange(ALL_LINES.Select(i => doc.Objects.AddLine(i, att)));
        }

        /// <summary>
        /// The returned function takes a column's start c and width d. Example with margin 1, c =
        /// 10, d = 6: Left gives 11, Right 15 and Center or any other alignment 13.
        /// </summary>
        Func<double, double, double> AlignerFor(DimensionStyle stl)
        {
            switch (stl.TextHorizontalAlignment)
            {
                case TextHorizontalAlignment.Left:
                    return (c, d) => c + x_margin;
                case TextHorizontalAlignment.Right:
                    return (c, d) => c + d - x_margin;
                default:
                    return (c, d) => c + d / 2.0;
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return LegoPod.Properties.Resources.Table_Create; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{ade7fd21-8d0f-4caf-8722-b142ff73c134}"); }
        }
        /// <summary>
        /// Sets the text gate from the stored Ansi-Code option, then hands the active document's
        /// dimension style names to AddValuList for the two style inputs.
        /// </summary>
        public override void OnDoubleClick()
        {
            GH_Text.ActivateUTFGate(GetValue(ANSIREVISE, false));
            var styleNames = Server.ActiveRhinoDoc.DimStyles.Select(i => i.Name);
            AddValuList(3, styleNames);
            AddValuList(4, styleNames);
        }
    }
}
