/*
 * A Grasshopper parameter that outputs one of three special marker colours, meaning by layer, by
 * parent or by material, chosen by mod. The choice is saved with the document and read back on
 * load.
 */
using Grasshopper.Kernel;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using LegoPod.Attributes;
using System;
using System.Drawing;
using LegoPod.Kernel;
using LegoPod.Properties;
using LegoPod.Params;
using LegoPod.Text;

// ReSharper disable once CheckNamespace
namespace LegoPod.Params
{
    public sealed class Param_SpecialColors : GH_Param<GH_Colour>
    {

        /// <summary>
        /// Indexed by mod, so valid values of mod are 0 to 2.
        /// </summary>
        public static Color[] setcol = new [] { SColors.ByLayer, SColors.ByParent, SColors.ByMat };

        public byte mod;

        public Param_SpecialColors() : base(new GH_InstanceDescription("Special Colors", "SPC", "Special Colors",
                Resources.t_MainCat, Resources.tp_Attribute)) { }

        public override GH_Exposure Exposure { get { return Exposurium.Attribute; } }

        public override void CreateAttributes()
        {
            m_attributes = new att_SpecialColor(this);
        }

        protected override void CollectVolatileData_Custom()
        {
            // The output is replaced on each solve with exactly one colour, the one mod selects.
            m_data.Clear();
            m_data.Append(new GH_Colour(setcol[mod]));
        }

        public override bool Read(GH_IReader reader)
        {
            // mod is stored under the key "mod" next to the base data, so the choice survives
            // saving and reopening.
            mod = reader.GetByte("mod");
            return base.Read(reader);
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetByte("mod", mod);
            return base.Write(writer);
        }

        public override Guid ComponentGuid
        { get { return new Guid("{246D9A23-7692-4BD1-A2BE-11B6B5BDABAF}"); } }

        protected override Bitmap Icon
        { get { return Resources.Special_Colors; } }
    }

   
}
