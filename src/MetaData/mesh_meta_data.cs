#region Using Directives

using System;
using System.Linq;
using System.Collections.Generic;

using GH = Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Collections;

using LegoPod.Kernel;
using LegoPod.Text;

using Grasshopper.Kernel.Types;
using Rhino.Geometry.Collections;
using Grasshopper.Kernel.Parameters;
using GhP = Grasshopper.Kernel.Parameters;
#endregion


namespace LegoPod.MetaData {
	public class mesh_meta_data : Template_Components.GH_Component_With_Button {

		private bool addflag;

		/// <summary>
		/// Cleared before each solve and offered as drop-down choices on the Key input after a
		/// double click.
		/// </summary>
		private readonly HashSet<string> bank = new HashSet<string> ();

		/// <summary>
		/// Input words in this list are listed apart from real values; which of them mean removal
		/// is not set here.
		/// </summary>
		private readonly string[] nulls = { "null", "delete", "remove", "_", "-1", "0", "nan" };

		public mesh_meta_data() : base ("Vertex Meta-Data", "MMD", "Extract meta-data from or inject it into a mesh's vertices",
			"Inject", Kernel.Cats.Atts) { }
		public override GH.GH_Exposure Exposure => Exposurium.ExteraMetaData;

		/// <summary>
		/// Registers all the input parameters for this component.
		/// </summary>
		protected override void RegisterInputParams(GH.GH_Component.GH_InputParamManager pManager) {
			pManager.AddMeshParameter ("Mesh", "M", "Base mesh as the vertices set container",
                                        GH.GH_ParamAccess.item);
			pManager.AddTextParameter ("Key", "K", "Meta-data key",
                                        GH.GH_ParamAccess.item);
			pManager.AddGenericParameter ("Values", "V", " a tree of Values. A list for each vertex is required",
                                        GH.GH_ParamAccess.tree);

			pManager[1].Optional = true;
			pManager[2].Optional = true;
		}

		/// <summary>
		/// Registers all the output parameters for this component.
		/// </summary>
		protected override void RegisterOutputParams(GH.GH_Component.GH_OutputParamManager pManager) {
			pManager.Register_GenericParam ("values", "V",    "List of values respectively related to each vertex",
                                                    GH.GH_ParamAccess.list);
		}


		protected override void BeforeSolveInstance() =>
            bank.Clear ();

		/// <summary>
		/// The cast throws if any item is not GH_Goo of T, so a list mixing number, integer, text
		/// or boolean items fails.
		/// </summary>
		private List<T> getval<T>(IEnumerable<IGH_Goo> t) =>
			t.Cast<GH_Goo<T>> ().Select (i => i.Value).ToList ();

		/// <summary>
		/// The first item sets the stored type for the whole list; an empty list throws on tt[0],
		/// and other types store nothing and return false.
		/// </summary>
		public bool Inject(List<IGH_Goo> tt,ArchivableDictionary dic,string key) {
			
			bool b;
			switch (tt[0]) {
				case GH_Number _:
					b = dic.Set (key, getval<double> (tt));
					break;
				case GH_Integer _:
					b = dic.Set (key, getval<int> (tt));
					break;
				case GH_String _:
					b = dic.Set (key, getval<string> (tt));
					break;
				case GH_Boolean _:
					b = dic.Set (key, getval<bool> (tt));
					break;
				default:
					b = false;
					break;
			}
			return b;
		}

		/// <summary>
		/// Each vertex keeps its meta-data in a dictionary of its own, stored in the mesh's user
		/// dictionary under the vertex index. Reading lists the key's values of every vertex, one
		/// branch per vertex; Inject writes each Values branch to the vertex of the same position,
		/// and a branch that starts with one of the null words removes the key instead.
		/// </summary>
		protected override void SolveInstance(GH.IGH_DataAccess DA) {
			Mesh mesh = null;
			string key = null;
			if (!DA.GetData (0, ref mesh)) return;
			DA.GetData (1, ref key);
			var dics = new List<ArchivableDictionary> ();
			for (int i = 0; i < mesh.Vertices.Count; i++) {
				if (!mesh.UserDictionary.TryGetDictionary (i.ToString (), out ArchivableDictionary d)) {
					d = new ArchivableDictionary ();
					mesh.UserDictionary.Set (i.ToString (), d);
				}
				dics.Add (d);
			}
			if (Activate && !string.IsNullOrEmpty (key) && DA.GetDataTree (2, out Grasshopper.Kernel.Data.GH_Structure<IGH_Goo> values)) {
				for (int i = 0; i < dics.Count && i < values.Branches.Count; i++) {
					var branch = values.Branches[i];
					if (branch.Count == 0) continue;
					if (branch[0] is GH_String s && nulls.Contains (s.Value.ToLower ())) dics[i].Remove (key);
					else Inject (branch, dics[i], key);
				}
			}
			var tree = new Grasshopper.DataTree<object> ();
			for (int i = 0; i < dics.Count; i++) {
				bank.UnionWith (dics[i].Keys);
				var items = new List<object> ();
				object v = null;
				if (key != null) dics[i].TryGetValue (key, out v);
				if (v is System.Collections.IEnumerable e && !(v is string))
					items.AddRange (e.Cast<object> ());
				else if (v != null) items.Add (v);
				tree.AddRange (items, new Grasshopper.Kernel.Data.GH_Path (i));
			}
			DA.SetDataTree (0, tree);
		}

		protected override void AfterSolveInstance() {
			// The value list is added only after a solve that a double click requested, not on
			// every solve.
			if (!addflag) return;
			addflag = false;

			if (AddValuList (1, bank) is Grasshopper.Kernel.Special.GH_ValueList list) list.ListMode = Grasshopper.Kernel.Special.GH_ValueListMode.DropDown;
		}

		public override void OnDoubleClick () {
			// Set before the base call so the flag is in place when the solve that adds the list
			// runs.
			addflag = true;
			base.OnDoubleClick ();
		}

		/// <summary>
		/// Provides an Icon for every component that will be visible in the User Interface.
		/// Icons need to be 24x24 pixels.
		/// </summary>
		protected override System.Drawing.Bitmap Icon => Properties.Resources.vertex_metadata;

		/// <summary>
		/// Gets the unique ID for this component. Do not change this ID after release.
		/// </summary>
		public override Guid ComponentGuid => new Guid ("d7093d8f-5492-4f72-824a-2a0a94a7163d");
	}
}
