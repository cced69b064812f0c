using System;
using System.Drawing;
using LegoPod.Template_Components;
using Rhino.Geometry;

using Grasshopper.Kernel;

namespace LegoPod.Blocks
{
    public class InsertBlockRefBox : GH_Component_Insert
    {
        /// <summary>
        /// Transform as Box in plane
        /// </summary>
        public InsertBlockRefBox() : base("Insert Block by Box", "BlockBox", "Fit and place an instance object into a reference box")
        {

        }
        public override GH_Exposure Exposure
        {
            get
            {
                return Text.Exposurium.Insert;
            }
        }
        /// <summary>
        /// Registers the input parameters.
        /// </summary>
        /// <param name="pManager">The p manager.</param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Declare def&att and add new input
            base.RegisterInputParams(pManager);

            // Add the reference box input
            pManager.AddBoxParameter("TransformBox", "B", "Transform reference box", GH_ParamAccess.item);
        }
        /// <summary>
        /// Solves the instance.
        /// </summary>
        /// <param name="DA">The da.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!Init(DA))
                return;

            // Get Box Transform as well
            Box box = new Box();
            // Without a box no instance is produced for this item.
            if (!DA.GetData(2, ref box))
                return;

            // The definition builds the transform that fits its geometry into the given box.
            X = def.boxform(box);
            
            PlaceInstance(DA);
        }
        /// <summary>
        /// Gets the component icon.
        /// </summary>
        /// <value>The icon.</value>
        protected override Bitmap Icon
        {
            get
            {
                return Properties.Resources.Insert_Block_by_Box;
            }
        }
        /// <summary>
        /// Gets the component unique identifier.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{8af1e6a9-7ed9-4062-9082-430ca082f158}"); }
        }
    }
    
}
