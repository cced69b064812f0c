// Stand-in for Grasshopper.dll: preview and bake contracts of document objects, and the preview arguments.
// Written from LegoPod's calls; not Grasshopper's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public interface IGH_PreviewObject
    {
        bool Hidden { get; set; }
        bool IsPreviewCapable { get; }
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(IGH_PreviewArgs args);
        void DrawViewportMeshes(IGH_PreviewArgs args);
    }

    public interface IGH_BakeAwareObject
    {
        bool IsBakeCapable { get; }
        void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids);
        void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids);
    }

    public interface IGH_PreviewArgs
    {
        RhinoViewport Viewport { get; }
        DisplayPipeline Display { get; }
        int DefaultCurveThickness { get; }
        Color WireColour { get; }
        Color WireColour_Selected { get; }
        DisplayMaterial ShadeMaterial { get; }
        DisplayMaterial ShadeMaterial_Selected { get; }
        MeshingParameters MeshingParameters { get; }
    }

    /// <summary>The arguments a viewport hands to previewing objects, with the default preview colours.</summary>
    public class GH_PreviewArgs : IGH_PreviewArgs
    {
        public GH_PreviewArgs(RhinoViewport viewport, DisplayPipeline display)
        {
            Viewport = viewport;
            Display = display;
        }

        public RhinoViewport Viewport { get; }
        public DisplayPipeline Display { get; }
        public int DefaultCurveThickness { get; set; } = 2;
        public Color WireColour { get; set; } = Color.FromArgb(150, 0, 0);
        public Color WireColour_Selected { get; set; } = Color.FromArgb(0, 150, 0);
        public DisplayMaterial ShadeMaterial { get; set; } = new DisplayMaterial(Color.FromArgb(150, 0, 0));
        public DisplayMaterial ShadeMaterial_Selected { get; set; } = new DisplayMaterial(Color.FromArgb(0, 150, 0));
        public MeshingParameters MeshingParameters { get; set; } = new MeshingParameters();
    }

    public class GH_PreviewWireArgs
    {
        public GH_PreviewWireArgs(RhinoViewport viewport, DisplayPipeline pipeline, Color color, int thickness)
        {
            Viewport = viewport;
            Pipeline = pipeline;
            Color = color;
            Thickness = thickness;
        }

        public RhinoViewport Viewport { get; }
        public DisplayPipeline Pipeline { get; }
        public Color Color { get; }
        public int Thickness { get; }
    }

    public class GH_PreviewMeshArgs
    {
        public GH_PreviewMeshArgs(RhinoViewport viewport, DisplayPipeline pipeline, DisplayMaterial material, MeshingParameters meshingParameters)
        {
            Viewport = viewport;
            Pipeline = pipeline;
            Material = material;
            MeshingParameters = meshingParameters;
        }

        public RhinoViewport Viewport { get; }
        public DisplayPipeline Pipeline { get; }
        public DisplayMaterial Material { get; }
        public MeshingParameters MeshingParameters { get; }
    }
}
