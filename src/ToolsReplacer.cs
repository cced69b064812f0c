/*
 * Replaces the geometry of existing Rhino objects with geometry from Grasshopper.
 * BeforeSolveInstance clears the two history lists at the start of each solution. Every
 * SolveInstance iteration then appends one id and one geometry, so the lists stay index-aligned.
 * Task later walks the pairs and swaps each object's geometry in the document, and a double click
 * selects every recorded id in the active Rhino document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

using LegoPod.Params;
using LegoPod.Template_Components;
using LegoPod.Kernel;


namespace LegoPod
{
    public class ToolsReplacer : GH_Component_ExpiredDuringSolution
    {
        /// <summary>
        /// Ids of the objects to replace, one per iteration; entry i pairs with entry i of
        /// Geo_History.
        /// </summary>
        public List<Guid> Guid_history = new List<Guid>();
        /// <summary>
        /// Geometry goo per iteration, kept as object so that a missing input can be stored as
        /// null.
        /// </summary>
        List<object> Geo_History = new List<object>();

        public ToolsReplacer() :
    base("Replace Objects", "Replace", "Click on Replace Button to Replace a Rhino-object with another geometry",
            "Replace", Kernel.Cats.Odds)
        {

        }
        protected override Bitmap Icon => Properties.Resources.Replace;
        public override Guid ComponentGuid => new Guid("{6886AD52-7A40-442B-A34D-FA3EBD09B8CC}");
        public override void Task(RhinoDoc doc)
        {
            var ObjTab = doc.Objects;
            // Each stored item is cast to IGH_GeometricGoo; a missing one stays null.
            foreach (var a in Guid_history.Zip(Geo_History, (i, j) => new { Guid = i, Geo = (IGH_GeometricGoo)j }))
            {
                var geo = a.Geo;
                var id = a.Guid;
                // The switch uses the goo's display type name, so other type names (and a missing
                // geometry) are skipped.
                switch (geo?.TypeName)
                {
                    // A plane goo shares the point branch, so the object is replaced with the
                    // Point3d that the cast produces.
                    case "Plane":
                    case "Point":
                        geo.CastTo<Point3d>(out Point3d p);
                        ObjTab.Replace(id, p);
                        break;
                    case "Circle":
                        geo.CastTo<Circle>(out Circle c);
                        ObjTab.Replace(id, c);
                        break;
                    case "Arc":
                        geo.CastTo<Arc>(out Arc arc);
                        ObjTab.Replace(id, arc);
                        break;
                    // ObjectTable.Replace has no rectangle overload, so the rectangle is turned
                    // into a NURBS curve first.
                    case "Rectangle":
                        geo.CastTo<Rectangle3d>(out Rectangle3d Rec);
                        ObjTab.Replace(id, Rec.ToNurbsCurve());
                        break;
                    case "Line":
                        geo.CastTo<Line>(out Line l);
                        ObjTab.Replace(id, l);
                        break;
                    case "Curve":
                        geo.CastTo<Curve>(out Curve crv);
                        ObjTab.Replace(id, crv);
                        break;
                    case "Mesh":
                        geo.CastTo<Mesh>(out Mesh m);
                        ObjTab.Replace(id, m);
                        break;
                    // Surfaces, twisted boxes, boxes and breps are all cast to Brep and replaced
                    // through the Brep overload.
                    case "Surface":
                    case "Twisted Box":
                    case "Box":
                    case "Brep":
                        geo.CastTo<Brep>(out Brep brp);
                        ObjTab.Replace(id, brp);
                        break;
                    default:
                        break;

                }
            }
        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {

            pManager.AddParameter(new Param_Guid(), "Rhino Geometry", "R",
                "Reference Rhino-Object to replace", GH_ParamAccess.item);

            pManager.AddGeometryParameter("Geometry", "G",
                "Basic geometry to replace with (Brep,Surface,Curve,Point)", GH_ParamAccess.item);

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {

        }

        public override void OnDoubleClick()
        {
               var doc = Kernel.Server.ActiveRhinoDoc;
                // Each recorded id is selected in turn; only ids from the last solution are
                // present, since BeforeSolveInstance resets the list.
                Guid_history.ForEach(i =>
                {
                    doc.Objects.Select(i);

                });
        }

        protected override void BeforeSolveInstance()
        {
            // Fresh lists for each solution keep pairs from earlier solutions out of Task.
            Guid_history = new List<Guid>();
            Geo_History = new List<object>();
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            // When the input is empty null is kept, so the ids stay in step and Task skips it.
            object ghgeo = null;
            Guid id = new Guid();
            da.GetData(0, ref id);
            da.GetData(1, ref ghgeo);
            // Both lists are appended together on every iteration, whatever GetData returned, so
            // their indexes never drift apart.
            Guid_history.Add(id);
            Geo_History.Add(ghgeo);
            
        }
    }
}
