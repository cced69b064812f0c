/*
 * Places one block instance using a transform taken directly from the input. The base Init first
 * loads and checks the definition and attributes. The transform is then read into the shared X
 * field, and PlaceInstance applies it and outputs the instance.
 */
using LegoPod.Template_Components;

using System;
using System.Drawing;

using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Rhino.DocObjects;

using LegoPod.Params;
using LegoPod.Kernel;

namespace LegoPod.Blocks
{
    public class InsertBlockTransform : GH_Component_Insert
    {
        public InsertBlockTransform() : base("Insert Block by Transform", "BlockTransform", "Insert blocks by transform data")
        {

        }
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
            // Sits at index 2, after the definition and attribute inputs added by the base class.
            pManager.AddTransformParameter("Transform", "X", "Transform reference box", GH_ParamAccess.item);
        }
        /// <summary>
        /// Solves the instance.
        /// </summary>
        /// <param name="DA">The da.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Init must run first because PlaceInstance uses the definition it sets; an invalid
            // block stops here with a warning.
            if (!Init(DA))
                return;

            // The transform is used as given, with no fitting to the definition's bounds.
            DA.GetData(2, ref X);
            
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
                return Properties.Resources.Insert_Block_by_Transform;
            }
        }
        /// <summary>
        /// Gets the component unique identifier.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{620fa209-80d7-418c-9328-119d8d901ccd}"); }
        }
    }
}
