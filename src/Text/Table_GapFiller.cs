/*
 * Turns a tree of field names and a matching tree of values into a table. Each sorted distinct
 * field is a column, and each branch is a row. A branch's missing fields are left null, or
 * replaced by the gap-filler item if one is supplied. The table is then output three ways: as the
 * field list, as one branch per field, and as a combined tree of the field names followed by one
 * branch per row.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using LegoPod.Kernel;
using LegoPod.Template_Components;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LegoPod.Text
{
    public class Table_GapFiller : LegoPod_Component
    {
        public Table_GapFiller()
            : base(
            name: "Table GapFiller",
            nickname: "GapFiller",
            description: "fill relative data gaps with a default value",
            category: Cats.Text) { }

        public override GH_Exposure Exposure
        {
            get { return Exposurium.Table; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Fields", "F", "Items to be matching key", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Values", "V", "Values related to the keys", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Gap-Filler", "G", "Optional item to replace with all Nulls", GH_ParamAccess.item);
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Fields", "F", "Fields", GH_ParamAccess.list);
            pManager.AddTextParameter("Values", "V", "Values", GH_ParamAccess.tree);
            pManager.AddTextParameter("Data", "D", "Aggregated fields with values", GH_ParamAccess.tree);
        }

        // SolveInstance
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            // read input data
            GH_Structure<GH_String> fieldTree;
            DA.GetDataTree(0, out fieldTree);

            GH_Structure<IGH_Goo> valueTree;
            DA.GetDataTree(1, out valueTree);

            // Field names are collected from every branch before the shape checks run, so the
            // column order is the same sorted order for all rows.
            List<string> bank = fieldTree.Branches.SelectMany(b => b.Select(i => i.Value)).Distinct().ToList();
            bank.Sort();

            /// Just output a blank if it doesn't match criteria
            if (fieldTree.DataCount != valueTree.DataCount) return;
            // Together with the item count check above, this requires matching branch counts and
            // matching lengths in each branch. On a mismatch, the method returns without setting
            // any output.
            if (fieldTree.PathCount != valueTree.PathCount) return;
            if (!fieldTree.Branches.Select(i => i.Count).ToList().SequenceEqual(valueTree.Branches.Select(i => i.Count))) return;

            // For example, branches {b:1, a:2} and {c:3} give bank [a, b, c], row 0 [2, 1, null]
            // and row 1 [null, null, 3].
            var M = new IGH_Goo[fieldTree.PathCount, bank.Count];

            for (int j = 0; j < fieldTree.PathCount; j++)
            {
                // Every name is in bank, so IndexOf never returns -1. If a field repeats within a
                // branch, the later value overwrites the earlier one.
                var keys = fieldTree.Branches[j].Select(i => bank.IndexOf(i.Value)).ToList();
                var vals = valueTree.Branches[j];

                keys.Zip(vals, (k, v) => new KeyValuePair<int, IGH_Goo>(k, v)).ToList()
                    .ForEach(i => M[j, i.Key] = i.Value);
            }

            // fill all gaps with default value
            IGH_Goo GapItem = null;
            // When the optional input is empty, GetData returns false and the gaps stay null.
            if (DA.GetData(2, ref GapItem))
            {
                for (int j = 0; j < fieldTree.PathCount; j++)
                {
                    for (int k = 0; k < bank.Count; k++)
                    {
                        if (M[j, k] == null) M.SetValue(GapItem, j, k);
                    }
                }
            }

            DA.SetDataList(0, bank);

            // Transpose text matrix
            var S = new GH_Structure<IGH_Goo>();
            var V = new GH_Structure<IGH_Goo>();
            // The field names go in first. Row k's values then go to path k+1, one per column in
            // sorted order.
            V.AppendRange(bank.Select(i => new GH_String(i)));
            for (int j = 0; j < bank.Count; j++)
            {
                var line = new List<IGH_Goo>();
                for (int k = 0; k < fieldTree.PathCount; k++)
                {
                    var i = M[k, j];
                    line.Add(i);

                    V.Append(i, new GH_Path(k + 1));
                }
                // Branch j holds column j, which is the value of field bank[j] in each row.
                S.AppendRange(line, new GH_Path(j));
            }

            DA.SetDataTree(1, S);
            DA.SetDataTree(2, V);
        }

        protected override Bitmap Icon
        {
            get { return LegoPod.Properties.Resources.Table_GapFiller; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("7c6371e0-18e4-441b-a36d-e09d53d514a5"); }
        }

    }
}
