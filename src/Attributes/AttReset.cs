namespace LegoPod.Attributes
{
    using System.Windows.Forms;
    using Grasshopper.GUI;
    using Grasshopper.GUI.Canvas;
    using Grasshopper.Kernel.Attributes;
    using LegoPod.Template_Components;

    /// <summary>
    /// Double-clicking the component body calls the owner's OnDoubleClick and then recomputes it.
    /// </summary>
    public class AttReset : GH_ComponentAttributes

    {
        private GH_Component_With_Reset Comp;
        public AttReset(GH_Component_With_Reset component) : base(component)
        {
            Comp = component;
        }
        /// <summary>Respond to MouseDown event.</summary>
        /// <param name="sender">Instance of GH_Canvas that wants to know who is responding.</param>
        /// <param name="e">GH_CanvasMouseEvent instance.</param>
        /// <returns>
        /// GH_ObjectResponse.Ignore when mouse activity took place outside of <b>Bounds</b>. 
        /// GH_ObjectResponse.Handled when mouse activity took place inside of <b>Bounds</b>.
        /// </returns>
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only the inner body box counts. Double-clicks elsewhere keep the default behaviour.
            if (m_innerBounds.Contains(e.CanvasLocation))
            {

                // OnDoubleClick runs before the solution is expired, so the new solution sees its
                // changes.
                Comp.OnDoubleClick();
                sender.Refresh();
                Comp.ExpireSolution(true);
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseDoubleClick(sender, e);
        }
    }
}
