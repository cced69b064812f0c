/*
 * Finds every placement of a named nested block inside a given instance and outputs each as a
 * world-space plane. SolveInstance stores the sought definition's name in the search field.
 * Investigator then walks the instance's definition recursively, composing transforms level by
 * level.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using LegoPod.Params;
using LegoPod.Template_Components;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using LegoPod.Kernel;
using Grasshopper.Kernel.Parameters;
using LegoPod.Text;
namespace LegoPod.Blocks
{
    public class Extract_Nested_Location : LegoPod_Component
    {
        public Extract_Nested_Location()
            : base("Discover Nested Blocks", "DiscoverNested", "Recursively finds the location of requested nested blocks within a given Instance", Cats.Blocks) { }
        public override GH_Exposure Exposure => Exposurium.InstanceTools;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Params.Param_Block_Instance() { Description = "The instance within which the requested block item will be found" });
            pManager.AddParameter(new Param_Block_Definition() { Description = "The nested block to search for within the instance" });
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_PlaneParam("Plane", "P", "The location of found items", GH_ParamAccess.list);
        }

        /// <summary>
        /// Shared with Investigator across the recursion; it is set anew on every solve before the
        /// walk starts.
        /// </summary>
        string search;
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Block_Instance instance = null;
            BlockDefGoo definition = null;
            // A missing instance or definition item gives no planes for it.
            if (!DA.GetData(0, ref instance) || !DA.GetData(1, ref definition)) return;
            search = definition.Name;
            DA.SetDataList(0, Investigator(instance.DEF.Value, instance.Xform));
        }

        /// <summary>
        /// Only instance objects are visited; plain geometry is ignored. A match adds a plane and
        /// is not searched further, so a same-named block nested inside a match is not reported. A
        /// non-match is searched one level down.
        /// </summary>
        List<Plane> Investigator(InstanceDefinition def, Transform t)
        {
            var objects = def.GetObjects().Where(i => i is InstanceObject).Cast<InstanceObject>().ToList();
            if (objects.Count == 0) return new List<Plane>();

            List<Plane> planes = new List<Plane>();
            foreach (var item in objects)
            {
                // Prefixing the parent transform puts the nested placement into world coordinates:
                // an outer instance moved by (10, 0, 0) holding a child at (2, 0, 0) gives z a
                // move of (12, 0, 0).
                var z = t * item.InstanceXform;
                // Names are compared with ordinal, case-sensitive equality, so "Door" does not
                // match "door".
                if (item.InstanceDefinition.Name == search)
                {
                    Plane temp = Plane.WorldXY;
                    temp.Transform(z);
                    planes.Add(temp);
                }
                else planes.AddRange(Investigator(item.InstanceDefinition, z));
            }
            return planes;
        }

        protected override Bitmap Icon
        { get { return Properties.Resources.Extract_Nested_Blocks; } }

        public override Guid ComponentGuid
        { get { return new Guid("84b062a8-44e7-4faf-b5f2-393e8d46f781"); } }
    }
}
