using Grasshopper.Kernel;

using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using LegoPod.Kernel;

using System;
using System.Drawing;
using System.Collections.Generic;
using LegoPod.Params;
using LegoPod.Template_Components;


namespace LegoPod.Blocks
{
    /// <summary>
    /// Defines the rename block.
    /// </summary>
    public class Block_Rename : GH_Component_With_Button
    {
        /// <summary>
        /// Pending renames gathered across all solve iterations; the document is only touched once,
        /// after the whole solution has run.
        /// </summary>
        List<BlockModif> bank = new List<BlockModif>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Block_Rename"/> class.
        /// </summary>
        public Block_Rename()
            : base("Rename Block", "RenameBlock", "Edit a Block's' name and description", Kernel.Cats.Blocks)
        {
        }
        /// <summary>
        /// Registers the input parameters.
        /// </summary>
        /// <param name="pManager">The p manager.</param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Params.Param_Block_Definition());
            pManager.AddTextParameter("Name", "N", "Optional Block new name", GH_ParamAccess.item);
            pManager.AddTextParameter("Description", "D", "Optional new Block Description", GH_ParamAccess.item);

            pManager[0].Optional = true;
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

        public override GH_Exposure Exposure
        {
            get
            {
                return Text.Exposurium.BlockTools;
            }
        }
          
        /// <summary>
        /// Module for calculation
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            // Emptied before each solution so edits from an earlier run are not committed again.
            bank.Clear();
        }
        /// <summary>
        /// Solves the instance.
        /// </summary>
        /// <param name="DA">The da.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Without the button being active nothing is queued, so the component is inert by
            // default.
            if (!Activate) return;

            BlockDefGoo def = null;
            // Without a definition nothing is queued.
            if (!DA.GetData(0, ref def)) return;
            // A name or description left empty keeps the definition's own.
            string name = def.Value.Name;
            string desc = def.Value.Description;
            DA.GetData(1, ref name);
            DA.GetData(2, ref desc);

            bank.Add(new BlockModif(def.Value.Index, name, desc));
        }
        protected override void AfterSolveInstance()
        {
            if (!Activate)
                return;

            // Modifications are applied in queue order, so when two items target the same index
            // the last one wins.
            InstanceDefinitionTable table = Server.ActiveRhinoDoc.InstanceDefinitions; 
            bank.ForEach(i => i.Commit(table));

        }
        /// <summary>
        /// Gets the component icon.
        /// </summary>
        /// <value>The icon.</value>
        protected override Bitmap Icon
        {
            get
            {
                return Properties.Resources.Rename_BlockName;
            }
        }
        /// <summary>
        /// Gets the component unique identifier.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("986cb469-9852-4287-8cb6-3c95b5721f11"); }
        }
        private class BlockModif
        {
            public int Index;
            public string Name;
            public string Description;
            public BlockModif(int index, string name, string description)
            {
                this.Index = index;
                this.Name = name;
                this.Description = description;
            }

            public bool Commit(InstanceDefinitionTable table)
            {
               // The return value is ignored by the caller, so a failed modify is silently
               // skipped.
               return table.Modify(Index, Name, Description, true);
            }
        }
    }
}
