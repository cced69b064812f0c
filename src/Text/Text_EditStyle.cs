/*
 * Edit requests for text objects are collected during the solution, and Task later writes them
 * into the Rhino document. BeforeSolveInstance empties the shared txts list, and each
 * SolveInstance call adds one request. A request is a copy of the input text whose Reg_ fields
 * hold the new content, height and style name, with null meaning "leave unchanged". Task walks
 * that list and updates each referenced object. Text dots get only content and font height.
 * Annotation text gets content and height, is committed, and then gets its style.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Grasshopper.Kernel;
using LegoPod.Params;
using LegoPod.Kernel;
using LegoPod.Template_Components;
using GH_AnIcon = LegoPod.Properties.Resources;

namespace LegoPod.Text
{
    public class Text_EditStyle : GH_Component_ExpiredDuringSolution
    {
        /// <summary>
        /// Requests gathered by SolveInstance and read by Task; it lives across both calls but is
        /// rebuilt before every solution.
        /// </summary>
        private List<GH_Text> txts;

        public Text_EditStyle()
            : base("Edit Text", "TXTEdit", "Modify text objects", "Commit", Kernel.Cats.Text) { }

        protected override void BeforeSolveInstance()
        {
            // A fresh list per solution keeps requests from an earlier run from being applied
            // again.
            txts = new List<GH_Text>();
        }

        public override GH_Exposure Exposure { get { return Exposurium.TextEdit; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Text(), "Text", "T", "Rhino Text (Or TextDot) to edit",
                GH_ParamAccess.item);
            pManager.AddTextParameter("Text", "C", "Text-Content String", GH_ParamAccess.item);
            pManager.AddNumberParameter("Height", "H", "Text Height",
                GH_ParamAccess.item);
            pManager.AddTextParameter("Style", "S", "Text-Style",
                GH_ParamAccess.item);
            // Content, Height and Style (indices 1 to 3) are optional; an unconnected one leaves
            // its Reg_ field null, which Task reads as no change.
            for (int i = 1; i <= 3; i++)
                pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Text obj = new GH_Text();
            DA.GetData(0, ref obj);
            // Each request is a copy, so one text matched with several inputs keeps each of them.
            obj = new GH_Text(obj);
            string content = "";
            // GetData returns false when nothing is supplied, so the field becomes null rather
            // than an empty string.
            obj.Reg_PlainText = DA.GetData(1, ref content) ? content : null;
            double? size = null;
            string style = "";
            obj.Reg_StyleName = DA.GetData(3, ref style) ? style : null;
            // A nullable double lets Task tell "no height given" (HasValue false) apart from any
            // real height.
            obj.Reg_TextHeight = DA.GetData(2, ref size) ? size : null;
            txts.Add(obj);
        }

        protected override Bitmap Icon { get { return Properties.Resources.TextModify; } }

        public override void OnDoubleClick()
        {
            base.OnDoubleClick();
            // Style names for the Style input (index 3) are read from the active document's
            // dimension style table at each double-click.
            AddValuList(3, Kernel.Server.ActiveRhinoDoc.DimStyles.Select(i => i.Name));
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{f37ae308-eecb-4dec-99b0-e36f8bae899c}"); }
        }

        public override void Task(Rhino.RhinoDoc doc)
        {
            foreach (var atxt in txts)
            {
                // Text dots carry no dimension style, so only their text and font height are
                // applied. A request with no Rhino object behind it (unbaked or no text) is skipped.
                if (atxt.IsDot)
                {
                    var txt = atxt.ReferenceDotObject(doc);
                    if (txt == null) continue;
                    var geo = txt.Geometry as TextDot;
                    if (atxt.Reg_PlainText != null)
                        geo.Text = atxt.Reg_PlainText;
                    if (atxt.Reg_TextHeight.HasValue)
                        geo.FontHeight = (int)atxt.Reg_TextHeight.Value;
                    txt.CommitChanges();
                }
                else
                {
                    var txt = atxt.ReferenceTextObject(doc);
                    if (txt == null) continue;
                    var geo = txt.AnnotationGeometry;
                    if (atxt.Reg_PlainText != null)
                        geo.PlainText = atxt.Reg_PlainText;
                    if (atxt.Reg_TextHeight.HasValue)
                        geo.TextHeight = atxt.Reg_TextHeight.Value;
                    // The edits are committed first, as ApplyToStyle restyles the text object it
                    // looks up again.
                    txt.CommitChanges();
                    // A null style name means the Style input was empty, so the dimension style is
                    // left as is.
                    if (atxt.Reg_StyleName != null)
                        atxt.ApplyToStyle(doc);
                }
            }
        }
    }
}
