using Grasshopper.Kernel;

using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

using LegoPod.Kernel;

using System;
using System.Drawing;
using System.Collections.Generic;
using LegoPod.Params;
using LegoPod.Template_Components;
using Rhino.Geometry;

namespace LegoPod.Blocks
{
    /// <summary>
    /// Class Block_Replace.
    /// </summary>
    public class Block_Replace : GH_Component_With_Button
    {
        /// <summary>
        /// Last queued replacement; replacements holds all of them until AfterSolveInstance.
        /// </summary>
        GH_Block_Instance replacement;
        List<GH_Block_Instance> replacements = new List<GH_Block_Instance>();
        /// <summary>
        /// Initializes a new instance of the <see cref="Block_Replace"/> class.
        /// </summary>
        public Block_Replace()
            : base("Replace Block", "BlockReplace", "Replace a Block Instance with another definition and optional applying transform", "Replace", Kernel.Cats.Blocks)
        {
        }
        /// <summary>
        /// Registers the input parameters.
        /// </summary>
        /// <param name="pManager">The p manager.</param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Params.Param_Block_Instance(), "Instance", "A", "The Instance to be replace with another", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Block_Definition(), "Block", "B", "Block definition with which the the object will be replaced ", GH_ParamAccess.item);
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
        /// Solves the instance.
        /// </summary>
        /// <param name="DA">The da.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!Activate) return;

            // Replacements always carry blank attributes; only the definition and the target
            // reference are used.
            ObjectAttributes att = new ObjectAttributes();

            // Input data
            BlockDefGoo def = null;
            // Instantiated so GetData has a target, but when input 0 is empty it keeps an unset
            // ReferenceID.
            GH_Block_Instance res = new GH_Block_Instance();

            DA.GetData(0, ref res);
            if (!DA.GetData(1, ref def)) return;

            // The transform is unset because the replacement keeps the existing object's
            // placement.
            replacement = new GH_Block_Instance(def.ID, att, Transform.Unset);
            // The new definition is tied to the document object being replaced.
            replacement.ReferenceID = res.ReferenceID;

            replacements.Add(replacement);
            

        }
        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            // Cleared per solution so earlier replacements are not repeated.
            replacements.Clear();
        }
        protected override void AfterSolveInstance()
        {
            if (!Activate)
                return;

            ObjectTable doc = LegoPod.Kernel.Server.ActiveRhinoDoc.Objects;
            // Replaces in place by object id; the boolean result from each call is not checked.
            replacements.ForEach(i => doc.ReplaceInstanceObject(i.ReferenceID, i.DEF.Index));
        }
        /// <summary>
        /// Gets the component icon.
        /// </summary>
        /// <value>The icon.</value>
        protected override Bitmap Icon
        {
            get
            {
                return Properties.Resources.Replace_Block;
            }
        }
        /// <summary>
        /// Double clicking the component will enable a drop down value list in box with all available blocks
        /// </summary>
        public override void OnDoubleClick()
        {
            // Input 1 is the target definition, so the value list is attached there.
            AddValuList(1, BlockDefGoo.GetNameList());
        }
        /// <summary>
        /// Gets the component unique identifier.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("fe88ce5b-6683-45ff-9c61-b4b518762ee1"); }
        }
    }
}
