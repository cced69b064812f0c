/*
 * Base for the plugin's parameters. It places each under LegoPod › Params at secondary exposure
 * with a shared icon, names it from its own type through LegoExt.ParamName, and uses the name's
 * first letter as nickname.
 */
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using LegoPod.Kernel;
using LegoPod.Properties;

namespace LegoPod.Params {
    public abstract class LegoParam<T> : GH_Param<T> where T : class, IGH_Goo {
        protected LegoParam(string description) : base(new GH_InstanceDescription("N", "", description, "LegoPod",
                                                                      "Params")) {
            Name     = LegoExt.ParamName(GetType());
            NickName = Name.Substring(0, 1);
        }

        protected sealed override Bitmap Icon => Resources.paramdic;

        public sealed override GH_Exposure Exposure => GH_Exposure.secondary;
    }
}
