/*
 * Counts how many instances of one block definition sit inside another, at any depth.
 * SolveInstance stores the nested input's name in the search field. Investigator then walks the
 * wrapper's objects recursively, adding to a counter passed by reference. Matching is by
 * definition name only. A matched instance is counted but not opened, while every other instance
 * is descended into.
 */
using System;
using System.Linq;

using Rhino.DocObjects;

using Grasshopper.Kernel;
using LegoPod.Template_Components;
using System.Drawing;
using LegoPod.Kernel;
using LegoPod.Params;

namespace LegoPod.Blocks
{
    public class Block_Instance_NestedCount : LegoPod_Component
    {
        /// <summary>
        /// Name to match. SolveInstance sets it before each walk, and Investigator reads it on
        /// every level of the recursion.
        /// </summary>
        string search;
        public Block_Instance_NestedCount() : base("Nested Count", "NestedCount",
                          "Calculate recursively the number of all requested nested-block within a wrapper-block",
                          Cats.Blocks)
        {

        }
        public override GH_Exposure Exposure
        {
            get
            {
                return Text.Exposurium.InstanceTools;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Block_Definition(), "Wrapper", "W", "The wrapper-block to search within", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Block_Definition(), "Nested", "N", "The nested-block to search for", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_IntegerParam("Number","N", "The number of found nested blocks within the wrapper");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Build Definition from Param
            Params.BlockDefGoo wrapper = null;
            Params.BlockDefGoo nested = null;
            // Get Data from Inputs
            if (!DA.GetData(0, ref wrapper) || !DA.GetData(1, ref nested)) return;
            search = nested.Name;

            // Output bits
            int res = 0;
            Investigator(wrapper.Value, ref res);
            DA.SetData(0, res);
        }
        /// <summary>
        /// Example: the wrapper holds two A instances and one B, and B holds three A. Searching for
        /// A counts 2 at the top and 3 inside B, giving 5. Instances of the same definition reached
        /// through different branches are each counted.
        /// </summary>
        private void Investigator(InstanceDefinition def ,ref int res )
        {
            var list = def.GetObjects().Where(i => i as InstanceObject != null).Cast<InstanceObject>().ToList();
            if (list.Count == 0)
                return;

            foreach (var i in list)
            {
                if(i.InstanceDefinition.Name == search)
                {
                    res = res + 1;
                }

                else
                {
                    Investigator(i.InstanceDefinition, ref res);
                    
                }
            }
        }
        protected override Bitmap Icon
        {
            get
            {
                return Properties.Resources.Nested_Count;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("10e4b152-421e-4469-b946-219828c12bc7"); }
        }
    }
}
