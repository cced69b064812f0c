/*
 * Draws a clickable capsule button above a Grasshopper component and recomputes the component when
 * it is clicked. Layout grows the bounds upward to make room, Render draws the body at its
 * original size plus the capsule, and the mouse handlers set Pushed on a left press inside the
 * button and expire the solution on release.
 */
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using LegoPod.Template_Components;

namespace LegoPod.Attributes
{
    public  class AttButt : AttReset
    {
        private readonly int loffset = 5;
        private readonly int buttonHeight = 22;
        private RectangleF bound_base;
        private RectangleF bound_this;
        private GH_Component_With_Button Comp;

        public AttButt(GH_Component_With_Button owner) : base(owner)
        {
            Comp = owner;
        }

        public  Rectangle ButtonBounds;

        /// <summary>Piece of magic to position the pretty capsule.</summary>
        protected override void Layout()
        {
            base.Layout();
            // Example: body Bounds Y=100, Height=60 with a=27 give extended bounds Y=73, Height=87
            // and ButtonBounds Y=73, Height=22, leaving a 5 pixel gap above the body.
            int a = buttonHeight + loffset;
            bound_base = Bounds;
            bound_this = bound_base;
            bound_this.Height = bound_base.Height + a;
            bound_this.Y -= a;
            ButtonBounds = Rectangle.Round(bound_this);
            ButtonBounds.Height = buttonHeight;
            ButtonBounds.Y = (int) bound_base.Top - a;
            Bounds = bound_this;
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left && ButtonBounds.Contains(new Point((int) e.CanvasX, (int) e.CanvasY)))
            {
                Pushed = true;
                sender.Refresh();
                // Capture sends the following mouse-up to this object even if it is released
                // outside the button.
                return (GH_ObjectResponse.Capture);
            }
            return base.RespondToMouseDown(sender, e);
        }

        /// <summary>Be sure to flip the switch when mouse is released.</summary>
        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (!Pushed)
                return base.RespondToMouseUp(sender, e);

            // Any release while pushed recomputes, wherever the pointer is.
            Owner.ExpireSolution(true);
            Pushed = false;
            sender.Refresh();
            return GH_ObjectResponse.Release;
        }

        public bool Pushed { get; private set; }
        /// <summary>Draws additional components.</summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // The unextended rectangle is restored only while the base draws, so the body is not
            // stretched over the button strip.
            Bounds = bound_base;
            base.Render(canvas, graphics, channel);
            Bounds = bound_this;
            if (channel == GH_CanvasChannel.Wires)
            {
                // The caption is "...Live" while the component is live, otherwise ButName; the
                // last argument drops from 3 to 0 while pushed or live.
                GH_Capsule button = GH_Capsule.CreateTextCapsule(ButtonBounds, ButtonBounds, GH_Palette.Black,
                    Comp.Live ? "...Live" : Comp.ButName, 3, Pushed||Comp.Live ? 0 : 3);
                button.Render(graphics, Selected, Owner.Locked, false);
                button.Dispose();
                AttMethods.Addresetdisplay(this, channel);
            }
        }

        internal class AttMethods
        {
            public static void Addresetdisplay(GH_ComponentAttributes att, GH_CanvasChannel channel)
            {
                if (channel != GH_CanvasChannel.Wires)
                    return;
                PointF pivot = att.Pivot;
                pivot.Y += 7f;
            }
        }
    }
}
