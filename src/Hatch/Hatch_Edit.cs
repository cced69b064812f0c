/*
 * Edits a hatch's pattern, rotation and scale, then writes the changes to the Rhino document
 * later. Each solve changes the input hatch's Value and adds the goo to bank. bank is cleared
 * before each solution, so it only holds the hatches from the latest solution. When the button is
 * pushed, the base class calls Task at the next solution start, and Task commits every hatch in
 * bank.
 */
#region Using Directives

using System;
using GH = Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino;
using System.Linq;
using LegoPod.Params;
using Grasshopper.Kernel.Data;
using System.Collections.Generic;
#endregion

namespace LegoPod.Hatch {
	public class Hatch_Edit : Template_Components.GH_Component_ExpiredDuringSolution {
		/// <summary>
		/// Only the hatches gathered in the current solution reach the document, because
		/// BeforeSolveInstance clears this list and Task commits what it holds.
		/// </summary>
		private List<GH_Hatch> bank = new List<GH_Hatch> ();
		public Hatch_Edit() : base ("Hatch Modify", "Hatch_Modify", "Modify Hatch",
			"Modify", Kernel.Cats.Hatch) { }

		public override GH.GH_Exposure Exposure => Text.Exposurium.Hatch;
		protected override void RegisterInputParams(GH.GH_Component.GH_InputParamManager pManager) {
			// The active document's hatch patterns are read while inputs are registered, only to
			// build the Pattern input's description.
			var doc      = Kernel.Server.ActiveRhinoDoc;
			

			pManager.AddParameter (new Param_Hatch () { Description = "Hatch to Edit" });
			var pats = doc.HatchPatterns.ToList ();
			
			var sp = new System.Text.StringBuilder ("Hatching Pattern index: \n");
			// Unnamed patterns are left out; each name is shown with its pattern's Index.
			pats.Where (i => i.Name != "").Select (x => new NamedIndex<int, string> (x.Index, x.Name))
				.ToList ()
				.ForEach (i => sp.Append ($"\n  {i.index:00}: {i.name}"));

			
			pManager.AddParameter (new Params.Param_Hatch_Pattern (), "Pattern", "P", sp.ToString (), GH.GH_ParamAccess.item);

			pManager.AddNumberParameter ("Rotation", "R", "Pattern rotation", GH.GH_ParamAccess.item);
			pManager.AddNumberParameter ("Scale", "S", "Pattern scale", GH.GH_ParamAccess.item);
			// Indices 1 to 3 are Pattern, Rotation and Scale, so the hatch at index 0 is the only
			// required input.
			for (int i = 1; i < 4; i++) {
				pManager[i].Optional = true;
			}
		}

		protected override void RegisterOutputParams(GH.GH_Component.GH_OutputParamManager pManager) {

		}

		protected override void BeforeSolveInstance() => bank.Clear ();


		protected override void SolveInstance(GH.IGH_DataAccess DA) {

			GH_Hatch hatchGoo = null;
			// Without a hatch, hatchGoo stays null and reading its Value throws.
			DA.GetData (0, ref hatchGoo);


			var scale = 1.0;
			var angl = 0.0;
			Params.Pattern_Goo pat = new Params.Pattern_Goo ();
			var hat = hatchGoo.Value;

			// Each property changes only when its input gives data. A missing Rotation leaves the
			// hatch's rotation as it was instead of writing the 0.0 default.
			if (DA.GetData (1, ref pat)) {
				hat.PatternIndex = pat.Value.Index;
			}
			if (DA.GetData (2, ref angl)) {
				hat.PatternRotation = angl;
			}
			if (DA.GetData (3, ref scale)) {
				hat.PatternScale = scale;
			}


			// The goo itself is kept because Task calls CommitChanges on it.
			bank.Add (hatchGoo);
		}

		protected override System.Drawing.Bitmap Icon => Properties.Resources.Hatch_Modify;

		public override Guid ComponentGuid => new Guid ("2f7a55c9-9dd4-475c-8bca-4e48be2f9ba5");


		/// <summary>
		/// Runs inside the base class's undo record, once per pushed solution.
		/// </summary>
		public override void Task(RhinoDoc doc) => bank.ForEach (i => i.CommitChanges (doc));
	}
}
