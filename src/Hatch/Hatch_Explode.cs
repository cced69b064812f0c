#region Using Directives

using System;
using GH = Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino;
using LegoPod.Params;
using Rhino.Collections;
#endregion

namespace LegoPod.Hatch {
	public class Hatch_Explode : Template_Components.LegoPod_Component 	{
		public Hatch_Explode() : base ("Hatch Explode","ExplodeHatch","Explodes a hatch into components",
			Kernel.Cats.Hatch) { }

		public override GH.GH_Exposure Exposure => Text.Exposurium.Hatch;

		// Registers all the input parameters for this component.

		protected override void RegisterInputParams(GH.GH_Component.GH_InputParamManager pManager) {
			pManager.AddParameter (new Param_Hatch ());
		}

		// Registers all the output parameters for this component.
		protected override void RegisterOutputParams(GH.GH_Component.GH_OutputParamManager pManager) {
			pManager.Register_CurveParam ("Boundaries", "C", "Hatch boundaries", GH.GH_ParamAccess.list);
			pManager.RegisterParam (new Params.Param_Hatch_Pattern (), "Pattern", "P", "Index of hatch pattern",
				GH.GH_ParamAccess.item);
			pManager.Register_DoubleParam ("Scale", "S", "Hatch pattern Scale",
				GH.GH_ParamAccess.item);
			pManager.Register_DoubleParam("Rotation", "R", "Hatch pattern rotation",
				GH.GH_ParamAccess.item);
			pManager.Register_DoubleParam ("Area", "A", "Hatch Area",
				GH.GH_ParamAccess.item);
			pManager.Register_LineParam ("Lines", "L", "Pattern Lines",
				GH.GH_ParamAccess.list);
		}

		// This is the method that actually does the work.

		protected override void SolveInstance(GH.IGH_DataAccess DA) {

			Params.GH_Hatch hatch = null;
			// Without an input hatch, hatch stays null and the calls below throw.
			DA.GetData (0, ref hatch);

			// Returns the boundary curves and sets area to the hatch area in the same call.
			var h = hatch.GetBaundary (out double area);
			DA.SetDataList (0, h);
			DA.SetData (1, hatch.Pattern);
			DA.SetData (2, hatch.Scale);
			DA.SetData (3, hatch.Rotation);
			DA.SetData (4, area);
			// Lines drawn by the pattern inside the boundary, apart from the outline curves.
			DA.SetDataList (5, hatch.PatternLines);

		}

		protected override System.Drawing.Bitmap Icon => Properties.Resources.Hatch_Explode;


		public override Guid ComponentGuid => new Guid ("28a23713-5c1c-423a-9838-a8fa66b79ef3");
	}
}
