using System;
using System.Collections.Generic;
using LegoPod.Params;
using LegoPod.Template_Components;
using LegoPod.Kernel;
using Rhino.DocObjects;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using System.Drawing;

namespace LegoPod.Blocks
{   
    /// <summary>
    /// Defines the abstract Insert class. 
    /// </summary>
    public abstract class GH_Component_Insert : GH_Component_With_Reset
    {
        /// <summary>
        /// The running transform instance
        /// </summary>
        public Transform X;
        /// <summary>
        /// The object attributes
        /// </summary>
        private ObjectAttributes Defatt;
        /// <summary>
        /// Per-iteration attributes; reset to the default at the start of every Init so values
        /// never leak from one item to the next.
        /// </summary>
        private ObjectAttributes att;
        /// <summary>
        /// Initializes a new instance of the <see cref="GH_Component_Insert"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="nickname">The nickname.</param>
        /// <param name="Desc">The desc.</param>
        protected GH_Component_Insert(string name, string nickname, string Desc) : base(name, nickname, Desc, Kernel.Cats.Blocks) { }       
        /// <summary>
        /// Initializes a new instance of the <see cref="GH_Component_Insert"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="nickname">The nickname.</param>
        /// <param name="Desc">The desc.</param>
        /// <param name="butname">The butname.</param>
        /// <param name="c">The c.</param>
        protected GH_Component_Insert(string name, string nickname, string Desc, string butname, Kernel.Cats c) : base(name, nickname, Desc, c) { }
        /// <summary>
        /// The master features for the hideable output
        /// </summary>
        private readonly List<String> G_features = new List<String>() { "None", "Block", "Object Name", "Object Color", "Object Layer", "Location" };
        // List of the block instances outputs made by this component

        /// <summary>
        /// The instance tree
        /// </summary>
        private GH_Structure<GH_Block_Instance> InstanceTree = new GH_Structure<GH_Block_Instance>();

        /// <summary>
        /// The instances
        /// </summary>
        public List<GH_Block_Instance> instances = new List<GH_Block_Instance>();
    
        /// <summary>
        /// The definition
        /// </summary>
        public BlockDefGoo def = new BlockDefGoo();

        /// <summary>
        /// Double clicking the component will enable a drop down value list in box with all available blocks
        /// </summary>
        public override void OnDoubleClick()
        {
            // Input 0 is the definition, so the value list feeds it the names of the available
            // blocks.
            AddValuList(0, BlockDefGoo.GetNameList());
        }

        /// <summary>
        /// The pack
        /// </summary>
        List<GH_Block_Instance> Pack = new List<GH_Block_Instance>();
        /// <summary>
        /// The ar pack
        /// </summary>
        List<GH_Block_Instance> ArPack = new List<GH_Block_Instance>();


        /// <summary>
        /// Grouping Mode toggger
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        void EC(object sender, EventArgs e)
        {
            RecordUndoEvent("Grouping Mode");
            // Flips the stored "G-All" flag; the undo record is made first so the toggle can be
            // reverted.
            SetValue("G-All",!GetValue("G-All", false));
            ExpireSolution(true);
        }
        /// <summary>
        /// Gross Exposure Control
        /// </summary>
        /// <value>The exposure.</value>
        public override GH_Exposure Exposure
        {
            get
            {
                return Text.Exposurium.Native;
            }
        }
        /// <summary>
        /// Registers the input parameters.
        /// </summary>
        /// <param name="pManager">The p manager.</param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Block_Definition(), "Definition", "D", "Block Definition to insert", GH_ParamAccess.item);
            int n = pManager.AddParameter(new Params.Param_Attribute(), "Attribute (Optional)", "A", "Optional Block instance attribute", GH_ParamAccess.item);
            pManager[n].Optional = true;
        }
        /// <summary>
        /// Registers the output parameters.
        /// </summary>
        /// <param name="pManager">The p manager.</param>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Params.Param_Block_Instance(), "Instance", "I", "To be inserted 'Block Instance' delegate ", GH_ParamAccess.item);
        }

        /// <summary>
        /// modular initialization
        /// </summary>
        /// <param name="DA">The da.</param>
        public bool Init(IGH_DataAccess DA)
        {
            // Must run before any early return so a failed item cannot carry over the previous
            // item's attributes.
            att = Defatt;
            int index = 0;
            // Cleared first, since a failed GetData would keep the previous item's definition.
            def = null;
            DA.GetData(index, ref def);

            // Reading ID throws when no definition was got, which is used here as the validity
            // test.
            try
            {
                // Seeing if data is an instance valid block
                Guid n = def.ID;
            }
            catch (Exception)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid Block");
                return false;
            }

            // Getting the optional block properties. if not defaulting back to base att
            if (!DA.GetData(1 + index, ref att))
                att = Defatt;

            // Callers must stop when this returns false, because PlaceInstance depends on def being valid.
            return true;
        }

        protected override void BeforeSolveInstance()
        {
            Pack = new List<GH_Block_Instance>();
            // The default attributes are refreshed once per solution, before any Init reads them.
            Defatt = GH_Attribute.BaseAtt;
        }

        /// <summary>
        /// modular placement origin posibilities
        /// </summary>
        /// <param name="DA">The da.</param>
        public void PlaceInstance(IGH_DataAccess DA)
        {
            // The result of transforming the bounding box is discarded by this call.
            def.BBox.Transform(X);
            // Falls back to the default when the optional attribute input produced null.
            var b = new GH_Block_Instance(def.ID, att ?? Defatt, X);
            Pack.Add(b);
            DA.SetData(0, b);
        }
    }
}
