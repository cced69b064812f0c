/*
 * Adds an activation lock to a button component and runs a subclass's bake step after solving.
 * Activate is true while the lock is on, whatever the base reports. After each solve where
 * Activate is true, Backeron receives the active Rhino document inside one undo record named
 * "Bake!". The lock is held in the field, in the component's value table under the "locker" key
 * and in Live; the menu toggle and Read keep these three in step.
 */
using System;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Expressions;
using Rhino.Geometry;
using Rhino.DocObjects;

namespace LegoPod.Template_Components
{
    public abstract class GH_Component_Baker : GH_Component_With_Button
    {
        private const string locker = "locker";
        private bool _islive;

        /// <summary>
        /// Only AfterSolveInstance calls this, passing the active document with an undo record
        /// already open.
        /// </summary>
        protected abstract void Backeron(Rhino.RhinoDoc doc);
        private string backbutname = "";

        protected GH_Component_Baker(string name, string nickname, string des, string butname, Kernel.Cats c)
            : base(name, nickname, des, butname, c)
        {
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendItem(menu, "Activation Lock", Locker, true, IsLive);
            Menu_AppendSeparator(menu);
        }

        private void Locker(object sender, EventArgs e)
        {
            RecordUndoEvent("Lock Activation");
            IsLive = !IsLive;
            // Re-solving at once lets the new Activate state decide whether Backeron runs.
            ExpireSolution(true);
        }

        public bool IsLive
        {
            get { return _islive; }
            set
            {
                _islive = value;
                SetValue(locker, value);
                backbutname = ButName;
                Live = value;
            }
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // The lock flag is read once the base has restored the value table, and the button
            // shows it as the menu's toggle does.
            var read = base.Read(reader);
            Live = _islive = GetValue(locker, false);
            return read;
        }

        protected sealed override void AfterSolveInstance()
        {
            if (!Activate) return;

            var doc = LegoPod.Kernel.Server.ActiveRhinoDoc;

            var undorec = doc.BeginUndoRecord("Bake!");
            Backeron(doc);
            doc.EndUndoRecord(undorec);

        }

        public override bool Activate => IsLive || base.Activate;
    }
}
