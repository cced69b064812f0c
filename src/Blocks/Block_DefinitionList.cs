/*
 * Outputs the document's block definitions, optionally narrowed by a regular expression on their
 * names. The list is cached in a field and refreshed from BlockDefGoo.ActiveDefinitionsGoo only in
 * BeforeSolveInstance while Activate is set, so other solutions reuse the last snapshot.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using LegoPod.Template_Components;
using LegoPod.Params;
using Rhino;
using LegoPod.Kernel;
using System.Text.RegularExpressions;
using Grasshopper.Kernel.Parameters;
using LegoPod.Text;
namespace LegoPod.Blocks
{
    public class Block_DefinitionList : GH_Component_With_Button
    {
        public Block_DefinitionList()
            : base("Block List", "BlockList", "Retrieves the list of the instance definitions in the current document", "REFRESH", Cats.Blocks)
        { }

        public override GH_Exposure Exposure
        { get { return Exposurium.BlockTools; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Pattern (Optional)", "S", "Optional string pattern to filter instances not matching the pattern (Regex)", GH_ParamAccess.item);
            pManager[0].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Block_Definition(), "Definitions", "D", "Block Definition List", GH_ParamAccess.list);
        }

        /// <summary>
        /// Starts empty, so the output stays empty until the first refresh fills it.
        /// </summary>
        List<BlockDefGoo> defs = new List<BlockDefGoo>();
        protected override void BeforeSolveInstance()
        {
            if (!Activate) return;
            defs = BlockDefGoo.ActiveDefinitionsGoo;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string pattern = "";
            if (!DA.GetData(0, ref pattern)) { DA.SetDataList(0, defs); return; }
            // IgnoreCase lets "^wall" match "Wall_01". IgnorePatternWhitespace drops unescaped
            // spaces and treats # as the start of a comment, so "door 1" matches "door1" but not
            // "door 1". An invalid pattern throws from this constructor.
            Regex r = new Regex(pattern,RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
            DA.SetDataList(0, defs.Where(i => r.IsMatch(i.Name)));
        }

        protected override Bitmap Icon
        { get { return Properties.Resources.Block_List; } }

        public override Guid ComponentGuid
        { get { return new Guid("{2afd1473-67e9-4a6f-93aa-05a78133a71b}"); } }
    }
}
