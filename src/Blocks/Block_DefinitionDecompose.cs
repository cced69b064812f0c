/*
 * Explodes one block definition into its contents and related data for Grasshopper. SolveInstance
 * walks the definition's objects. It wraps nested instances, text, dots and hatches in their own
 * goo types and passes plain geometry through with its attributes. It then finds every instance of
 * the definition in the active document. Two menu toggles, stored as the component values "geo"
 * and "insta" and both on by default, filter what reaches Objects; clicking either one flips its
 * value and re-solves the component.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using LegoPod.Template_Components;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

using System.Windows.Forms;
using LegoPod.Kernel;
using Grasshopper.Kernel.Parameters;
using LegoPod.Text;
using LegoPod.Params;
namespace LegoPod.Blocks
{
    public class Block_DefinitionDecompose : LegoPod_Component
    {
        public Block_DefinitionDecompose()
            : base("Block Explode", "BlockExplode", "Decompose a Block-Definition to its components", Cats.Blocks)
        { }

        public override GH_Exposure Exposure
        { get { return Exposurium.BlockTools; } }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            GH_DocumentObject.Menu_AppendSeparator(menu);

            // The check mark mirrors the stored "geo" value; both items share clicx, which tells
            // them apart by their caption.
            var item = GH_DocumentObject.Menu_AppendItem(menu, "Geometry", new EventHandler(clicx), true, GetValue("geo", true));
            item.ToolTipText = "Containing Geometries";

            var item2 = GH_DocumentObject.Menu_AppendItem(menu, "Instances", new EventHandler(clicx), true, GetValue("insta", true));
            item2.ToolTipText = "Containing other instances";
        }
        public void clicx(object sender, System.EventArgs e)
        {
            // The undo record is made before the flag changes, so undo restores it.
            RecordUndoEvent("Enabled Changed");
            // ToString on a ToolStripItem gives its Text, so these cases must match the captions
            // set in AppendAdditionalMenuItems exactly; any other text changes nothing but still
            // re-solves.
            switch (sender.ToString())
            {
                case "Geometry":
                    SetValue("geo", !GetValue("geo", true));
                    break;

                case "Instances":
                    SetValue("insta", !GetValue("insta", true));
                    break;
            }

            // Expiring with recompute set to true makes the new filter take effect at once.
            ExpireSolution(true);
        }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Block_Definition(), "Definition", "D", "A Block-Definition to be decomposed", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Objects", "G", "Comprised referenced Objects (the objects within the block)", GH_ParamAccess.list);
            pManager.RegisterParam(new Params.Param_Attribute(), "Attribute", "A", "Objects attribute", GH_ParamAccess.list);
            pManager.RegisterParam(new Param_Guid(), "Guid", "G", "Definition ID", GH_ParamAccess.item);
            pManager.AddBoxParameter("Boundingbox", "B", "Instance's boundingbox", GH_ParamAccess.item);
            pManager.RegisterParam(new Param_Block_Instance(), "References", "R", "The list of instance objects of this definition existing in the active rhino document", GH_ParamAccess.list);
        }

        protected override void BeforeSolveInstance() { }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            BlockDefGoo definition = new BlockDefGoo();
            if (!DA.GetData(0, ref definition)) return;

            InstanceDefinition def = definition.Value;
            List<RhinoObject> objes = def.GetObjects().ToList();

            List<object> blocks = new List<object>();
            // Holds attributes for plain geometry only, so Attribute item i lines up with Objects
            // item i only while no instance, text, dot or hatch has been added ahead of it; a
            // definition holding a text and then a curve gives Objects [text, curve] but Attribute
            // [curve's].
            List<GH_Attribute> list = new List<GH_Attribute>();
            foreach (RhinoObject item in objes)
            {
                if (item is InstanceObject)
                {
                    // Nested instances come out only while the "Instances" menu item is ticked.
                    if (GetValue("insta", true)) blocks.Add(new GH_Block_Instance((InstanceObject)item));
                    continue;
                }
                // Text, dots and hatches are output whatever the "Geometry" toggle says, and they
                // get no attribute entry.
                if (item is TextObject) { blocks.Add(new GH_Text((TextObject)item)); continue; }
                if (item is TextDotObject) { blocks.Add(new GH_Text((TextDotObject)item)); continue; }
                if (item is HatchObject) { blocks.Add(new GH_Hatch((HatchObject)item)); continue; }

                // Invalid plain geometry is skipped altogether, and all plain geometry while the
                // "Geometry" menu item is unticked.
                if (GetValue("geo", true) && item.Geometry.IsValid)
                {
                    list.Add(new GH_Attribute(item.Attributes));

                    blocks.Add(item.Geometry);
                }
            }
            // Scans the whole active document for instance references and keeps those whose
            // definition Id equals this one; the result is a lazy query that is enumerated when it
            // is set on the output.
            var instances = Rhino.RhinoDoc.ActiveDoc.Objects.FindByObjectType(ObjectType.InstanceReference).Cast<InstanceObject>().Where(i => i.InstanceDefinition.Id == def.Id).ToList().Select(i => new GH_Block_Instance(i));

            DA.SetDataList("Objects", blocks);
            DA.SetDataList("Attribute", list);
            DA.SetData("Guid", def.Id);
            // The box is read from the input goo rather than computed from the objects collected
            // above.
            DA.SetData("Boundingbox", definition.BBox);
            DA.SetDataList("References", instances);
        }

        protected override System.Drawing.Bitmap Icon
        { get { return Properties.Resources.Block_Decompose; } }

        public override Guid ComponentGuid
        { get { return new Guid("{88d3c3d6-46e5-4415-b974-4bf9826f7463}"); } }
    }
}
