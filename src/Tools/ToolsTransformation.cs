/*
 * Collects geometry ids and transforms during a solve and applies them to the Rhino document
 * later, through Task. BeforeSolveInstance empties both lists, and each SolveInstance call appends
 * one id and its transform at the same index. Task then walks the pairs, transforms each object
 * and clears the lists.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using LegoPod.Kernel;
using LegoPod.Template_Components;
using LegoPod.Properties;
using Rhino;

namespace LegoPod.Tools
{
    public class ToolsTransformation : GH_Component_ExpiredDuringSolution
    {
        /// <summary>
        /// Parallel to _Guid_history: entry i is the transform for id i.
        /// </summary>
        readonly List<Transform> _xs = new List<Transform>();
        public List<Guid> _Guid_history = new List<Guid>();

        #region Constructors
        public ToolsTransformation()
            : base("Transform", "Xform",
                "Click on Xform Button to Transform a geometry in rhino by a transform information", butname: "Perform!", c: Cats.Odds)
        { }
        #endregion
        #region Properties
        protected override System.Drawing.Bitmap Icon => Resources.xform;
        public override Guid ComponentGuid => new Guid("{9d88571d-f47e-4dbc-b641-62de283a38aa}");

        #endregion

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Grasshopper.Kernel.Parameters.Param_Guid(),
                "Rhino Geometry", "G", "Geometry to transform", GH_ParamAccess.item);
            pManager.AddTransformParameter("Transform", "X", "Transformation Data", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }
        protected override void BeforeSolveInstance()
        {
            _Guid_history.Clear();
            _xs.Clear();
        }
        protected override void SolveInstance(IGH_DataAccess da)
        {
            Guid _guid = new Guid();
            Transform x = new Transform();
            da.GetData(0, ref _guid);
            // An object without a transform is skipped, not collapsed by the empty matrix.
            if (!da.GetData(1, ref x))
                return;
            _Guid_history.Add(_guid);
            _xs.Add(x);
        }

        public override void Task(RhinoDoc doc)
        {
            // An id given twice gets both transforms, in input order.
            for (int i = 0; i < _Guid_history.Count; i++)
            {
                // true deletes the original, so the object is moved instead of copied.
                doc.Objects.Transform(_Guid_history[i], _xs[i], true);
            }
            // Clearing makes a second Task call do nothing until the next solve refills the lists.
            _xs.Clear();
            _Guid_history.Clear();
        }
    }
}
