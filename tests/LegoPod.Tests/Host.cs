// Runs the plug-in's components as a Grasshopper user does, on the host stand-ins in stubs/.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using LegoPod.Attributes;
using Rhino;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LegoPod.Tests
{
    public static class Host
    {
        /// <summary>The plug-in is loaded once, as Grasshopper loads it.</summary>
        static Host() => new LegoPodPriority().PriorityLoad();

        /// <summary>A new Rhino document, made active.</summary>
        public static RhinoDoc NewRhino() => RhinoDoc.CreateActive();

        /// <summary>The objects placed in a new Grasshopper document, in this order.</summary>
        public static GH_Document Place(params IGH_DocumentObject[] objects)
        {
            var doc = new GH_Document();
            foreach (var o in objects) doc.AddObject(o, false);
            return doc;
        }

        /// <summary>Sets an input's persistent data.</summary>
        public static void Feed(this IGH_Component c, int input, params object[] values) => SetData(c.Params.Input[input], values);

        public static void SetData(IGH_Param p, params object[] values) =>
            p.GetType().GetMethod("SetPersistentData", new[] { typeof(object[]) }).Invoke(p, new object[] { values });

        public static void Solve(this GH_Document doc) => doc.NewSolution(false);

        /// <summary>All items of an output, in path order.</summary>
        public static List<IGH_Goo> Out(this IGH_Component c, int output) => c.Params.Output[output].VolatileData.AllData(false).ToList();

        public static List<string> OutText(this IGH_Component c, int output) => c.Out(output).Select(i => i?.ToString()).ToList();

        static GH_Canvas Canvas(IGH_DocumentObject o) => new GH_Canvas { Document = o.OnPingDocument() };

        static PointF Centre(RectangleF r) => new PointF(r.X + r.Width / 2, r.Y + r.Height / 2);

        /// <summary>Presses and releases the button strip of an AttButt component.</summary>
        public static void PressButton(IGH_Component c)
        {
            var att = (AttButt)c.Attributes;
            att.PerformLayout();
            var canvas = Canvas(c);
            var at = Centre(att.ButtonBounds);
            att.RespondToMouseDown(canvas, new GH_CanvasMouseEvent(MouseButtons.Left, at));
            att.RespondToMouseUp(canvas, new GH_CanvasMouseEvent(MouseButtons.Left, at));
        }

        /// <summary>Double-clicks the component body.</summary>
        public static void DoubleClick(IGH_Component c)
        {
            var att = (GH_ComponentAttributes)c.Attributes;
            att.PerformLayout();
            att.RespondToMouseDoubleClick(Canvas(c), new GH_CanvasMouseEvent(MouseButtons.Left, Centre(att.InnerBounds), 2));
        }

        /// <summary>Clicks the context-menu item with this caption.</summary>
        public static void ClickMenu(IGH_DocumentObject o, string caption)
        {
            var menu = ((GH_DocumentObject)o).BuildContextMenu();
            var item = Items(menu.Items).First(i => i.Text == caption);
            item.PerformClick();
        }

        public static IEnumerable<ToolStripItem> Items(ToolStripItemCollection items) =>
            items.Cast<ToolStripItem>().SelectMany(i => new[] { i }.Concat(i is ToolStripMenuItem m ? Items(m.DropDownItems) : Enumerable.Empty<ToolStripItem>()));
    }
}
