/*
 * Writes key/value pairs into a block definition's user dictionary when the component is
 * activated. SolveInstance reads the definition and two parallel lists, and pairs keys with values
 * by position. Each value is converted to something the dictionary can store, with the case chosen
 * by the value's Grasshopper wrapper type. The component has no outputs; its only effect is on the
 * definition.
 */
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using LegoPod.Kernel;
using Rhino.Collections;
using System.Collections.Generic;
using LegoPod.Template_Components;
using Grasshopper.Kernel;

using System;
using System.Drawing;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;

namespace LegoPod.Blocks
{
    /// <summary>
    /// Defines a set Meta-Data class.
    /// </summary>
    public class Block_MetaData_Set : GH_Component_With_Button
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Block_MetaData_Set"/> class.
        /// </summary>
        public Block_MetaData_Set()
            : base("Set Block Meta-Data", "SetBlockMetaData", "Put Meta-Data into a Block-Definition", "Commit!", Kernel.Cats.Atts)
        {

        }
        public override GH_Exposure Exposure
        {
            get
            {
                return Text.Exposurium.ExteraMetaData;
            }
        }
        /// <summary>
        /// Registers the input parameters.
        /// </summary>
        /// <param name="pManager">The p manager.</param>

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Params.Param_Block_Definition());
            pManager.AddTextParameter("Keys", "K", "Block Mapping-Keys", GH_ParamAccess.list);
            pManager.AddGenericParameter("Values", "V", "Block Mapping-Values", GH_ParamAccess.list);

            // Keys and values may both be left empty; the counts then match at zero and nothing is
            // written.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }
        /// <summary>
        /// Registers the output parameters.
        /// </summary>
        /// <param name="pManager">The p manager.</param>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }
        /// <summary>
        /// Solves the instance.
        /// </summary>
        /// <param name="DA">The da.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Params.BlockDefGoo def = null;
            if (!DA.GetData(0, ref def)) return;
            List<string> keys = new List<string>();
            List<IGH_Goo> values = new List<IGH_Goo>();

            DA.GetDataList(1, keys);
            DA.GetDataList(2, values);

            // This is checked before Activate, so a count mismatch is reported on every solve,
            // activated or not. Example: three keys with two values raises the warning and writes
            // nothing.
            if(keys.Count != values.Count)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,"Define the same number of keys and values");
                return;
            }
            // Without activation the inputs are still read and checked, but the dictionary is left
            // untouched.
            if (!Activate)
                return;

            // Entries are written into this dictionary; keys not listed keep whatever they already
            // held.
            ArchivableDictionary dict = def.Value.UserDictionary;

            // Set replaces any existing entry with the same key, so a key repeated in the list
            // ends up with its last value.
            for(int i = 0; i < keys.Count; i++)
            {
                // The first matching case wins, and each unwrapped Value is passed to the Set
                // overload for its type.
                switch (values[i])
                {
                    case GH_String val:
                        dict.Set(keys[i], val.Value);
                        break;
                    case GH_Line val:
                        dict.Set(keys[i], val.Value);
                        break;
                    case GH_Number val:
                        dict.Set(keys[i], val.Value);
                        break;
                    case GH_Boolean val:
                        dict.Set(keys[i], val.Value);
                        break;
                    case GH_Integer val:
                        dict.Set(keys[i], val.Value);
                        break;
                    case GH_Point val:
                        dict.Set(keys[i], val.Value);
                        break;
                    case GH_Plane val:
                        dict.Set(keys[i], val.Value);
                        break;
                    case GH_Vector val:
                        dict.Set(keys[i], val.Value);
                        break;
                    case GH_Curve val:
                        dict.Set(keys[i], val.Value);
                        break;
                    case GH_Guid val:
                        dict.Set(keys[i], val.Value);
                        break;
                    case GH_Interval val:
                        dict.Set(keys[i], val.Value);
                        break;
                    case GH_Mesh val:
                        dict.Set(keys[i], val.Value);
                        break;
                    case GH_Transform val:
                        dict.Set(keys[i], val.Value);
                        break;
                    // A rectangle is stored as its NURBS curve rather than as a rectangle value.
                    case GH_Rectangle val:
                        dict.Set(keys[i], val.Value.ToNurbsCurve());
                        break;
                    // Any other wrapper type, such as a Brep or a colour, stores the text "NA"
                    // under the key instead of failing, so the key still appears.
                    default:
                        dict.Set(keys[i], "NA");
                        break;
                }
            }
        }
        /// <summary>
        /// Gets the component icon.
        /// </summary>
        /// <value>The icon.</value>
        protected override Bitmap Icon
        {
            get
            {
                return Properties.Resources.Set_Block_Meta_Data;
            }
        }
        /// <summary>
        /// Gets the component unique identifier.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("632c8255-9f86-41a2-8bad-aa13fdfc6e47"); }
        }
    }
}
