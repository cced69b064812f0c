/*
 * Places one block instance from a definition, a target plane and per-axis scale factors.
 * SolveInstance runs the base Init first, which loads the definition and attributes and stops on
 * an invalid block. It then builds the transform into the shared X field, which PlaceInstance
 * applies.
 */
using System;
using System.Drawing;
using LegoPod.Template_Components;
using LegoPod.Params;
using LegoPod.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.DocObjects;

namespace LegoPod.Blocks
{
    public class InsertBlockInsertInstance : GH_Component_Insert
    {
        public InsertBlockInsertInstance() : base("Insert Block", "BlockInsert", "Insert an Instance object")
        { }

        public override GH_Exposure Exposure
        {
            get
            {
                return Text.Exposurium.Insert;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            base.RegisterInputParams(pManager);
            pManager.AddPlaneParameter("Plane", "PL", "Base of the reference object", GH_ParamAccess.item);
            pManager.AddNumberParameter("X scale", "XS", "Scale factor on X axis of placing reference object ", GH_ParamAccess.item,1);
            pManager.AddNumberParameter("Y scale (Optional)", "YS", "Optional scale factor on Y axis of placing reference object (uniform scale if omitted)", GH_ParamAccess.item);
            pManager.AddNumberParameter("Z scale (Optional)", "ZS", "Optional scale factor on Z axis of placing reference object (uniform scale if omitted)", GH_ParamAccess.item);
            // Inputs 0 and 1 come from the base class, so indices 3 to 5 are the three scale
            // inputs.
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if(!Init(DA))
                return;

            Plane plane = Plane.WorldXY;
            // Without a plane, no instance is placed.
            if (!DA.GetData(2, ref plane))
                return;

            
            double x_scale = 1;
            double y_scale = 1;
            double z_scale = 1;

            DA.GetData(3, ref x_scale);
            // An omitted Y or Z scale copies X, so giving only XS scales uniformly. Example: XS 2,
            // YS 0.5 and ZS empty give factors 2, 0.5 and 2.
            if (!DA.GetData(4, ref y_scale))
                y_scale = x_scale;
            if (!DA.GetData(5, ref z_scale))
                z_scale = x_scale;

            // The scale acts first, about the world origin. The world XY plane is then mapped onto
            // the input plane, so the factors follow the block's own axes.
            X = Transform.PlaneToPlane(Plane.WorldXY, plane)
                * Transform.Scale(Plane.WorldXY, x_scale, y_scale, z_scale);
            PlaceInstance(DA);
        }
        protected override Bitmap Icon
        {
            get
            {
                return Properties.Resources.Insert_Block;
            }
        }
        /// <summary>
        /// Gets the component unique identifier.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{0ef76392-9302-47f3-bee7-ba3314b8e805}"); }
        }
    }
}
