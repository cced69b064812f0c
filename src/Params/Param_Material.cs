using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Grasshopper.GUI;
using LegoPod.Kernel;
using LegoPod.Properties;
using Rhino;
using Rhino.Geometry;
using Rhino.FileIO;
using Rhino.Input;
using Rhino.Octree;
using Rhino.Render;

namespace LegoPod.Params
{
    /// <summary>
    /// Represents a rhino object material param.
    /// </summary>
    public class Param_Material : LegoPersistanceParam<MatGoo>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Param_Material"/> class.
        /// </summary>
        public Param_Material() : base("Represents a rhino object material") { }


        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{D40D2CD4-10D4-4087-B4ED-2E203DB153CF}"); }
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override Bitmap Icon => Resources.MatParam;

        #region UI methods
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendFlattenParameter(menu);
            Menu_AppendGraftParameter(menu);
            Menu_AppendSimplifyParameter(menu);
            Menu_AppendSeparator(menu);

            // The list is built from the active document each time the menu opens, so it shows
            // that document's current materials.
            var replace = Menu_AppendItem(menu, "Set single material").DropDown;
            foreach (var material in Rhino.RhinoDoc.ActiveDoc.Materials)
            {
                var item = Menu_AppendItem(replace, material.Name, MaterialClick);
                Bitmap bitmap;
                // The icon size goes through the UI scaling helper so it follows display scaling;
                // when no icon can be rendered, the item has no image.
                if (material.RenderMaterial.Icon(new Size(Global_Proc.UiAdjust(16), Global_Proc.UiAdjust(16)), out bitmap)) item.Image = bitmap;
                // The material id travels in the tag, and MaterialClick casts it back to a Guid.
                item.Tag = material.Id;
                // Scaling is off so the bitmap, already rendered at the adjusted size, is shown
                // without being resized.
                item.ImageScaling = ToolStripItemImageScaling.None;
            }
        }
        protected override void Menu_AppendPromptOne(ToolStripDropDown menu)
        {
            // no possible prompts. material isn't selectable by input.
        }
        protected override void Menu_AppendPromptMore(ToolStripDropDown menu)
        {
            // no possible prompts. material isn't selectable by input.
        }

        protected override bool Prompt_ManageCollection(GH_Structure<MatGoo> values)
        {
            return false;
        }

        private void MaterialClick(object sender, EventArgs e)
        {
            var item = sender as ToolStripItem;
            var g = new MatGoo((Guid)item.Tag);
            // The undo record comes before the data is replaced, so undo brings back the earlier
            // persistent data.
            RecordUndoEvent("Set material: " + item.Text);
            // Clearing first makes the chosen material the single persistent value, replacing any
            // tree that was there.
            PersistentData.Clear();
            PersistentData.Append(g);
            // Passing true recomputes at once so downstream components take up the new material.
            ExpireSolution(true);
        }
        /// <summary>
        /// Look up a single object on the most relevant Rhino object.
        /// </summary>
        /// <param name="value">Value returned by this operation.</param>
        /// <returns>A result code noting the return value and success or failure of this getter.</returns>
        protected override GH_GetterResult Prompt_Singular(ref MatGoo value)
        {
            // Materials cannot be picked in the viewport, so both prompts cancel, matching the
            // empty prompt menus above.
            return GH_GetterResult.cancel;
        }
        /// <summary>
        /// Look up objects on the most relevant Rhino object.
        /// </summary>
        /// <param name="values">Value returned by this operation.</param>
        /// <returns>A result code noting the return value and success or failure of this getter.</returns>
        protected override GH_GetterResult Prompt_Plural(ref List<MatGoo> values)
        {
            return GH_GetterResult.cancel;
        }
        #endregion
    }
}
