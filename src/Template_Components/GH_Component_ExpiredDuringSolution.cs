/*
 * Defers a component's document edits until outside its solve. If the button was pushed,
 * AfterSolveInstance hooks the next SolutionStart. That handler unhooks itself, runs Task inside
 * one undo record, clears the flag and schedules a new solution.
 */
#region Using Directives

using GH = Grasshopper.Kernel;
using Rhino;
using Rhino.Collections;
using Point = System.Drawing.Point;
using Grasshopper.Kernel;
using Rhino.Geometry;


#endregion

namespace LegoPod.Template_Components {
	public abstract class GH_Component_ExpiredDuringSolution : GH_Component_With_Button {
		#region Fields

		protected bool NormalActiviate;

		#endregion

		protected GH_Component_ExpiredDuringSolution (string name, string nickname, string description, string butname, Kernel.Cats c) : base (name, nickname, description, butname, c) { }

		protected override void AfterSolveInstance() {
			NormalActiviate = Activate;
			if (!NormalActiviate) {
				return;
			}

			OnPingDocument ().SolutionStart += OnSolutionStart;

		}

		private void OnSolutionStart(object sender, GH.GH_SolutionEventArgs e) {
			// Unhooking first makes each arming run Task at most once.
			e.Document.SolutionStart -= OnSolutionStart;
			if (!NormalActiviate) {
				return;
			}

			var doc = Kernel.Server.ActiveRhinoDoc;
			var rec = doc.BeginUndoRecord ("Heteroptera " + NickName);
			Task (doc);
			doc.EndUndoRecord (rec);
			NormalActiviate = false;
			// Re-solves after 10 ms so downstream components see the changed document.
			e.Document.ScheduleSolution (10);

		}

		public abstract void Task(RhinoDoc doc);
	}
}
