using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Grasshopper.GUI;
using LegoPod.Properties;
using Rhino;
using Rhino.Geometry;
using Rhino.FileIO;
using Rhino.Input;
using Rhino.Octree;
using Rhino.Render;

namespace LegoPod.Params
{
    /// <summary>
    /// Represents a rhino object attribute param.
    /// </summary>
    public class Param_Attribute : LegoPersistanceParam<GH_Attribute>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Param_Attribute"/> class.
        /// </summary>
        public Param_Attribute() : base("Object Attribute, Castable from:\n Strings: ObjectName, or Layername if the string is starting with '%'\n Color: Object Color \n Shader: Object Material\n Number or Integer: Line Thickness\n Reference Object: Extract the attribute from the object\n GUID: Extract the attribute from the object with the ID") { }


        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{60A0569D-5B5F-469E-8367-B58CD123455B}");

        protected override Bitmap Icon => Resources.AttParam2;

        /// <summary>
        /// Look up a single object on the most relevant Rhino object.
        /// </summary>
        /// <param name="value">Value returned by this operation.</param>
        /// <returns>A result code noting the return value and success or failure of this getter.</returns>
        protected override GH_GetterResult Prompt_Singular(ref GH_Attribute value)
        {
            try
            {
                ObjRef obj_ref;
                // The return code is ignored; when the user cancels, obj_ref stays null, and the
                // catch below turns the resulting exception into cancel.
                RhinoGet.GetOneObject("Select an object to get attribute from", true, ObjectType.AnyObject, out obj_ref);
                var obj = obj_ref.Object();
                // Wraps the object's attribute data from the time it was picked; later changes to
                // the object are not followed.
                value = new GH_Attribute(obj.Attributes);

                return GH_GetterResult.success;
            }
            catch (Exception)
            {
                return GH_GetterResult.cancel;
            }
        }
        /// <summary>
        /// Look up objects on the most relevant Rhino object.
        /// </summary>
        /// <param name="values">Value returned by this operation.</param>
        /// <returns>A result code noting the return value and success or failure of this getter.</returns>
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Attribute> values)
        {
            try
            {
                ObjRef[] obj_ref;
                RhinoGet.GetMultipleObjects("Select some objects to get attribute from", true, ObjectType.AnyObject, out obj_ref);

                // Every picked reference has to resolve to an object; a cancel leaves the array
                // null and falls into the catch.
                values = obj_ref.Select(i => i.Object()).Select(i => new GH_Attribute(i.Attributes)).ToList();

                return GH_GetterResult.success;
            }
            catch (Exception)
            {
                return GH_GetterResult.cancel;
            }
        }
    }
}
