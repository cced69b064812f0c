#region Using Directives

using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

#endregion

namespace LegoPod.Template_Components {
	public abstract class LegoPod_Component : Grasshopper.Kernel.GH_Component {
		#region Fields

		/// <summary>
		/// Captures a quoted word key and its value up to the next comma, quote or closing brace,
		/// so values holding commas or nested objects are cut short.
		/// </summary>
		private static readonly Regex pattern = new Regex (@"""(?<k>\w+)"":""?(?<v>[^,""}]+)");

		#endregion

		/// <summary>
		/// Every component sits in the main category; Cats picks the subcategory, by its resource
		/// name where one exists, else by the Cats name.
		/// </summary>
		protected LegoPod_Component (string name, string nickname, string description, Kernel.Cats category)
			: base (name, nickname, description, Properties.Resources.t_MainCat, SubCategory (category)) { }

		private static string SubCategory (Kernel.Cats category) {
			switch (category) {
				case Kernel.Cats.Text: return Properties.Resources.tp_Text;
				case Kernel.Cats.Atts: return Properties.Resources.tp_Attribute;
				case Kernel.Cats.Blocks: return Properties.Resources.tp_Blocks;
				case Kernel.Cats.Odds: return Properties.Resources.tp_Odd;
				default: return category.ToString ();
			}
		}

		/// <summary>
		/// ToDictionary throws on a repeated key, so JSON text that names the same key twice fails
		/// instead of keeping one value.
		/// </summary>
		public static Dictionary<string, string> JsonDictionary(string json) =>
			pattern.Matches (json).Cast<Match> ().Select (o => o.Groups).ToDictionary (t => t["k"].Value, t => t["v"].Value);
	}
}
