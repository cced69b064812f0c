/*
 * Applies a painted attribute to one object in the active Rhino document. SolveInstance reads the
 * object's id and a GH_Attribute, and stops there unless Activate is set. It warns when the id is
 * not in the document; otherwise it calls ApplyOn and outputs the object's type together with the
 * attribute text. The document changes during solving, so the baking hook Backeron has nothing to
 * do.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

using LegoPod.Template_Components;
using LegoPod.Params;
using LegoPod.Kernel;
using LegoPod.Text;
using Rhino.Input;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Rhino.DocObjects;
using Rhino;
using Rhino.Input.Custom;
using Grasshopper.Kernel.Special;
using System.Drawing;
using Rhino.DocObjects.Tables;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using System.Windows.Forms;

namespace LegoPod
{
  public class Att_Paint : GH_Component_Baker
  {
    public Att_Paint() :
base("Paint Attribute", "Paint", "Change the attribute of a Referenced Geometries in rhino. (Apply an attribute partly on an object)",
        "Paint", Kernel.Cats.Atts)
    {

    }
        public override GH_Exposure Exposure => Exposurium.Attribute;
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddParameter(new Param_Guid(), "Rhino Geometry", "G",
          "Referenced Geometries in rhino", GH_ParamAccess.item);

      pManager.AddParameter(new Param_Attribute(), "Attribute", "A",
          "Attribute data based on which the geometry would change", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.Register_StringParam("Message", "M", "Output messages", GH_ParamAccess.item);
    }

    protected override void BeforeSolveInstance()
    {

    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // Both values start as defaults, and if an input has no data GetData leaves them unchanged.
      Guid id = new Guid();
      GH_Attribute att = new GH_Attribute();

      DA.GetData(0, ref id);
      DA.GetData(1, ref att);

      // The inputs are read first, but without Activate the component ends here and sets no
      // message output.
      if (!Activate)
        return;

                // An id not in the document has no object to paint.
                if (Server.ActiveRhinoDoc.Objects.FindId(id) == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No Rhino object with this id");
                    return;
                }
                att.ApplyOn(Server.ActiveRhinoDoc, id);
                // The message pairs the Rhino object type name with the attribute text, for
                // example "Brep -> " followed by the attribute's string.
                var msg = new Rhino.DocObjects.ObjRef(id).Object().ObjectType.ToString() + " -> " + att?.ToString();
      DA.SetData(0, msg);
    }
    protected override System.Drawing.Bitmap Icon => Properties.Resources.Paint;
    public override Guid ComponentGuid => new Guid("{44fd137c-cc6f-4baa-a6f0-d1a34939215b}");

    protected override void Backeron(RhinoDoc doc)
    {

    }
  }
}
