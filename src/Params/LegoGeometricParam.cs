/*
 * Two abstract bases for the plugin's parameters: one for geometric goo that previews in viewports
 * and must bake, and one for plain persistent goo. Both create their instance description under
 * category "LegoPod", subcategory "Params", then replace the name with one derived from the
 * concrete type by LegoExt.ParamName and use its first character as nickname.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Grasshopper.GUI;
using LegoPod.Properties;
using Rhino;
using Rhino.Geometry;
using Rhino.FileIO;
using Rhino.Input;
using Rhino.Octree;
using Rhino.Render;

namespace LegoPod.Params
{
    /// <summary>
    /// Geometric param for certain type
    /// </summary>
    /// <typeparam name="T">Goo type of the param</typeparam>
    public abstract class LegoGeometricParam<T> : GH_PersistentGeometryParam<T>, IGH_PreviewObject,IGH_BakeAwareObject
        where T : class, IGH_GeometricGoo, IGH_PreviewData
    {
        /// <summary>
        /// Derived params supply baking; this overload receives no object attributes.
        /// </summary>
        public abstract void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids);

        public abstract void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids);

        protected LegoGeometricParam(string description)
            : base(new GH_InstanceDescription("N", "", description, "LegoPod", "Params"))
        {
            Name = LegoExt.ParamName(GetType());
            // Takes the first character of the derived name, so ParamName must return a non-empty
            // string.
            NickName = Name.Substring(0, 1);
        }

        /// <summary>
        /// Sealed, so every derived geometric param appears in the secondary tier.
        /// </summary>
        public sealed override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }
        public bool IsBakeCapable {get { return true; } }
        #region IGH_PreviewObject Implementation

        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            Preview_DrawMeshes(args);
        }

        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            Preview_DrawWires(args);
        }

        public bool Hidden { get; set; }

        /// <summary>
        /// Preview is offered only when the attributes draw an output grip.
        /// </summary>
        public bool IsPreviewCapable { get { return Attributes.HasOutputGrip; } }

        public BoundingBox ClippingBox
        {
            get
            {
                var box = BoundingBox.Empty;
                // Unions every item's clipping box across all branches; with no data the box stays
                // empty.
                m_data.FlattenData().ForEach(i=>box.Union(i.ClippingBox));
                return box;
            }
        }

        #endregion

    }



    /// <summary>
    /// Persistent param for certain type
    /// </summary>
    /// <typeparam name="T">Goo type of the param</typeparam>
    public abstract class LegoPersistanceParam<T> : GH_PersistentParam<T>
        where T : class, IGH_Goo
    {
        protected LegoPersistanceParam(string description) : base(new GH_InstanceDescription("N", "", description, "LegoPod", "Params"))
        {
            Name = LegoExt.ParamName(GetType());
            NickName = Name.Substring(0, 1);
        }

        /// <summary>
        /// Sealed, so every persistent param appears in the primary tier.
        /// </summary>
        public sealed override GH_Exposure Exposure => GH_Exposure.primary;
    }
}
