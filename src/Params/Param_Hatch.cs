/*
 * Grasshopper parameter for hatch objects that bakes its items, previews them in two styles and
 * lets the user pick hatches in Rhino. The preview style rests on two static flags on GH_Hatch,
 * ColoredView and DetaiedView, which every instance shares. The context menu reloads these flags
 * from the document's value table under the Colored and Detail Drawing keys, and ToggleOption
 * flips and stores them. The wire preview needs the detailed flag; the mesh preview draws either
 * each item's own shading or its body in the viewport's shade material.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Getters;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using LegoPod.Properties;
using Rhino;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Input;

namespace LegoPod.Params
{
    public class Param_Hatch : LegoGeometricParam<GH_Hatch>, IGH_PreviewObject, IGH_BakeAwareObject
    {
        public const string Cl = "Colored";
        public const string DD = "Detail Drawing";
        /// <summary>
        /// Static and set when the menu is built; ToggleOption writes through it and can only be
        /// reached from that menu.
        /// </summary>
        private static GH_SettingsServer valueTable; 
        public Param_Hatch() : base("Represents Hatch objects") { }

        public override Guid ComponentGuid => new Guid("{66310107-BBD0-4A95-A1F1-E9CBD78CC56A}");

        protected override Bitmap Icon => Resources.param_hatch;


        public override void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            // Items are baked in flattened tree order, and the id each bake returns is appended,
            // one per item.
            m_data.FlattenData().ForEach(i => {
                Guid id;
                i.BakeGeometry(doc, GH_Attribute.BaseAtt, out id);
                obj_ids.Add(id);
            });
        }

        public override void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            m_data.FlattenData().ForEach(i => {
                Guid id;
                i.BakeGeometry(doc, att, out id);
                obj_ids.Add(id);
            });
        }
        /// <summary>
        /// Baking is offered only while the parameter shows an output grip.
        /// </summary>
        public bool IsBakeCapable => Attributes.HasOutputGrip;

        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            // With the detailed flag off, no wires are drawn at all.
            if (Hidden || Locked || !GH_Hatch.DetaiedView) return;

            // In coloured mode each unselected item draws its own wires in black; a selected
            // parameter uses the plain style so that the selection colour shows.
            if (GH_Hatch.ColoredView && !(Attributes.Selected))
            {
                GH_PreviewWireArgs q = new GH_PreviewWireArgs(args.Viewport, args.Display, Color.Black, args.DefaultCurveThickness);
                m_data.FlattenData().ForEach(i => i.DrawViewportWires(q));
            }
            else
            {
                Color col = Attributes.Selected ? args.WireColour_Selected : args.WireColour;

                m_data.FlattenData().ForEach((i) => {
                    args.Display.DrawLines(i.PatternLines, col, args.DefaultCurveThickness);
                    foreach (var c in i.Boundaries)
                        args.Display.DrawCurve(c, col, args.DefaultCurveThickness);
                });
            }
        }

        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (Hidden || Locked) return;

            // Coloured mode leaves mesh drawing to each item; otherwise every body is shaded with
            // the normal or the selected material.
            if (GH_Hatch.ColoredView)
            {
                GH_PreviewMeshArgs q = new GH_PreviewMeshArgs(args.Viewport, args.Display, args.ShadeMaterial, args.MeshingParameters);
                m_data.FlattenData().ForEach(i => i.DrawViewportMeshes(q));
            }
            else
            {
                DisplayMaterial m = Attributes.Selected ? args.ShadeMaterial_Selected : args.ShadeMaterial;
                m_data.FlattenData().ForEach(i => args.Display.DrawBrepShaded(i.Body, m));
            }
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            valueTable = OnPingDocument().ValueTable;
            // Missing keys default to true for both flags.
            GH_Hatch.ColoredView = valueTable.GetValue(Cl, true);
            GH_Hatch.DetaiedView = valueTable.GetValue(DD, true);
            GH_DocumentObject.Menu_AppendSeparator(menu);
            GH_DocumentObject.Menu_AppendItem(menu, Cl, ToggleOption, true, GH_Hatch.ColoredView).ToolTipText = "Drawing colored Hatch-pattern. ";
            GH_DocumentObject.Menu_AppendItem(menu, DD, ToggleOption, true, GH_Hatch.DetaiedView).ToolTipText = "Drawing detailed Hatch-pattern. It may makes the displaypipeline slow";
        }

        private void ToggleOption(object sender, EventArgs e)
        {
            RecordUndoEvent("Option");

            // The menu item's text tells the options apart; anything other than Cl toggles the
            // detail flag.
            if (sender.ToString() == Cl)
            {
                GH_Hatch.ColoredView = !GH_Hatch.ColoredView;
                valueTable.SetValue(Cl, GH_Hatch.ColoredView);
            }
            else
            {
                GH_Hatch.DetaiedView = !GH_Hatch.DetaiedView;
                valueTable.SetValue(DD, GH_Hatch.DetaiedView);
            }

            // Only the preview depends on these flags, so the solution is not expired.
            ExpirePreview(true);
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_Hatch value) {
            // If the pick is cancelled, objRef is null; the GH_Hatch made from it is invalid and
            // that is turned into cancel, so the data already set is kept.
            RhinoGet.GetOneObject("Select a Hatch object:", true, ObjectType.Hatch, out var objRef);
            try {
                value = new GH_Hatch(objRef);
                return value.IsValid ? GH_GetterResult.success : GH_GetterResult.cancel;
            }
            catch (Exception e) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                return GH_GetterResult.cancel;
            }
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_Hatch> values) {
            // On cancel objRefs is null, Select throws, and the catch turns that into cancel;
            // invalid picks are dropped, so success may carry an empty list.
            RhinoGet.GetMultipleObjects("Select multiple Hatch objects:", true, ObjectType.Hatch, out var objRefs);
            try {
                values = objRefs.Select(u => new GH_Hatch(u)).Where(i => i.IsValid).ToList();
                return GH_GetterResult.success;
            }
            catch (Exception) {
                return GH_GetterResult.cancel;
            }
        }
    }
}
