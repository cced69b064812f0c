// Stand-in for Grasshopper.dll: the goo base classes (IGH_Goo, GH_Goo<T>, GH_GeometricGoo<T>) and bake/preview contracts.
// Written from LegoPod's calls; not Grasshopper's code.
using System;
using System.Drawing;
using GH_IO;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo : GH_ISerializable
    {
        bool IsValid { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        bool CastFrom(object source);
        bool CastTo<T>(out T target);
        object ScriptVariable();
    }

    /// <summary>Base of every data item: a wrapped value with casts and persistence.</summary>
    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;

        protected GH_Goo()
        {
        }

        protected GH_Goo(T value)
        {
            m_value = value;
        }

        public virtual T Value
        {
            get => m_value;
            set => m_value = value;
        }

        /// <summary>
        /// This stub gives default bodies for IsValid, TypeName, TypeDescription, Duplicate (a
        /// shallow memberwise copy) and ToString, where Grasshopper's GH_Goo&lt;T&gt; leaves these
        /// abstract for each data type to implement.
        /// </summary>
        public virtual bool IsValid => m_value != null;
        public virtual string TypeName => typeof(T).Name;
        public virtual string TypeDescription => "Wraps a " + typeof(T).Name;
        public virtual IGH_Goo Duplicate() => (IGH_Goo)MemberwiseClone();
        public virtual object ScriptVariable() => m_value;
        public override string ToString() => m_value == null ? "Null" : m_value.ToString();

        /// <summary>Takes a T, another goo of T, or a goo whose script value is a T.</summary>
        public virtual bool CastFrom(object source)
        {
            switch (source)
            {
                case T value:
                    m_value = value;
                    return true;
                case GH_Goo<T> goo:
                    m_value = goo.Value;
                    return true;
                case IGH_Goo goo when goo.ScriptVariable() is T inner:
                    m_value = inner;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Hands out the value when it is a Q, or this goo when it is a Q.</summary>
        public virtual bool CastTo<Q>(ref Q target) => BaseCastTo(ref target);

        internal bool BaseCastTo<Q>(ref Q target)
        {
            if (m_value is Q q)
            {
                target = q;
                return true;
            }
            if (this is Q self)
            {
                target = self;
                return true;
            }
            return false;
        }

        bool IGH_Goo.CastTo<Q>(out Q target)
        {
            target = default;
            return CastTo(ref target);
        }

        /// <summary>Plain values (text, numbers, flags, ids, colours) are written as "value"; others write nothing.</summary>
        public virtual bool Write(GH_IWriter writer)
        {
            switch (m_value)
            {
                case string s: writer.SetString("value", s); break;
                case double d: writer.SetDouble("value", d); break;
                case int i: writer.SetInt32("value", i); break;
                case bool b: writer.SetBoolean("value", b); break;
                case Guid g: writer.SetGuid("value", g); break;
                case Color c: writer.SetDrawingColor("value", c); break;
            }
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            if (!reader.ItemExists("value"))
            {
                return true;
            }
            object v = typeof(T) == typeof(string) ? reader.GetString("value")
                : typeof(T) == typeof(double) ? reader.GetDouble("value")
                : typeof(T) == typeof(int) ? reader.GetInt32("value")
                : typeof(T) == typeof(bool) ? reader.GetBoolean("value")
                : typeof(T) == typeof(Guid) ? reader.GetGuid("value")
                : typeof(T) == typeof(Color) ? (object)reader.GetDrawingColor("value") : null;
            if (v is T t)
            {
                m_value = t;
            }
            return true;
        }
    }

    public interface IGH_GeometricGoo : IGH_Goo
    {
        Guid ReferenceID { get; set; }
        bool IsReferencedGeometry { get; }
        bool IsGeometryLoaded { get; }
        BoundingBox Boundingbox { get; }
        BoundingBox GetBoundingBox(Transform xform);
        IGH_GeometricGoo DuplicateGeometry();
        IGH_GeometricGoo Transform(Transform xform);
        IGH_GeometricGoo Morph(SpaceMorph xmorph);
        bool LoadGeometry();
        bool LoadGeometry(RhinoDoc doc);
        void ClearCaches();
    }

    /// <summary>Goo holding geometry, optionally referencing a Rhino object by id.</summary>
    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo, IGH_BakeAwareData
    {
        protected GH_GeometricGoo()
        {
        }

        protected GH_GeometricGoo(T value) : base(value)
        {
        }

        public virtual Guid ReferenceID { get; set; }
        public virtual bool IsReferencedGeometry => ReferenceID != Guid.Empty;
        public virtual bool IsGeometryLoaded => m_value != null;
        public virtual BoundingBox Boundingbox => GetBoundingBox(Rhino.Geometry.Transform.Identity);

        public virtual BoundingBox GetBoundingBox(Transform xform)
        {
            var geometry = GH_Convert.ToGeometryBase(this);
            return geometry == null ? BoundingBox.Empty : geometry.GetBoundingBox(xform);
        }

        public virtual IGH_GeometricGoo DuplicateGeometry() => (IGH_GeometricGoo)Duplicate();

        /// <summary>A transformed copy; geometry objects are duplicated, structs use their own Transform method.</summary>
        public virtual IGH_GeometricGoo Transform(Transform xform)
        {
            var copy = (GH_GeometricGoo<T>)DuplicateGeometry();
            copy.ReferenceID = Guid.Empty;
            if (m_value is GeometryBase g)
            {
                var dup = g.Duplicate();
                dup.Transform(xform);
                copy.m_value = (T)(object)dup;
                return copy;
            }
            var method = typeof(T).GetMethod("Transform", new[] { typeof(Transform) });
            if (method == null || m_value == null)
            {
                return null;
            }
            object boxed = m_value;
            method.Invoke(boxed, new object[] { xform });
            copy.m_value = (T)boxed;
            return copy;
        }

        /// <summary>A morphed copy of geometry objects; values that are not geometry objects cannot be morphed (null).</summary>
        public virtual IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            if (!(m_value is GeometryBase g))
            {
                return null;
            }
            var copy = (GH_GeometricGoo<T>)DuplicateGeometry();
            var dup = g.Duplicate();
            xmorph.Morph(dup);
            copy.m_value = (T)(object)dup;
            copy.ReferenceID = Guid.Empty;
            return copy;
        }

        public bool LoadGeometry() => LoadGeometry(RhinoDoc.ActiveDoc);

        /// <summary>Fetches the referenced object's geometry from the document.</summary>
        public virtual bool LoadGeometry(RhinoDoc doc)
        {
            var obj = doc?.Objects.FindId(ReferenceID);
            if (obj == null)
            {
                return false;
            }
            return CastFrom(obj.Geometry);
        }

        /// <summary>Referenced geometry is dropped so the next load fetches it again.</summary>
        public virtual void ClearCaches()
        {
            if (IsReferencedGeometry)
            {
                m_value = default;
            }
        }

        /// <summary>Casts to Q without this goo's own overrides (the base conversions).</summary>
        public bool CastTo<Q>(out Q target)
        {
            target = default;
            return BaseCastTo(ref target);
        }

        bool IGH_Goo.CastTo<Q>(out Q target)
        {
            target = default;
            return CastTo(ref target);
        }

        /// <summary>Adds the geometry to the document's objects; obj_guid gets the new id.</summary>
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, ref Guid obj_guid)
        {
            var geometry = GH_Convert.ToGeometryBase(this);
            if (doc == null || geometry == null)
            {
                return false;
            }
            obj_guid = doc.Objects.Add(geometry, att ?? new ObjectAttributes());
            return obj_guid != Guid.Empty;
        }

        bool IGH_BakeAwareData.BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = Guid.Empty;
            return BakeGeometry(doc, att, ref obj_guid);
        }
    }
}

namespace Grasshopper.Kernel
{
    public interface IGH_BakeAwareData
    {
        bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid);
    }

    public interface IGH_PreviewData
    {
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(GH_PreviewWireArgs args);
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
    }
}
