/*
 * Lists the instance references in the active document that use a given block definition. Scan
 * groups every instance reference by its definition Id into InstanceBank. It runs on double-click
 * and before a solution while Activate is set. SolveInstance only looks the input Id up in that
 * map, so instances added later appear only after the next scan.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using LegoPod.Params;
using LegoPod.Template_Components;
using Rhino;
using Rhino.DocObjects;
using Grasshopper.Kernel.Types;
using LegoPod.Kernel;
using Grasshopper.Kernel.Parameters;

using LegoPod.Text;
namespace LegoPod.Blocks
{
    public class Block_Instance_List : GH_Component_With_Button
    {
        public Block_Instance_List()
            : base("Instance List", "InstanceList", "Retrieves the list of the instance_definitions in the current document", "SCAN", Cats.Blocks)
        { }

        public override GH_Exposure Exposure => Exposurium.InstanceTools;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Block_Definition(), "Definitions", "D", "Block Definition", GH_ParamAccess.item);
            pManager[0].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Block_Instance(), "Instances", "I", "Block Instance Lists", GH_ParamAccess.list);
        }


        Dictionary<Guid,List<InstanceObject>>  InstanceBank = new Dictionary<Guid, List<InstanceObject>>();
        public override void OnDoubleClick()
        {
            // Double-clicking also attaches a value list of definition names to the Definitions
            // input before rescanning.
            AddValuList(0, BlockDefGoo.GetNameList());
            Scan();
        }
        protected override void BeforeSolveInstance()
        {
            if (Activate) Scan();
        }

        void Scan()
        {
            // Replaces the whole map rather than merging into it, so definitions whose instances
            // were all deleted drop out; each list keeps the order FindByObjectType returns.
            InstanceBank = Server.ActiveRhinoDoc.Objects
                .FindByObjectType(ObjectType.InstanceReference)
                .Cast<InstanceObject>()
                .GroupBy(i => i.InstanceDefinition.Id)
                .ToDictionary(i => i.Key, i => i.ToList());

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            BlockDefGoo input = null;
            if (!DA.GetData(0, ref input)) return;
            Guid id = input.ID;
            // A definition with no instances has no key, and that is what selects the not-found
            // message; an empty input returns earlier with no output.
            if (InstanceBank.ContainsKey(id))
            {
                DA.SetDataList(0, InstanceBank[id]);
                return;
            }
            AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Couldn't find any instance of " + input.Value.Name + " Definition");
        }

        protected override Bitmap Icon
        { get { return Properties.Resources.Instance_List; } }

        public override Guid ComponentGuid
        { get { return new Guid("57cfcfd9-29a7-4abc-91e8-30a44e5ce225"); } }
    }
}
