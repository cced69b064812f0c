/*
 * Grasshopper parameter holding GH_Dictionary items, registered under a fixed component GUID.
 */
using System;
using Grasshopper.Kernel;

namespace LegoPod.Params
{
    class Param_Dictionary : LegoParam<GH_Dictionary>
    {
        public Param_Dictionary() 
            : base("Wrapper of an user-dictionary") {}

        public override Guid ComponentGuid 
            => new Guid("{0F9F433C-FEA5-453F-B27F-E476B8DB7F1D}");
    }
}
