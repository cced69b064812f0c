#region Using Directives

using System;
using System.Linq;
using System.Collections.Generic;

using GH = Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

#endregion

namespace LegoPod.MetaData {
	public class Get_MetaData_From_Block : Template_Components.GH_Component_With_Reset {
		/// <summary>
		/// Initializes a new instance of the Get_MetaData_From_Block class.
		/// </summary>
		public Get_MetaData_From_Block() : base("Get Block Meta-Data", "SetBlockMetaData",
			"Extract Meta-Data out of a Block-Definition",
			Kernel.Cats.Atts) { }

		public override GH.GH_Exposure Exposure => Text.Exposurium.ExteraMetaData;

		/// <summary>
		/// Registers all the input parameters for this component.
		/// </summary>
		protected override void RegisterInputParams(GH.GH_Component.GH_InputParamManager pManager) {
			pManager.AddParameter (new Params.Param_Block_Definition ());
			pManager.AddTextParameter ("Keys", "K", "Optional User Keys", GH.GH_ParamAccess.list);
			pManager[1].Optional = true;
		}

		/// <summary>
		/// Registers all the output parameters for this component.
		/// </summary>
		protected override void RegisterOutputParams(GH.GH_Component.GH_OutputParamManager pManager) {
			pManager.Register_StringParam ("Keys", "K", "Block Mapping-Keys", GH.GH_ParamAccess.list);
			pManager.Register_GenericParam ("Values", "V", "Block Mapping-Values", GH.GH_ParamAccess.list);
		}

		/// <summary>
		/// Keys gathered from every block in the last solution feed the value list built on double
		/// click.
		/// </summary>
		protected override void BeforeSolveInstance() => allkeys.Clear();

		private readonly HashSet<string> allkeys = new HashSet<string> ();
		/// <summary>
		/// This is the method that actually does the work.
		/// </summary>
		/// <param name="DA">
		/// The DA object can be used to retrieve data from input parameters and to store data in output parameters.
		/// </param>
		protected override void SolveInstance(GH.IGH_DataAccess DA) {
			Params.BlockDefGoo blockDef = null;
			DA.GetData (0, ref blockDef);
			if (blockDef == null) {
				return;
			}
			var keys    = new List<string> ();
			var values = new List<object> ();
			DA.GetDataList (1, keys);

			// Copied into a plain dictionary for key lookup and for listing keys and values in
			// matching order.
			var dic   = blockDef.Value.UserDictionary.ToDictionary (i => i.Key, i => i.Value);

			var       allk = dic.Keys.ToList ();
			// Accumulates across iterations so the pick list offers keys from every block, not
			// just the last.
			allkeys.UnionWith (allk);

			// With no keys given, every entry is returned in the dictionary's own order.
			if (keys.Count == 0) {
				keys       = allk;
				values = dic.Values.ToList ();
			} else {
				// Keys absent from the block give null, keeping values aligned one to one with the
				// requested keys.
				values = keys.Select (i => dic.ContainsKey (i) ? dic[i] : null).ToList ();
			}
			DA.SetDataList (0, keys);
			DA.SetDataList (1, values);

		}

		/// <summary>
		/// Provides an Icon for every component that will be visible in the User Interface.
		/// Icons need to be 24x24 pixels.
		/// </summary>
		protected override System.Drawing.Bitmap Icon => Properties.Resources.Get_Block_Meta_Data;

		/// <summary>
		/// Gets the unique ID for this component. Do not change this ID after release.
		/// </summary>
		public override Guid ComponentGuid => new Guid ("f4087d2b-e9ea-4a91-8f35-2677e4dbf3dc");

		/// <summary>
		/// Adds a check list on the Keys input filled with every key seen, so several keys can be
		/// picked at once.
		/// </summary>
		public override void OnDoubleClick () { if (AddValuList (1, allkeys) is Grasshopper.Kernel.Special.GH_ValueList list) list.ListMode = Grasshopper.Kernel.Special.GH_ValueListMode.CheckList; }
	}
}
