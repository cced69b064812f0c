using System;
using System.Collections.Generic;
using System.Linq;
using LegoPod;
using LegoPod.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;

namespace LegoPod.Params
{
    /// <summary>
    /// The block definition Goo class.
    /// </summary>
    public sealed class BlockDefGoo : GH_Goo<InstanceDefinition>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LegoPod.Params.BlockDefGoo"/> class.
        /// </summary>
        public BlockDefGoo(string name)
        {
            Initialaze(name);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LegoPod.Params.BlockDefGoo"/> class.
        /// </summary>
        public BlockDefGoo(InstanceDefinition refox)
        {
            Initialaze(refox);
        }

        void Initialaze(InstanceDefinition def)
        {
            Value = def;
            Initialaze();
        }
        void Initialaze(Guid id)
        {
            // Find with true also matches deleted definitions; a null result leaves Value null and
            // skips the bounding box, so IsValid becomes false.
            Value = Server.ActiveRhinoDoc.InstanceDefinitions.Find(id, true);
            if (Value == null) return;
            Initialaze();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="LegoPod.Params.BlockDefGoo"/> class.
        /// </summary>
        public BlockDefGoo(Guid id)
        {
            Initialaze(id);
        }

        void Initialaze()
        {
            // Starts from an empty box and unions in every object's box, so the result spans
            // the members' geometry only; with no objects the box stays empty.
            BoundingBox b = BoundingBox.Empty;
            foreach (var obj in Value.GetObjects())
            {
                // Passing true asks for an accurate box rather than a fast, looser one, so BBox
                // follows the real geometry of the block.
                var bnd = obj.Geometry.GetBoundingBox(true);
                b.Union(bnd);
            }
            BBox = new Box(b);
        }

        void Initialaze(string name)
        {
            // Writes the backing field directly, then measures the box; if no definition has this
            // name, the box step dereferences a null Value and throws, which Read and CastFrom
            // turn into false.
            m_value = Server.ActiveRhinoDoc.InstanceDefinitions.Find(name);
            Initialaze();
        }

        #endregion
        #region Property
        public Box BBox {get; set;}

        #endregion
        #region Methods

        /// <summary>
        /// Reads from the specified reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns></returns>
        public override bool Read(GH_IReader reader)
        {
            try
            {
                // Only the block name is stored, so loading resolves it again in the document
                // active at load time; a block renamed or missing there makes Read return false.
                Initialaze(reader.GetString("BlockName"));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <returns></returns>
        public override bool Write(GH_IWriter writer)
        {
            // Saves the name, not the id, to pair with Read; Value must be set here or this
            // throws.
            writer.SetString("BlockName", Value.Name);
            return true;
        }

        public BlockDefGoo() { }
        /// <summary>
        /// Casts to.
        /// </summary>
        /// <typeparam name="Q"></typeparam>
        /// <param name="target">The target.</param>
        /// <returns></returns>
        public override bool CastTo<Q>(ref Q target)
        {
            // Each check asks whether the requested type can hold the wrapper, so asking for
            // IGH_Goo or a base type also lands in the first match, here an integer index.
            if (typeof(Q).IsAssignableFrom(typeof(GH_Integer)))
            {
                target = (Q)(object)new GH_Integer(Value.Index);
                return true;
            }
            if (typeof(Q).IsAssignableFrom(typeof(GH_Guid)))
            {
                target = (Q)(object)new GH_Guid(Value.Id);
                return true;
            }
            if (typeof (Q).IsAssignableFrom (typeof (GH_Box)))
            {
                target = (Q)(object)new GH_Box(BBox);
                return true;
            }
            if (typeof (Q).IsAssignableFrom (typeof (GH_GeometryGroup)))
            {
                var o = new GH_GeometryGroup();
                // Each object in the definition is converted on its own, so the group holds the
                // block's geometry in definition space with no instance transform.
                o.Objects.AddRange(Value.GetObjects().Select(i => GH_Convert.ToGeometricGoo(i.Geometry)));
                target = (Q)(object)o;
                return true;
            }
            return base.CastTo<Q>(ref target);
        }

        /// <summary>
        /// Casts the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        public override bool CastFrom(object source)
        {
            if (source == null) return false;
            if (source is GH_String)
            {
                try
                {
                    Initialaze((source as GH_String).Value);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            if (source is GH_Block_Instance)
            {
                // Checks the source itself; when it is goo, the instance's definition and box are
                // taken, and the cast fails when the definition is missing.
                if (!(source is IGH_Goo)) return base.CastFrom(source);

                BlockDefGoo def = (source as GH_Block_Instance).DEF;
                Value = def.Value;
                BBox = def.BBox;
                return (Value != null);
            }

            // A definition id loads the definition and box from the document; any other source
            // fails.
            if (!(source is GH_Guid)) return false;
            Initialaze((source as GH_Guid).Value);
            return (Value != null);
        }

        /// <summary>
        /// Duplicates this instance.
        /// </summary>
        /// <returns></returns>
        public override IGH_Goo Duplicate()
        {
            // Shallow copy: the copy shares the same definition object, and BBox, as a struct, is
            // copied by value.
            return MemberwiseClone() as IGH_Goo;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            if (Value != null)
            {
                try
                {
                    // Reading the name of a definition that is no longer valid can throw; the
                    // wrapper then clears itself, so later IsValid checks report false.
                    return Value.Name;
                }
                catch (Exception)
                {
                    Value = null;
                }
            }
            return "Invalid Block";
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether or not this <see cref="LegoPod.Params.BlockDefGoo"/> is valid.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public override bool IsValid
        {
            get { return (Value != null); }
        }

        /// <summary>
        /// Gets the type description of this object.
        /// </summary>
        public override string TypeDescription
        {
            get { return "Represents a Block Definition"; }
        }

        /// <summary>
        /// Gets the name of the type. This is the equivalent of calling YourClass.GetType().Name.
        /// </summary>
        public override string TypeName
        {
            get { return "RhinoBlock"; }
        }

        /// <summary>
        /// Id of the block definition, or an empty Guid if there is none.
        /// </summary>
        public Guid ID
        {
            get { return Value?.Id ?? Guid.Empty; }
        }
        public string Name
        {
            get { return Value?.Name ?? ""; }
        }

        public int Index
        {
            // -1 marks the absence of a definition, since valid document indices start at zero.
            get { return Value?.Index ?? -1; }
        }

        /// <summary>
        /// Accesses Active Document Block Definitions
        /// </summary>
        public static List<InstanceDefinition> ActiveDefinitions
        {
            get
            {
                return Server.ActiveRhinoDoc.InstanceDefinitions.ToList();
            }
        }
        /// <summary>
        /// Accesses Active Document Block Definitions
        /// </summary>
        public static List<BlockDefGoo> ActiveDefinitionsGoo
        {
            get
            {
                return ActiveDefinitions.Select(i => new BlockDefGoo(i)).ToList();
            }
        }

        #endregion
        public override object ScriptVariable()
        {
            return m_value;
        }

        public static List<string> GetNameList()
        {
            return Server.ActiveRhinoDoc.InstanceDefinitions.Select(i => i.Name).ToList();
        }
        /// <summary>
        /// Builds a transform that fits this block's bounding box into b2: move from this box's
        /// first corner frame to b2's, then scale along b2's axes about its first corner.
        /// </summary>
        public Transform boxform(Box b2)
        {

            Box b1 = BBox;
            
            Plane p1 = b1.Plane;
            p1.Origin = b1.GetCorners()[0];
            Plane p2 = b2.Plane;
            p2.Origin = b2.GetCorners()[0];

            var scale = new double[3];
            // Ratios per axis, for example a 2-unit X edge mapped onto a 6-unit edge gives 3; a
            // flat box with a zero length edge gives an infinite factor.
            scale[0] = b2.X.Length / b1.X.Length;
            scale[1] = b2.Y.Length / b1.Y.Length;
            scale[2] = b2.Z.Length / b1.Z.Length;

            var sca = Transform.Scale(p2, scale[0], scale[1], scale[2]);

            var transformer = Transform.PlaneToPlane(p1, p2);
            // Orientation matters: the plane-to-plane move is applied first, then the scale about
            // b2's plane, so the scale runs along b2's axes and not this box's.
            return sca * transformer;
        }

    }

}
