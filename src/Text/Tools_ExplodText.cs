/*
 * For each input text, the anchor plane, the content string, the text height and the dimension
 * style name are written to outputs 0, 1, 2 and 4. Before every solution, BeforeSolveInstance
 * takes the object table of the active Rhino document.
 */
using System;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using LegoPod.Template_Components;
using LegoPod.Params;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace LegoPod.Text
{
    public class Tools_ExplodText : LegoPod_Component
    {
        public Tools_ExplodText()
            : base("Explode Text", "TextBomb", "Extract the properties from  Text or TextDot objects", Kernel.Cats.Text) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Text());
        }

        public override GH_Exposure Exposure { get { return Exposurium.TextEdit; } }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_PlaneParam("Location", "P", "AnchorPoint of the text", GH_ParamAccess.item);
            pManager.Register_StringParam("Text", "T", "Text String", GH_ParamAccess.item);
            pManager.Register_DoubleParam("Size", "S", "Text Size", GH_ParamAccess.item);
            pManager.Register_StringParam("Justification", "J", "Text Justification", GH_ParamAccess.item);
            pManager.Register_StringParam("Style", "S", "Annotation Style", GH_ParamAccess.item);
            pManager.RegisterParam(new Param_Attribute());
        }

        protected override void BeforeSolveInstance()
        {
            obt = LegoPod.Kernel.Server.ActiveRhinoDoc.Objects;
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            GH_Text txt = new GH_Text();
            da.GetData(0, ref txt);
            da.SetData(0, txt.Value.Plane);
            // A "Content" user string on the geometry takes priority over the displayed text.
            da.SetData(1, txt.Value.GetUserString("Content") ?? txt.Text);
            da.SetData(2, txt.Value.TextHeight);
            // The string "NaN" is written when the text has no dimension style.
            da.SetData(4, txt.Value.DimensionStyle?.Name ?? "NaN");
        }

        protected override Bitmap Icon { get { return Properties.Resources.TextExplode; } }

        public override Guid ComponentGuid
        {
            get { return new Guid("{e0a71e36-0024-4d69-9f18-b8caac092f89}"); }
        }

        private Rhino.DocObjects.Tables.ObjectTable obt;
        private readonly int[] bm = new int[]{
            262145, 262146, 262148, 131076, 131074, 131073, 65540, 65538, 65537};
    }
}
