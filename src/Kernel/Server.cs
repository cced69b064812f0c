/*
 * Caches the active Rhino document: it is read lazily from RhinoDoc.ActiveDoc, set by Register,
 * cleared when any document closes and swapped when the active document changes.
 */
using Grasshopper.Kernel;
using LegoPod.Attributes;
using LegoPod.Params;
using LegoPod.Properties;
using Rhino;
using Rhino.DocObjects;
using Point = Rhino.Geometry.Point;

namespace LegoPod.Kernel
{
    static class Server
    {
        public static RhinoDoc ActiveRhinoDoc => _activedoc ?? (_activedoc = RhinoDoc.ActiveDoc);
        private static RhinoDoc _activedoc;
        public static void Register()
        {
            _activedoc = RhinoDoc.ActiveDoc;
            RhinoDoc.CloseDocument += (o, d) => _activedoc = null;
            RhinoDoc.ActiveDocumentChanged += (o, d) => _activedoc = d.Document;
        }
    }
}
