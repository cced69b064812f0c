/*
 * Draws a Param_SpecialColors parameter as a fixed 100 by 70 capsule holding three radio rows, By
 * Layer, By Parent and By Mat/Def, with only an output grip. Layout computes each row's click
 * square, circle and label box. Render draws these and fills the circle of the row given by
 * Owner.mod. A click on a row's square records an undo, sets mod and expires the solution.
 */
using System;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using LegoPod.Attributes;
using LegoPod.Params;

namespace LegoPod.Kernel
{
    class att_SpecialColor : GH_Attributes<Param_SpecialColors>
    {
        private const float sx = 100, sy = 70, border = 7f, offset = 5;

        private RectangleF filledDot;
        private Font FONT;

        private RectangleF[] clickrects = new RectangleF[3], circles = new RectangleF[3], textboxes = new RectangleF[3];
        private string[] tags = new string[] { "Layer", "Parent", "Mat/Def" };
        private StringFormat labelFormat = new StringFormat() { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };

        public att_SpecialColor(Param_SpecialColors owner) : base(owner) { }

        public override bool HasInputGrip => false;

        protected override void Layout()
        {
            base.Layout();
            Bounds = new RectangleF(Pivot.X, Pivot.Y - sy / 2, sx, sy);
            clickrects = new RectangleF[3];

            // Row height a = (70 - 2*7)/3, about 18.67; the label box width is 100 - 14 - a, about
            // 67.33.
            float a = (sy - border * 2) / 3;
            float y = Bounds.Top + border;
            float w = sx - border * 2 - a;
            for (int i = 0; i < 3; i++)
            {
                var r = new RectangleF(Bounds.Left + border, y + i * a, a, a);
                var box = r;
                box.X += a;
                box.Width = w;
                textboxes[i] = box;
                clickrects[i] = r;

                // Each circle sits 5 units inside its square, about 8.67 across; the filled dot
                // below is 2 units smaller again on every side.
                r.Inflate(-offset, -offset);
                circles[i] = r;
            }

            FONT = GH_FontServer.StandardAdjusted;
            // The dot position is read from mod here, so it follows mod only when layout runs
            // again.
            filledDot = circles[Owner.mod];
            filledDot.Inflate(-2, -2);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // Only the Objects channel gets the custom capsule; the other channels use the base
            // rendering.
            if (channel != GH_CanvasChannel.Objects)
            {
                base.Render(canvas, graphics, channel);
                return;
            }
            GH_Capsule box = GH_Capsule.CreateCapsule(Bounds, GH_Palette.Normal);
            box.AddOutputGrip(OutputGrip);
            box.SetJaggedEdges(true, false);
            box.Render(graphics, null, Owner.Attributes.Selected, Owner.Locked, false);
            box.Dispose();

            // At low zoom only the capsule is drawn, without circles or labels.
            if (GH_Canvas.ZoomFadeMedium < 5) return;
            for (int i = 0; i < circles.Length; i++)
            {
                graphics.DrawEllipse(Pens.Black, circles[i]);
                graphics.DrawString(@"By " + tags[i], FONT, i == Owner.mod ? Brushes.Black : Brushes.Gray, textboxes[i], labelFormat);
            }

            graphics.FillEllipse(Brushes.DarkSlateGray, filledDot);
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only the square cells are hit-tested, so a click on a label's text falls through to
            // the base handler.
            int ind = clickrects.ToList().FindIndex(i => i.Contains(e.CanvasLocation));
            if (ind < 0) return base.RespondToMouseDown(sender, e);

            // The undo record is taken before mod changes, so undo brings back the earlier choice.
            Owner.RecordUndoEvent("Color.S");
            Owner.mod = (byte)ind;
            Owner.ExpireSolution(true);
            return GH_ObjectResponse.Release;
        }
    }
}
