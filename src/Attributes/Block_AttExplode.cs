/*
 * Deconstructs one Rhino object attribute per solution into its name, layer name, display colour,
 * material and plot weight. A right-click menu toggle stored under the "Pedigree" key chooses, in
 * BeforeSolveInstance, which layer-name function SolveInstance applies; clicking it records undo,
 * flips the value and recomputes.
 */
using System;

using Rhino.DocObjects;
using Grasshopper.Kernel;

using LegoPod.Kernel;
using LegoPod.Params;
using LegoPod.Properties;
using LegoPod.Template_Components;

namespace LegoPod.Attributes
{
    /// <summary>Explodes the atts of objects into params. </summary>
    public class Block_AttExplode : LegoPod_Component
    {
        private const string pedigree  ="Pedigree";

        public Block_AttExplode()
            : base("Explode Attribute", "AttExplode", "Deconstruct an Obj.Attribute", Cats.Atts) { }

        /// <summary>Exposure level for this component.</summary>
        public override GH_Exposure Exposure
        {
            get
            {
                return Text.Exposurium.Attribute;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Attribute());
        }

        #region ### Additional Items ###
        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            // The item's checked state shows the stored setting, which defaults to false when it
            // was never set.
            GH_DocumentObject.Menu_AppendItem(menu, "Pedigree Layer", PedigreeClick, true, GetValue(pedigree, false)).ToolTipText =
                "add layeres parent names (pedigree), seperated by ':', before the name of the layer  ";
        }

        private void PedigreeClick(object sender, EventArgs e)
        {
            // The undo record is taken before the value changes, so undo restores the previous
            // state.
            RecordUndoEvent(pedigree);
            SetValue(pedigree, !GetValue(pedigree,false));
            ExpireSolution(true);
        }
        #endregion

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Name", "N", "Name");
            pManager.Register_StringParam("Layer", "L", "Layer");
            pManager.Register_ColourParam("Color", "C", "Color");
            pManager.RegisterParam(new Param_Material(), "Material", "M", "Material");
            pManager.Register_DoubleParam("Thickness", "T", "Plot Line weight");
        }

        protected override void BeforeSolveInstance()
        {
            // Choosing the function here means the setting is read once per solution, not once per
            // item.
            LayerName = GetValue(pedigree, false) ? 
                new Func<GH_Attribute, string>(g => g.LayerName()):
                new Func<GH_Attribute, string>(g => g.LayerSimpleName());
        }
        public Func<GH_Attribute, string> LayerName { get; set; }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Attribute Input = null;
            // With no attribute on the input the method returns and the outputs stay empty for
            // that iteration.
            if (!DA.GetData(0, ref Input)) return;

            ObjectAttributes _input = Input.Value;

            // Output indices follow the registration order in RegisterOutputParams, so both must
            // change together.
            DA.SetData(0, _input.Name);
            DA.SetData(1, LayerName(Input));
            DA.SetData(2, _input.ObjectColor);
            // The material is looked up by index in the active Rhino document's material table.
            DA.SetData(3, new MatGoo(Server.ActiveRhinoDoc.Materials[_input.MaterialIndex]));
            DA.SetData(4, _input.PlotWeight);
        }

        protected override System.Drawing.Bitmap Icon { get { return Resources.AttributeExplode; } }

        /// <summary>
        /// Grasshopper identifies saved instances of this component by this GUID, so it must stay
        /// unchanged.
        /// </summary>
        public override Guid ComponentGuid {get { return new Guid("{2333767b-7851-4b9a-b08a-fa805af378cb}"); }}
    }
}
