/*
 * Grasshopper parameter storing hatch patterns chosen from the active Rhino document, either by
 * typing an index or by picking from a context-menu list. Each time the menu opens, its labels are
 * rebuilt from the document's pattern table. The clicked label's position in that list becomes the
 * stored pattern index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using LegoPod.Kernel;
using LegoPod.Properties;
using Rhino.Commands;
using Rhino.Input;

namespace LegoPod.Params
{
    public sealed class Param_Hatch_Pattern : LegoPersistanceParam<Pattern_Goo>
    {
        public override Guid ComponentGuid
            => new Guid("{617AB3B0-7809-4122-B56A-A07135900863}");
        protected override Bitmap Icon => Resources.HatchPatternParam;

        #region CLASS_PROPERTIES
        /// <summary>
        /// Filled by AppendAdditionalMenuItems; SelectPattern depends on it matching the labels
        /// currently shown.
        /// </summary>
        private List<string> PatternList = new List<string>();

        public Param_Hatch_Pattern() 
            : base("Represents Hatch Pattern") { }
        #endregion

        protected override GH_GetterResult Prompt_Singular(ref Pattern_Goo value)
        {
            int i = 0;
            // A cancelled prompt keeps the data; Enter alone takes index 0, and an out-of-range
            // index surfaces as an error message.
            if (RhinoGet.GetInteger("Type the index of the pattern:",true, ref i) == Result.Cancel)
                return GH_GetterResult.cancel;
            try
            {
                value = new Pattern_Goo(Server.ActiveRhinoDoc.HatchPatterns[i]);
                return GH_GetterResult.success;
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                return GH_GetterResult.cancel;
            }
        }

        /// <summary>
        /// Entering several patterns at once is not supported; this always cancels.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<Pattern_Goo> values)
        {
            return GH_GetterResult.cancel;
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            // Menu labels are "NN: Name" with a two-digit index; SelectPattern finds the clicked label in
            // this list to recover the index.
            PatternList = Server.ActiveRhinoDoc.HatchPatterns.Select((u, i) => i.ToString("00") + ": " +u.Name).ToList();
            foreach (var s in PatternList) Menu_AppendItem(menu, s, SelectPattern);
            Menu_AppendSeparator(menu);
            base.AppendAdditionalMenuItems(menu);
        }
        
        private void SelectPattern(object sender, EventArgs e)
        {
            // The undo record is taken before the persistent data changes.
            RecordUndoEvent("changePattern");
            // Labels are built in table order, so a label's list position equals its pattern
            // index.
            var index = PatternList.IndexOf(sender.ToString());
            // Replaces any stored patterns with the single chosen one, then recomputes the
            // solution.
            PersistentData.Clear();
            PersistentData.Append(new Pattern_Goo(index));
            ExpireSolution(true);
        }


    }
}
