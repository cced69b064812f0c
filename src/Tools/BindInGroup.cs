/*
 * Puts referenced Rhino objects into a group of the active Rhino document, either once per
 * activation or on every solve while input A is true. SolveInstance records the given objects in
 * _history and creates or extends a group, and OnDoubleClick later reselects those same objects.
 * With a name, an existing group of that name is reused, so repeated solves add to one group
 * instead of making a new one each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using LegoPod.Kernel;
using Grasshopper.Kernel.Parameters;
using LegoPod.Template_Components;
using Rhino.DocObjects.Tables;
using LegoPod.Properties;

namespace LegoPod.Tools
{
    /// <summary>
    /// Groups reference geometries in rhino scene.
    /// </summary>
    public class BindInGroup : GH_Component_With_Button
    {
        /// <summary>
        /// Index of the group touched by the last grouping solve, taken from Find or Add.
        /// </summary>
        private int _index;
        private List<Guid> _history = new List<Guid>();

        #region Constructors
        public BindInGroup() : base("Group", "Group",
            "Group reference geometries in rhino scene\n" +
            "Either click on component's group button to activate it for once, " +
            "or set (A)Constant Activation True to group all geometries " +
            "immediately when they're defined as (G) inputs",
            butname: "Group!", cat: Cats.Odds)
        { }
        #endregion
        #region Properties
        protected override System.Drawing.Bitmap Icon => Resources.Group;
        public override Guid ComponentGuid => new Guid("{B3083E4C-D7BC-4009-B6BD-6CC7E4C7D270}");

        #endregion
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Guid(), "Rhino Geometry", "G",
                "Reference Geometries in rhino to Group",
                GH_ParamAccess.list);
            pManager.AddTextParameter("Group Name", "N", "Optional name for the group",
                GH_ParamAccess.item);
            pManager.AddBooleanParameter("Active", "A", "Constant Activation",
                GH_ParamAccess.item, false);
            pManager[1].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        { }
        public override void OnDoubleClick()
        {
            var doc = Server.ActiveRhinoDoc;
            // Selects the objects of the last solve that passed the activation check; before any
            // such solve the list is empty and nothing is selected.
            _history.ForEach(i => doc.Objects.Select(i));
        }
        protected override void SolveInstance(IGH_DataAccess da)
        {
            var a = false;
            da.GetData(2, ref a);
            // Nothing is grouped or recorded unless A is true or the inherited Activate flag is
            // set.
            if (!a && !Activate) return;
            var guids = new List<Guid>();
            var name = "";
            da.GetDataList(0, guids);
            _history = guids.ToList();
            var namesavailable = da.GetData(1, ref name);
            var groups = Server.ActiveRhinoDoc.Groups;
            if (namesavailable)
            {
                _index = groups.GroupNames(true).Contains(name)
                   ? groups.Find(name)
                   : groups.Add(name);
                groups.AddToGroup(_index, guids);
            }
            else _index = groups.Add(guids);
        }
    }
}
