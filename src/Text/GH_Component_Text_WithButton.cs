/*
 * Base for text-making components with a button: TextOptions is an empty marker interface, and the
 * abstract class stores the constructor's button caption in ButName and places every subclass in
 * the primary Text exposure tier.
 */
using System.Windows.Forms;

using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;

using LegoPod.Template_Components;
using LegoPod.Kernel;

namespace LegoPod.Text
{
    /// <summary>
    /// Marks the components that make texts.
    /// </summary>
    public interface TextOptions { }

    public abstract class GH_Component_Text_WithButton : GH_Component_With_Button, TextOptions
    {
        public GH_Component_Text_WithButton(string name, string nickname, string des, string butname, Cats c)
            : base(name, nickname, des, c)
        {
            ButName = butname;
        }

        public override GH_Exposure Exposure
        {
            get { return Exposurium.Text; }
        }
    }
}
