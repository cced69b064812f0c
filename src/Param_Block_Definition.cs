/*
 * A parameter that holds block definitions. Its prompts let the user pick block instances in
 * Rhino, then store the definition each instance refers to, wrapped in BlockDefGoo, rather than
 * the instance itself.
 */
using LegoPod.Params;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Input;
using Grasshopper.Kernel;

namespace LegoPod.Params
{
    public class Param_Block_Definition : LegoPersistanceParam<BlockDefGoo>
    {
        public Param_Block_Definition() :
            base("Represents Block-Definition")
        {
        }

        public override Guid ComponentGuid => new Guid("{979E630E-412D-4E73-A119-A595D27B7E3B}");

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.B_Param;
            }
        }

        protected override GH_GetterResult Prompt_Plural(ref List<BlockDefGoo> values)
        {
            // Picks are filtered to instance references and an empty pick is accepted; a null
            // result is reported as a cancel.
            RhinoGet.GetMultipleObjects("Select some RhinoBlock objects", true, ObjectType.InstanceReference, out var objects);
            if (objects == null)
                return GH_GetterResult.cancel;

            var Blocks = objects
                .Select(i => i.Object()).Cast<InstanceObject>()
                .Select(i => i.InstanceDefinition).ToList();

            // Distinct drops definitions that compare equal, so several picked instances of one
            // block can yield a single value.
            values = Blocks
                .Distinct()
                .Select(i => { return new BlockDefGoo(i); })
                .ToList();
            return GH_GetterResult.success;
        }
        protected override GH_GetterResult Prompt_Singular(ref BlockDefGoo value)
        {
            RhinoGet.GetOneObject("Select a RhinoBlock object", true, ObjectType.InstanceReference, out var objects);
            if (objects == null)
                return GH_GetterResult.cancel;

            // The InstanceReference filter means the picked object is an InstanceObject, and its
            // definition becomes the value.
            var Block = (InstanceObject) objects.Object();


            value = new BlockDefGoo(Block.InstanceDefinition);
            return GH_GetterResult.success;
        }
    }
}
