#region Using Directives

using System;
using System.Linq;
using System.Collections.Generic;

using GH = Grasshopper.Kernel;

using Rhino.Geometry;

#endregion

namespace LegoPod.MetaData {
	public class UserDict_Get : Template_Components.GH_Component_With_Reset {
		List<string> keys = new List<string> ();
		public UserDict_Get() : base ("Get User-Dictionary", "UserDict",
			"Gets the user dictionary from an attribute",
			Kernel.Cats.Atts) { }

		public override GH.GH_Exposure Exposure => Text.Exposurium.MetaData;


		/// <summary>
		/// Registers all the input parameters for this component.
		/// </summary>
		protected override void RegisterInputParams(GH.GH_Component.GH_InputParamManager pManager) {
			pManager.AddParameter (new Params.Param_Attribute (), "Attribute", "A", "Rhino geometry attribute", GH.GH_ParamAccess.item);
			pManager.AddTextParameter ("Keys", "K", "Optional User Keys", GH.GH_ParamAccess.list);
			pManager[1].Optional = true;
		}

		/// <summary>
		/// Registers all the output parameters for this component.
		/// </summary>
		protected override void RegisterOutputParams(GH.GH_Component.GH_OutputParamManager pManager) {
			pManager.Register_StringParam ("Keys", "K", "User dictionary Keys", GH.GH_ParamAccess.list);
			pManager.Register_StringParam ("Values", "V", "User dictionary Values", GH.GH_ParamAccess.list);
		}
		/// <summary>
		/// This is the method that actually does the work.
		/// </summary>
		/// <param name="DA">
		/// The DA object can be used to retrieve data from input parameters and to store data in output parameters.
		/// </param>
		protected override void SolveInstance(GH.IGH_DataAccess DA) {
			Params.GH_Attribute att = null;
			DA.GetData (0, ref att);
			if (att == null) {
				return;
			}
			// The list is kept as a field so a double click can offer the last keys in a check
			// list.
			keys.Clear ();
			DA.GetDataList (1, keys);

			var vals = new List<string> ();

			var src = att.Value;
			if (keys.Count == 0) {
				var ns = src.GetUserStrings ();
				// With no keys given, every stored pair is returned; a key holding several values
				// gives several entries, so the lists can differ in length.
				keys    = ns.AllKeys.ToList ();
				vals = keys.SelectMany (i => ns.GetValues (i)).ToList ();
			} else {
				foreach (string key in keys) {
					// A missing key gives the value GetUserString returns for it, keeping one
					// value per key.
					vals.Add (src.GetUserString (key));
				}
			}

			DA.SetDataList (0, keys);
			DA.SetDataList (1, vals);
		}
		

		protected override System.Drawing.Bitmap Icon => Properties.Resources.GetUserData;

		public override Guid ComponentGuid => new Guid ("c1d173fd-7921-45bd-9842-31a6a6991590");

		public override void OnDoubleClick () { if (AddValuList (1, keys) is Grasshopper.Kernel.Special.GH_ValueList list) list.ListMode = Grasshopper.Kernel.Special.GH_ValueListMode.CheckList; }
	}
}
