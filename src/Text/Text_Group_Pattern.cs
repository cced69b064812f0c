/*
 * Input texts are grouped by the first substring the regular expression matches in each. The first
 * match's text is the key, so "A12" and "B12" under the pattern \d+ share the key "12". Texts
 * whose match is empty go to the Unmatched output. Each remaining group becomes its own branch
 * under the input's path, and the Keys tree holds one key per branch at the same path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using LegoPod.Kernel;
using LegoPod.Params;
using LegoPod.Template_Components;

namespace LegoPod.Text
{
    public class Text_Group_Pattern : LegoPod_Component
    {
        public Text_Group_Pattern()
            : base("Text-Group by Pattern", "TextG-RegX", "Groups text objects by their contents matched with RegEx patterns",
                  Kernel.Cats.Text) { }

        public override GH_Exposure Exposure { get { return Exposurium.TextExtera; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Text(), "Text", "T", "Text objects' ids to group", GH_ParamAccess.list);
            pManager.AddTextParameter("Pattern", "P", "RegEx Pattern for matching texts", GH_ParamAccess.item);
            pManager[1].Optional = true;
            ((Param_String)pManager[1]).PersistentData.Append(new GH_String(""));
            pManager.AddBooleanParameter("Ignore-Case", "C", "If true, letters' case would be ignored ", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Text(), "Matched", "M", "Matched Texts", GH_ParamAccess.tree);
            pManager.RegisterParam(new Param_Text(), "Unmatched", "U", "Unmatched Texts", GH_ParamAccess.list);
            pManager.Register_StringParam("Keys", "K", "Matched keys", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_Text> txts = new List<GH_Text>();
            DA.GetDataList(0, txts);
            string pattern = "";
            DA.GetData(1, ref pattern);

            GH_Path targetPath = DA.ParameterTargetPath(0);
            bool lower = false;
            DA.GetData(2, ref lower);
            RegexOptions regop = lower ? RegexOptions.IgnoreCase : RegexOptions.None;
            // The Ignore-Case toggle only switches the regex options; a pattern that is not valid
            // regex makes this constructor throw.
            Regex regpat = new Regex(pattern, regop);
            // Match returns only the first match, and its Value is empty when nothing matches. For
            // example, with \d+ the texts "A12", "B12", "C3" and "D" give the groups "12" (A12,
            // B12), "3" (C3) and "" (D).
            List<IGrouping<string, GH_Text>> grouped = txts.GroupBy(i => regpat.Match(i.Text).Value).ToList();
            // Zero-length matches land in this empty-key group too; Find returns null when every
            // text has a non-empty match, and Unmatched is then left unset.
            var unmatched = grouped.Find(i => (i.Key == ""));
            if (unmatched != null)
            {
                DA.SetDataList(1, unmatched);
                grouped.Remove(unmatched);
            }
            var result = new DataTree<GH_Text>();
            var keytree = new DataTree<string>();
            foreach (var item in grouped)
            {
                // BranchCount grows by one per key, so groups are numbered 0, 1, 2 in order of
                // first appearance: under target path {0} they go to {0;0}, {0;1} and so on.
                var path = targetPath.AppendElement(keytree.BranchCount);
                result.AddRange(item.ToList(), path);
                keytree.Add(item.Key, path);
            }
            DA.SetDataTree(0, result);
            DA.SetDataTree(2, keytree);
        }

        protected override Bitmap Icon { get { return Properties.Resources.TextRegEx; } }

        public override Guid ComponentGuid
        {
            get { return new Guid("{b09c19c8-d076-481a-a20a-922160ea4a58}"); }
        }
    }
}
