/*
 * Breaks one block instance into its definition, insertion plane, transform, bounding box and
 * per-axis scale, writing the outputs by index in the order they are registered. A null or invalid
 * instance raises a warning and sets no output.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using LegoPod.Params;
using LegoPod.Template_Components;

using Rhino.Geometry;
using LegoPod.Kernel;
using Grasshopper.Kernel.Parameters;

using Rhino;
using Rhino.DocObjects;
using Grasshopper.Kernel.Types;
using LegoPod.Text;
namespace LegoPod.Blocks
{
    public class Decompose_Instance : LegoPod_Component
    {
        public Decompose_Instance()
            : base("Instance Decompose", "InstanceDecompose", "Decompose BlockInstance to its components", Cats.Blocks)
        { }

        public override GH_Exposure Exposure => Exposurium.InstanceTools;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Block_Instance(), "Instance", "I", "BlockInstance to decompose", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Block_Definition(), "Definition", "D", "Reference Block", GH_ParamAccess.item);
            pManager.Register_PlaneParam("Plane", "P", "Insertion Anchor-Plane", GH_ParamAccess.item);
            pManager.Register_TransformParam("Transform", "X", "Insertion Transform", GH_ParamAccess.item);
            pManager.Register_BoxParam("Box", "B", "Bounding Box", GH_ParamAccess.item);
            pManager.AddNumberParameter("X-Scale", "XS", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("Y-Scale", "YS", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("Z-Scale", "ZS", "", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // 1.Input
            GH_Block_Instance input = null;
            DA.GetData(0, ref input);
            // The result of GetData is ignored here; a missing item leaves input null, and this
            // check catches that together with invalid instances.
            if (input == null || !input.IsValid)
            { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid Instance"); return; }

            // 1-1.Definition
            DA.SetData(0, input.DEF);

            // 2.Plane
            Plane temp = Plane.WorldXY;
            // Mapping the world XY plane through the instance transform yields the insertion
            // frame: a transform that moves by (5, 0, 0) and turns 90 degrees about Z gives origin
            // (5, 0, 0) with the X axis along world Y.
            temp.Transform(input.Xform);
            DA.SetData(1, temp);
            DA.SetData(2, input.Xform);
            DA.SetData(3, input.GetBox());
            // GetScale returns a vector whose X, Y and Z components feed the three scale outputs
            // at indices 4 to 6.
            var sca = input.GetScale();
            DA.SetData(4, sca.X);
            DA.SetData(5, sca.Y);
            DA.SetData(6, sca.Z);
        }

        protected override System.Drawing.Bitmap Icon
        { get { return Properties.Resources.Instance_Decompose; } }

        public override Guid ComponentGuid
        { get { return new Guid("c5f68246-b41d-426f-b8aa-f08907190fee"); } }
    }
}
