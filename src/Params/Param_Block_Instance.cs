/*
 * A Grasshopper parameter that holds block instance values, lets the user pick instance objects in
 * Rhino and bakes every stored item into a document. Prompting wraps each picked InstanceObject in
 * a GH_Block_Instance, and baking flattens the data tree and collects the id of each baked item in
 * order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using LegoPod.Params;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using LegoPod.Text;
using Rhino.Input;

// ReSharper disable once CheckNamespace
namespace LegoPod.Params
{
    public class Param_Block_Instance : LegoGeometricParam<GH_Block_Instance>
    {
        public Param_Block_Instance() : base("Instance Reference ;Enable to cast into:\n" +
                                             "Block-Definition, Transform, Plane and Point  ") { }
        public override Guid ComponentGuid
        {
            get { return new Guid("{979E639E-412D-4E73-A119-A595D27B7E4B}"); }
        }

        protected override Bitmap Icon
        {
            get { return Properties.Resources.Instance; }
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_Block_Instance value)
        {
            ObjRef o;
            // The picked object is wrapped below; any exception while doing so ends the prompt
            // with accept instead of success.
            RhinoGet.GetOneObject("Select a Rhino instance object", true, ObjectType.InstanceReference, out o);
                try
                {
                    value = new GH_Block_Instance(o.Object() as InstanceObject);
                    return GH_GetterResult.success;
                }
                catch (Exception)
                {
                    
                    return GH_GetterResult.accept;
                }
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_Block_Instance> values)
        {
            ObjRef[] o;
            try
            {
                // Several instance references are picked, and each is wrapped; any exception from
                // picking or wrapping falls through to accept.
                RhinoGet.GetMultipleObjects("Select some RhinoBlock objects", false, ObjectType.InstanceReference, out o);

                values = o.Select(i => new GH_Block_Instance((i.Object() as InstanceObject))).ToList();
                        return GH_GetterResult.success;
            }
            catch (Exception)
            {
            }
            
                return GH_GetterResult.accept;
        }

        public override void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            // One attributes object on the active document's current layer is built once and
            // shared by all items baked here.
            ObjectAttributes att = GH_Attribute.BaseAtt;
            obj_ids.AddRange(m_data.FlattenData().Select(i =>
            {
                Guid id;
                i.BakeGeometry(doc, att, out id);
                return id;
            }));
        }

        public override void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            // Each item in the flattened tree is baked with the given attributes, and its new id
            // is appended in the same order.
            obj_ids.AddRange(m_data.FlattenData().Select(i =>
            {
                Guid id;
                i.BakeGeometry(doc, att, out id);
                return id;
            }));
        }


    }
}
