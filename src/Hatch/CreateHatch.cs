using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Grasshopper.Kernel;
using LegoPod.Params;
using LegoPod.Template_Components;
using LegoPod.Text;
using LegoPod.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Grasshopper.Kernel.Parameters;

namespace LegoPod.Hatch
{
    /// <summary>
    /// Builds hatches from the closed curves in input 0 and keeps every GH_Hatch made in the
    /// current solution in the bank.
    /// </summary>
    public class CreateHatch : GH_Component_With_Reset
    {
        public CreateHatch()
            : base("Hatch Create", "Hatch", "Creates Hatch within a boundary curve", Cats.Hatch)
        { }

        public override GH_Exposure Exposure
        { get { return Exposurium.Hatch; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Close Curves as boundaries", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Hatch_Pattern(), "Pattern", "P", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("Rotation", "R", "Pattern rotation", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Scale", "S", "Pattern scale", GH_ParamAccess.item, 1.0);
            pManager.AddPointParameter("Origin", "O", "Pattern BasePoint", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Attribute());
            pManager.AddBooleanParameter("Bake", "B", "Baking switch", GH_ParamAccess.item, false);

            // Pattern, origin and attribute may be left empty; each has a fallback in
            // SolveInstance (index 0, the pattern's own base point, GH_Attribute.BaseAtt).
            pManager[1].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        int[] PatternIndexTable = new int[0];
        
        /// <summary>
        /// Lists the document's named hatch patterns as "index: name" lines and adds each as a
        /// named value on the given integer parameter. Unnamed patterns are left out; each name
        /// keeps its table index.
        /// </summary>
        string FillParameter(Param_Integer w)
        {
            // With patterns named "A", "", "B", "B" gets 2, its index in the table.
            List<NamedIndex<int, string>> patterns = Server.ActiveRhinoDoc
                .HatchPatterns.ToList()
                .Where(i => i.Name != "")
                .Select(x => new NamedIndex<int, string>(x.Index, x.Name)).ToList();
            StringBuilder sb = new StringBuilder("Hatching Pattern index: \n");
            patterns.ForEach(i => sb.Append(string.Format("\n  {0:00}: {1}", i.index, i.name)));
            if (patterns.Count > 0)
            {
                patterns.ForEach(i => w.AddNamedValue(i.name, i.index));
            }
            w.Description = sb.ToString();
            return sb.ToString();
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Hatch(),"Hatch", "H", "Hatch objects", GH_ParamAccess.list);
        }

        List<GH_Hatch> bank = new List<GH_Hatch>();
        /// <summary>
        /// Empties the bank once per solution, so it holds only hatches from the current run rather
        /// than from every run so far.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            bank.Clear();
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // These flags are static on GH_Hatch, so reading one component's file changes the
            // display mode of every hatch.
            reader.TryGetBoolean("Colored", ref GH_Hatch.ColoredView);
            reader.TryGetBoolean("Detail Drawing", ref GH_Hatch.DetaiedView);
            return base.Read(reader);
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("Detail Drawing", GH_Hatch.DetaiedView);
            writer.SetBoolean("Colored", GH_Hatch.ColoredView);
            return base.Write(writer);
        }

        /// <summary>
        /// Puts a value list of the document's pattern names on the Pattern input (the input is a
        /// Param_Hatch_Pattern, not a Param_Integer, so it has no named values to refill).
        /// </summary>
        public override void OnDoubleClick()
        {
            AddValuList(1, Server.ActiveRhinoDoc.HatchPatterns.Select(i => i.Name));
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool bake = true;

            //1.Curve
            List<Curve> cs = new List<Curve>();
            DA.GetDataList(0, cs);
            // Null and open curves are dropped before Hatch.Create. If none are left, hatches is
            // empty and the component outputs nothing.
            cs = cs.Where(i => (i != null) && (i.IsClosed)).ToList();


            //1.Attribute
            GH_Attribute att_goo = null;
            var att = (DA.GetData(5, ref att_goo)) ? att_goo.Value : GH_Attribute.BaseAtt;


            //3.Scale(1.0d), 2.Angle(0.0d)
            double scale = 1.0d;
            double angle = 0.0d;


            //2.Index(0)
            Pattern_Goo p = new Pattern_Goo();
            // With no pattern supplied, the pattern at table index 0 is used.
            var index = (DA.GetData(1, ref p)) ? p.Value.Index : 0;
            DA.GetData(3, ref scale);
            DA.GetData(2, ref angle);
            var hatches = Rhino.Geometry.Hatch.Create(cs, index, angle, scale, GH_Attribute.Tolerance).ToList();

            //3.origin(0,0,0)
            Point3d origin = Point3d.Origin;
            // The base point is changed only when an origin is supplied; otherwise the point from
            // Hatch.Create is kept.
            if (DA.GetData(4, ref origin))
            {
                hatches.ForEach(i => i.BasePoint = origin);
            }


            //4.Additional Stuff
            Color color = GH_Attribute.GetColor(att);

            DA.GetData("Bake", ref bake);


            #region // 5.output //

            // output is a lazy query. Both AddRange and SetDataList enumerate it, so each one gets
            // its own set of GH_Hatch objects.
            var output = hatches.Select(i => new GH_Hatch(i) { Switch = bake, Col = color, Att = att });
            bank.AddRange(output);
            DA.SetDataList(0, output);
            #endregion
        }

        protected override System.Drawing.Bitmap Icon
        { get { return Properties.Resources.Hatch_Create; } }

        public override Guid ComponentGuid
        { get { return new Guid("8c08bb14-7e00-4c56-95c6-bb9887122fdc"); } }
    }
}
