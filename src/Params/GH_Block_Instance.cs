/*
 * Wraps a Rhino block instance as Grasshopper geometric data. The geometry is either held on its
 * own or linked to a document object through ReferenceID. The block definition is looked up lazily
 * through DEF and cached in _definition, and that cache is cleared whenever the geometry changes.
 * The box, the wire preview and baking all take the definition's box or objects and move them by
 * the instance transform. Serialization stores only the reference id, so after Read the geometry
 * stays unloaded until LoadGeometry finds the object in a document.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.DocObjects;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
// ReSharper disable PossibleNullReferenceException

namespace LegoPod.Params
{
	public sealed class GH_Block_Instance : GH_GeometricGoo<InstanceReferenceGeometry>, IGH_BakeAwareData, IGH_PreviewData
	{
		/// <summary>
		/// Unit box from the origin to (1,1,1), used by the vector branch of CastTo.
		/// </summary>
		private static readonly Interval U = new Interval(0, 1d);
		private static readonly Box Bb = new Box(Plane.WorldXY, U, U, U);

		/// <summary>
		/// Set only by the constructor that takes a transform, where it is the world XY plane moved
		/// by that transform; other constructors leave it at world XY.
		/// </summary>
		public Plane BASE { get; } = Plane.WorldXY;

		/// <summary>
		/// An empty id means no document object is linked; CastFrom, Read and Insert set it, and
		/// LoadGeometry resolves it.
		/// </summary>
		public override Guid ReferenceID { get; set; } = Guid.Empty;

		public GH_Block_Instance()
		{
			m_value = null;
		}

		public GH_Block_Instance(InstanceReferenceGeometry i)
		{
			m_value = i;
		}

		public GH_Block_Instance(Guid defId, ObjectAttributes att, Transform transform)
		{
			m_value = new InstanceReferenceGeometry(defId, transform);
			// Null attributes fall back to the base attributes, and the name falls back to an
			// empty string.
			Attribute = att ?? GH_Attribute.BaseAtt;
			Name = att?.Name ?? "";
			Plane basePlane = Plane.WorldXY;
			basePlane.Transform(transform);
			BASE = basePlane;
		}
        /// <summary>
        /// Keeps both the object id and its geometry, so the result is linked and already loaded.
        /// </summary>
        public GH_Block_Instance(InstanceObject i)
		{
			ReferenceID = i.Id;
            m_value = i.Geometry as InstanceReferenceGeometry;
		}

		private BlockDefGoo _definition;
		public BlockDefGoo DEF
		{
			// Built from the parent definition id on first use and then cached; with no geometry
			// this throws.
			get { return _definition ?? (_definition = new BlockDefGoo(Value.ParentIdefId)); }
		}

		public Transform Xform => Value.Xform;
		/// <summary>
		/// Maps the origin through the instance transform, so a translation by (5,0,2) gives
		/// (5,0,2); with no geometry it is Point3d.Unset.
		/// </summary>
		public Point3d Anchor => Value?.Xform * Point3d.Origin ?? Point3d.Unset;

		public ObjectAttributes Attribute;
		public string Name;

		public override bool IsValid => Value != null;

		public override BoundingBox Boundingbox => GetBox().BoundingBox;

		public override string TypeDescription => "Represents an Instance Reference";

		public override string TypeName => "Rhino-Block";

		public bool IsUniform
		{
			get
			{
				Vector3d v = GetScale();
				// Compares the edge lengths exactly, so a scale of (2,2,2) is uniform but
				// (2,2,2.0000001) is not.
				return v.X == v.Y && v.Y == v.Z;
			}
		}

		public override InstanceReferenceGeometry Value
		{
			get { return m_value; }
			set
			{
				m_value = value;
				// Geometry assigned here is held only here, like geometry given to the constructor,
				// and its definition is looked up again.
				ReferenceID = Guid.Empty;
				_definition = null;
			}
		}

		public override bool IsGeometryLoaded => m_value != null;

		public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
		{
			try
			{
				// Adds a new instance of the definition, by its index, with this transform; any
				// exception is reported as false with an empty id.
				obj_guid = doc.Objects.AddInstanceObject(DEF.Index, Xform, att);
			}
			catch (Exception)
			{
				obj_guid = Guid.Empty;

				return false;
			}

			return true;
		}

		private static readonly Interval UNIT = new Interval(0, 1);

		/// <summary>
		/// Unit box that GetScale transforms to measure scale.
		/// </summary>
		private static readonly Box InitBox = new Box(Plane.WorldXY, UNIT, UNIT, UNIT);

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (!IsValid) return;
            // Duplicates each object of the definition, keeps only the curves, moves them by the
            // instance transform and draws them, so non-curve geometry gets no wire preview.
            DEF.Value.GetObjects()
                .Select(i=> i.DuplicateGeometry())
                .Where(i=> i is Curve )
                .Select(u=>
                {
                    var a = ((Curve) u);
                    a.Transform(Xform);
                    return a;
                })
                .ToList()
                .ForEach(i =>
            {
                args.Pipeline.DrawCurve(i,args.Color);
            });
            // The corners of the transformed definition box are drawn as control points.
            args.Pipeline.DrawPoints(GetBox().GetCorners(),PointStyle.ControlPoint,args.Thickness,args.Color);

        }
		public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }

	    /// <summary>
	    /// Uses the geometry's own bounding box, or an empty box when nothing is loaded.
	    /// </summary>
	    public BoundingBox ClippingBox => IsValid ? Value.GetBoundingBox(false) : BoundingBox.Empty;

		public override object ScriptVariable()
		{
			return m_value;
		}

		public Vector3d GetScale()
		{
			Box d = InitBox;
			// Edge lengths of the transformed unit box: scaling by 3 along X gives (3,1,1), while
			// a pure rotation gives (1,1,1).
			d.Transform(Xform);
			return new Vector3d(d.X.Length, d.Y.Length, d.Z.Length);
		}
		public Box GetBox()
		{
            if (!IsValid) return Box.Empty;
            
            // Box is a struct, so transforming this copy leaves the definition's box as it is.
            Box a = DEF.BBox;
			a.Transform(Xform);
			return a;
		}

		public override bool CastTo<TQ>(ref TQ target)
		{
			// Targets are tested in this order and the first match wins; a request for IGH_Goo
			// matches GH_Guid first and gets the reference id.
			if (typeof(TQ).IsAssignableFrom(typeof(GH_Guid)))
			{
				target = (TQ) (object) new GH_Guid(ReferenceID);
				return true;
			}

			if (typeof(TQ).IsAssignableFrom(typeof(GH_Transform)))
			{
				target = (TQ) (object) new GH_Transform(Value.Xform);
				return true;
			}

			if (typeof(TQ).IsAssignableFrom(typeof(BlockDefGoo)))
			{
				target = (TQ) (object) DEF;
				return true;
			}

			if (typeof(TQ).IsAssignableFrom(typeof(GH_Point)))
			{
				target = (TQ) (object) new GH_Point(Value.Xform * Point3d.Origin);
				return true;
			}

			if (typeof(TQ).IsAssignableFrom(typeof(GH_Plane)))
			{
				Plane a = Plane.WorldXY;
				a.Transform(Value.Xform);
				target = (TQ) (object) new GH_Plane(a);
				return true;
			}

			if (typeof(TQ).IsAssignableFrom(typeof(GH_Number)))
			{
				// A number target gets only the X scale.
				target = (TQ) (object) new GH_Number(GetScale().X);
				return true;
			}

			if (typeof(TQ).IsAssignableFrom(typeof(GH_Integer)))
			{
				target = (TQ) (object) new GH_Integer(DEF.Index);
				return true;
			}

			if (typeof(TQ).IsAssignableFrom(typeof(GH_Boolean)))
			{
				target = (TQ) (object) new GH_Boolean(IsUniform);
				return true;
			}

			if (typeof(TQ).IsAssignableFrom(typeof(GH_Number)) || typeof(TQ).IsAssignableFrom(typeof(GH_Vector)))
			{
				// For a vector target, the unit box is transformed and its three edge lengths are
				// returned; if the transform fails, the base cast decides.
				Box bbUsed = Bb;
				if (!bbUsed.Transform(Value.Xform)) return base.CastTo(ref target);
				if (typeof(TQ).IsAssignableFrom(typeof(GH_Number)))
				{
					target = (TQ) (object) new GH_Number(bbUsed.X.Length);
					return true;
				}

				target = (TQ) (object) new GH_Vector(new Vector3d(bbUsed.X.Length, bbUsed.Y.Length, bbUsed.Z.Length));
				return true;
			}

			return base.CastTo(ref target);
		}

		public override bool CastFrom(object source)
		{
			if (source == null)
				return false;

			if (source is Guid)
			{
				try
				{
					// Only the id is recorded; the geometry stays unloaded.
					ReferenceID = (Guid) source;
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}

			if (source is GH_Guid)
			{
				try
				{
					ReferenceID = ((GH_Guid) source).Value;
					// Loads the geometry through the base overload, which calls the document
					// overload below.
					LoadGeometry();
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}

			if (source is InstanceObject)
			{
				// Only the object id is taken, so the geometry is not loaded.
				InitByObject((InstanceObject) source);
				return true;
			}
			return base.CastFrom(source);
		}


		private void InitByObject(InstanceObject i)
		{
			ReferenceID = i.Id;
		}

		public override IGH_Goo Duplicate()
		{
			// MemberwiseClone is shallow, so the clone shares the geometry object, the attributes
			// and the cached definition.
			return this.MemberwiseClone() as IGH_Goo;
		}

		public override IGH_GeometricGoo DuplicateGeometry()
		{
			return MemberwiseClone() as IGH_GeometricGoo;
		}
		
		public override BoundingBox GetBoundingBox(Transform xform)
		{
            return Value.GetBoundingBox(xform);
		}

		public override IGH_GeometricGoo Transform(Transform xform)
		{
			// The result is built from the geometry alone, so it has no reference id, attributes
			// or name.
			InstanceReferenceGeometry duplicateGeometry = Value.DuplicateShallow() as InstanceReferenceGeometry;
            duplicateGeometry.Transform(xform);
            return new GH_Block_Instance(duplicateGeometry);
        }

		public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
		{
			return new GH_Box();
		}

		public override string ToString()
		{
            if (Value == null)
            {
                return "[Invalid Instance]";
            }
            try
			{
				// ▪ marks a linked item and ▫ one held only here; if the definition lookup throws,
				// the geometry is dropped, so IsValid turns false.
				return (IsReferencedGeometry ? "▪ " : "▫ ") + DEF.Name;
            }
            catch (Exception)
			{
				m_value = null;
			}
            return "Invalid Instance";
        }


		public Guid BakeGeometry(RhinoDoc doc)
		{
            Guid g;
            // Bakes with the stored attributes; on failure the returned id is empty.
            BakeGeometry(doc, Attribute, out g);
			return g;
		}

		public void Insert(RhinoDoc doc)
		{
		    ObjectTable table = doc.Objects;
			// Links this item to the newly added object and reloads the geometry from it.
			ReferenceID = table.AddInstanceObject(DEF.Index, Xform, Attribute);
			LoadGeometry(doc);
		}

		public override bool LoadGeometry(RhinoDoc doc)
		{
		    try
		    {
		        // Only an InstanceObject with this id counts; a missing object or one of another
		        // type returns false and leaves the value alone.
		        if (!(doc.Objects.FindId(ReferenceID) is InstanceObject instance)) return false;
		        m_value = instance.Geometry as InstanceReferenceGeometry;
		        _definition = null;
		    }
		    catch (Exception)
		    {
		        return false;
		    }
		    return true;
		}

		public override void ClearCaches()
		{
			_definition = null;
		}

		public override bool Write(GH_IWriter writer)
		{			
			// Only the id is written; the transform, attributes and name are not stored.
			writer.SetGuid("RefID", ReferenceID);
			return true;
		}

		public override bool Read(GH_IReader reader)
		{
            try
			{				
                ReferenceID = reader.GetGuid("RefID");	
			    return true;
			}
            catch (Exception)
			{
				return false;
			}
		}
	}
}
