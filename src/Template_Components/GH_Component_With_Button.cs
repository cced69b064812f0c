/*
 * Gives components a button: the attribute is created with the component, and Activate reports
 * whether the button is pushed.
 */
using LegoPod.Attributes;
using LegoPod.Kernel;

namespace LegoPod.Template_Components {
	public abstract class GH_Component_With_Button : GH_Component_With_Reset {
		public int    Count;
		protected AttButt buttonAtt;
		public string ButName = "Commit";

		public GH_Component_With_Button(string name, string nickname, string des, Cats cat) : base (name, nickname, des, cat) { }

		public GH_Component_With_Button(string name, string nickname, string des, string butname, Cats cat) : base (name, nickname, des, cat) =>
			ButName = butname;

		public override void CreateAttributes () {
			m_attributes = new AttButt (this);
			buttonAtt = m_attributes as AttButt;
		}

		/// <summary>
		/// buttonAtt is assigned only in CreateAttributes, so this throws if read before attributes
		/// exist.
		/// </summary>
		public virtual bool Activate => buttonAtt.Pushed;

		public bool Live { get; set; }

		public override void OnDoubleClick () { }
	}
}
