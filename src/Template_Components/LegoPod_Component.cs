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
		/// ToDictionary throws on a repeated key, so JSON text that names the same key twice fails
		/// instead of keeping one value.
		/// </summary>
		public static Dictionary<string, string> JsonDictionary(string json) =>
			pattern.Matches (json).Cast<Match> ().Select (o => o.Groups).ToDictionary (t => t["k"].Value, t => t["v"].Value);
	}
}
