/*
 * Builds a dictionary goo from parallel key and value lists and a merge mode chosen by integer.
 * The mode names come from the DataMergeMethod enum. Their help text is looked up in mergDesc by
 * those names, so every enum name needs an entry there or registration throws. The Merge input is
 * wrapped into range, and the chosen mode's name is shown as the component message.
 */
#region Using Directives

using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;

using GH = Grasshopper.Kernel;
using GhTyp = Grasshopper.Kernel.Types;

using Rhino.Geometry;

using LegoPod.Kernel;
using LegoPod.Text;

#endregion

namespace LegoPod.MetaData {
	public class UserDic_Build : Template_Components.LegoPod_Component {
		public UserDic_Build() : base ("User Dictionary", "Dict", 
			"Add user-dictionary to attribute",
			Kernel.Cats.Atts) { }
		
		protected override void RegisterInputParams(GH.GH_Component.GH_InputParamManager pManager) {
			pManager.AddTextParameter ("Keys", "K", "List of keys", GH.GH_ParamAccess.list);
			pManager.AddTextParameter ("Values", "V", "List of valus", GH.GH_ParamAccess.list);
			var sb = new StringBuilder ("Merging Mode\nIf the target attribute as already pre-existed data:\n");

			for (int i = 0; i < MethodNames.Length; i++) {
				var Method = MethodNames[i];
				// Each line lists the index a user types next to the mode name and its meaning.
				sb.Append ($"[{i}] {Method}: {mergDesc[Method]}\n");
			}
			pManager.AddIntegerParameter ("Merge", "M", sb.ToString (),
				GH.GH_ParamAccess.item);

			// Merge is the third input, so index 2 is the integer parameter. Adding named values
			// lets users pick a mode by name from its menu and still get the matching index.
			var ip = pManager[2] as GH.Parameters.Param_Integer;

			for (int i = 0; i < MethodNames.Length; i++) {
				ip.AddNamedValue (MethodNames[i], i);
			}
		}

		public override GH.GH_Exposure Exposure => Exposurium.MetaData;

		private readonly Dictionary<string, string> mergDesc = new Dictionary<string, string> () {
			{"Override","Merge all new data into the target and all similar keys existed in the target will be overwritten" },
			{"Append","Merge all data which are not available with the similar keys in target" },
			{"Rebuild","All data within target will be cleared and replaced with the given data" },
			{"Intersect","Just in common data will be updated and other data in target will be removed" },
			{"Subtract","All data with similar given keys will be cleared" },
			{"Match","Just in common data will be updated. If given data with no similar key in target will be ignored" },
			{"Exclude","All  given data with the new keys will be merged into target and in common keys will be removed from targets" }
		};
		private string[] MethodNames = Enum.GetNames (typeof (DataMergeMethod));

		protected override void RegisterOutputParams(GH.GH_Component.GH_OutputParamManager pManager) {
			pManager.RegisterParam (new Params.Param_Dictionary ());
		}
		
		protected override void SolveInstance(GH.IGH_DataAccess DA) {
			var keys = new List<string> ();
			var vals = new List<string> ();
			int apply = 0;
			DA.GetData (2, ref apply);
			DA.GetDataList (0, keys);
			DA.GetDataList (1, vals);

			// Null values become empty strings, so every key is paired with a string.
			vals = vals.Select (i => i ?? "").ToList ();

			// This wraps any integer into a valid index. With seven names, 9 gives 2, and -1 gives
			// -1 % 7 = -1, then -1 + 7 = 6, the last mode.
			apply %= MethodNames.Length;
			if (apply < 0) apply += MethodNames.Length;
			Message = MethodNames[apply];

			// The index is cast straight to DataMergeMethod. It matches the name in MethodNames
			// only while the enum values run 0, 1, 2 and so on in declaration order.
			var dic = new Params.GH_Dictionary (keys, vals, (DataMergeMethod)apply);
			DA.SetData (0, dic);

		}


		protected override System.Drawing.Bitmap Icon => Properties.Resources.SetUserData;

		public override Guid ComponentGuid => new Guid ("5c99298a-bdc9-4e96-9d6e-4d423254578c");

	}
}
