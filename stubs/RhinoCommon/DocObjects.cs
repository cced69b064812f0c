// Stand-in for RhinoCommon.dll (Rhino): document components (attributes, layers, materials, styles,
// patterns, block definitions, groups) and the document's objects. Written from LegoPod's calls; not Rhino's code.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Render;
using Point = Rhino.Geometry.Point;

namespace Rhino.DocObjects
{
    public enum ObjectColorSource { ColorFromLayer = 0, ColorFromObject = 1, ColorFromMaterial = 2, ColorFromParent = 3 }
    public enum ObjectPlotColorSource { PlotColorFromLayer = 0, PlotColorFromObject = 1, PlotColorFromDisplay = 2, PlotColorFromParent = 3 }
    public enum ObjectPlotWeightSource { PlotWeightFromLayer = 0, PlotWeightFromObject = 1, PlotWeightFromParent = 3 }
    public enum ObjectMaterialSource { MaterialFromLayer = 0, MaterialFromObject = 1, MaterialFromParent = 3 }
    public enum ObjectDecoration { None = 0, StartArrowhead = 8, EndArrowhead = 16, BothArrowhead = 24 }
    public enum InstanceDefinitionUpdateType { Static = 0, Embedded = 1, LinkedAndEmbedded = 2, Linked = 3 }

    /// <summary>How an object is drawn and printed, plus its user strings and user dictionary.</summary>
    [Serializable]
    public class ObjectAttributes
    {
        private NameValueCollection _userStrings = new NameValueCollection();
        private ArchivableDictionary _userDictionary = new ArchivableDictionary();

        public Guid ObjectId { get; internal set; }
        public string Name { get; set; } = "";
        public int LayerIndex { get; set; }
        public ObjectColorSource ColorSource { get; set; }
        public Color ObjectColor { get; set; } = Color.Black;
        public ObjectPlotColorSource PlotColorSource { get; set; }
        public ObjectPlotWeightSource PlotWeightSource { get; set; }
        public double PlotWeight { get; set; }
        public int MaterialIndex { get; set; } = -1;
        public ObjectMaterialSource MaterialSource { get; set; }
        public ObjectDecoration ObjectDecoration { get; set; }
        public bool Visible { get; set; } = true;
        public ArchivableDictionary UserDictionary => _userDictionary;
        public int UserStringCount => _userStrings.Count;
        internal List<int> GroupIndices = new List<int>();

        public bool SetUserString(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            if (value == null)
            {
                _userStrings.Remove(key);
            }
            else
            {
                _userStrings[key] = value;
            }
            return true;
        }

        public string GetUserString(string key) => _userStrings[key];
        public NameValueCollection GetUserStrings() => new NameValueCollection(_userStrings);
        public ObjectAttributes Duplicate() => (ObjectAttributes)Runtime.CommonObject.Copy(this);
        /// <summary>
        /// Does nothing in this stub. In RhinoCommon it detaches the attributes from the document's
        /// native copy so they can be kept after a command ends.
        /// </summary>
        public void EnsurePrivateCopy() { }
        public int[] GetGroupList() => GroupIndices.Count == 0 ? null : GroupIndices.ToArray();
        public void AddToGroup(int groupIndex)
        {
            if (!GroupIndices.Contains(groupIndex))
            {
                GroupIndices.Add(groupIndex);
            }
        }
    }

    /// <summary>Shared part of table entries: index, id and name.</summary>
    [Serializable]
    public abstract class ModelComponent
    {
        public int Index { get; internal set; } = -1;
        public Guid Id { get; internal set; } = Guid.NewGuid();
        public string Name { get; set; } = "";
        public bool IsDeleted { get; internal set; }
        public override string ToString() => Name;
    }

    [Serializable]
    public class Layer : ModelComponent
    {
        public Guid ParentLayerId { get; set; }
        public Color Color { get; set; } = Color.Black;
        public double PlotWeight { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsLocked { get; set; }
        [NonSerialized]
        internal RhinoDoc Document;

        /// <summary>Names of the parents and the layer, joined by "::".</summary>
        public string FullPath
        {
            get
            {
                var parent = ParentLayerId == Guid.Empty ? null : Document?.Layers.FirstOrDefault(l => l.Id == ParentLayerId);
                return parent == null || parent == this ? Name : parent.FullPath + "::" + Name;
            }
        }
    }

    [Serializable]
    public class Material : ModelComponent
    {
        public Color AmbientColor { get; set; } = Color.Black;
        public Color DiffuseColor { get; set; } = Color.White;
        public Color EmissionColor { get; set; } = Color.Black;
        public Color ReflectionColor { get; set; } = Color.White;
        public double Reflectivity { get; set; }
        public double ReflectionGlossiness { get; set; }
        public double Transparency { get; set; }
        public int MaterialIndex => Index;
        [NonSerialized]
        internal RhinoDoc Document;
        public RenderMaterial RenderMaterial => new RenderMaterial(this);

        /// <summary>Writes this material's values back to the document's material of the same index.</summary>
        public bool CommitChanges() => Document != null && Index >= 0 && Document.Materials.Modify(this, Index, true);
    }

    [Serializable]
    public class Font
    {
        public Font(string familyName)
        {
            FamilyName = familyName ?? "Arial";
            // In this stub the face is always Regular, and Bold and Italic are always false,
            // whatever family is named. In RhinoCommon these come from the font itself.
            FaceName = "Regular";
        }

        public string FamilyName { get; }
        public string FaceName { get; }
        public string FamilyPlusFaceName => FamilyName + " " + FaceName;
        public bool Bold => false;
        public bool Italic => false;
        public override string ToString() => FamilyName;
    }

    public enum TextHorizontalAlignment { Left = 0, Center = 1, Right = 2, Auto = 3 }
    public enum TextVerticalAlignment { Top = 0, MiddleOfTop = 1, BottomOfTop = 2, Middle = 3, MiddleOfBottom = 4, Bottom = 5, BottomOfBoundingBox = 6 }

    [Serializable]
    public class DimensionStyle : ModelComponent
    {
        public Font Font { get; set; } = new Font("Arial");
        public double TextHeight { get; set; } = 1.0;
        public double DimensionScale { get; set; } = 1.0;
        public TextHorizontalAlignment TextHorizontalAlignment { get; set; }
        public TextVerticalAlignment TextVerticalAlignment { get; set; } = TextVerticalAlignment.Top;

        /// <summary>Takes every setting of the other style but keeps own name, index and id.</summary>
        public void CopyFrom(DimensionStyle source)
        {
            Font = source.Font;
            TextHeight = source.TextHeight;
            DimensionScale = source.DimensionScale;
            TextHorizontalAlignment = source.TextHorizontalAlignment;
            TextVerticalAlignment = source.TextVerticalAlignment;
        }

        internal DimensionStyle Copy() => (DimensionStyle)Runtime.CommonObject.Copy(this);
    }

    public enum HatchPatternFillType { Solid = 0, Gradient = 1, Lines = 2 }

    /// <summary>One family of parallel lines of a hatch pattern (angle in radians, spacing between lines).</summary>
    [Serializable]
    public class HatchLine
    {
        public HatchLine(double angleRadians, double spacing)
        {
            Angle = angleRadians; Spacing = spacing;
        }

        public double Angle { get; }
        public double Spacing { get; }
    }

    [Serializable]
    public class HatchPattern : ModelComponent
    {
        public HatchPatternFillType FillType { get; set; }
        public string Description { get; set; } = "";
        internal List<HatchLine> Lines = new List<HatchLine>();
    }

    [Serializable]
    public class Group : ModelComponent
    {
    }

    /// <summary>A block definition: named geometry with attributes, inserted by instances.</summary>
    public class InstanceDefinition : ModelComponent
    {
        [NonSerialized]
        internal RhinoDoc Document;
        internal List<RhinoObject> Objects = new List<RhinoObject>();

        public string Description { get; set; } = "";
        public InstanceDefinitionUpdateType UpdateType { get; internal set; }
        public string SourceArchive { get; internal set; } = "";
        public ArchivableDictionary UserDictionary { get; } = new ArchivableDictionary();
        public Point3d BasePoint { get; internal set; }
        public int ObjectCount => Objects.Count;

        public RhinoObject[] GetObjects() => Objects.ToArray();
        public RhinoObject Object(int index) => Objects[index];

        /// <summary>The instance objects in the document that use this definition.</summary>
        public InstanceObject[] GetReferences(int wheretoLook) => Document == null ? new InstanceObject[0]
            : Document.Objects.FindByObjectType(ObjectType.InstanceReference).Cast<InstanceObject>().Where(i => i.InstanceDefinition?.Id == Id).ToArray();

        internal void SetGeometry(IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
        {
            var atts = attributes?.ToList() ?? new List<ObjectAttributes>();
            Objects = geometry.Select((g, i) =>
            {
                var a = (i < atts.Count ? atts[i] : atts.LastOrDefault())?.Duplicate() ?? new ObjectAttributes();
                var o = RhinoObject.Create(Document, Guid.NewGuid(), g.Duplicate(), a);
                o.Commit = Commit;
                return o;
            }).ToList();
        }

        private bool Commit(RhinoObject edited)
        {
            var i = Objects.FindIndex(o => o.Id == edited.Id);
            if (i < 0)
            {
                return false;
            }
            Objects[i] = edited;
            return true;
        }
    }

    /// <summary>
    /// An object of the document. Its Geometry and Attributes are this object's own copies:
    /// edits reach the document through CommitChanges (or the table's Replace / ModifyAttributes).
    /// </summary>
    public class RhinoObject
    {
        internal Func<RhinoObject, bool> Commit;

        public Guid Id { get; internal set; }
        public RhinoDoc Document { get; internal set; }
        public GeometryBase Geometry { get; internal set; }
        public ObjectAttributes Attributes { get; set; }
        public ObjectType ObjectType => Geometry?.ObjectType ?? ObjectType.None;
        public bool IsDeleted { get; internal set; }
        public string Name => Attributes?.Name;

        public bool CommitChanges() => Commit != null && Commit(this);
        public GeometryBase DuplicateGeometry() => Geometry?.Duplicate();
        /// <summary>
        /// Only 1 or 0 comes back here. RhinoCommon's Select can also give 2 for a persistent
        /// selection.
        /// </summary>
        public int Select(bool on) => Document != null && Document.Objects.Select(Id, on) ? 1 : 0;
        /// <summary>
        /// The checkSubObjects argument is ignored, and the result is only 0 or 1. RhinoCommon also
        /// gives 2 for a persistent selection and 3 when only subobjects are selected.
        /// </summary>
        public int IsSelected(bool checkSubObjects) => Document != null && Document.Objects.IsSelected(Id) ? 1 : 0;
        public override string ToString() => $"{GetType().Name} {Id}";

        internal static RhinoObject Create(RhinoDoc doc, Guid id, GeometryBase geometry, ObjectAttributes attributes)
        {
            RhinoObject o;
            switch (geometry)
            {
                case InstanceReferenceGeometry _: o = new InstanceObject(); break;
                case TextEntity _: o = new TextObject(); break;
                case TextDot _: o = new TextDotObject(); break;
                case Hatch _: o = new HatchObject(); break;
                case Curve _: o = new CurveObject(); break;
                case Point _: o = new PointObject(); break;
                case Mesh _: o = new MeshObject(); break;
                case Brep _: o = new BrepObject(); break;
                default: o = new RhinoObject(); break;
            }
            o.Document = doc;
            o.Id = id;
            o.Geometry = geometry;
            o.Attributes = attributes;
            attributes.ObjectId = id;
            return o;
        }
    }

    public class PointObject : RhinoObject
    {
    }

    public class CurveObject : RhinoObject
    {
    }

    public class MeshObject : RhinoObject
    {
    }

    public class BrepObject : RhinoObject
    {
    }

    public class AnnotationObjectBase : RhinoObject
    {
        public AnnotationBase AnnotationGeometry => Geometry as AnnotationBase;
    }

    public class TextObject : AnnotationObjectBase
    {
        public TextEntity TextGeometry => Geometry as TextEntity;
    }

    public class TextDotObject : RhinoObject
    {
    }

    public class HatchObject : RhinoObject
    {
        public Hatch HatchGeometry => Geometry as Hatch;
    }

    public class InstanceObject : RhinoObject
    {
        private InstanceReferenceGeometry Reference => Geometry as InstanceReferenceGeometry;

        public Transform InstanceXform => Reference?.Xform ?? Transform.Identity;
        public Point3d InsertionPoint => InstanceXform * Point3d.Origin;

        /// <summary>The definition, looked up in the object's document (else the active one).</summary>
        public InstanceDefinition InstanceDefinition => (Document ?? RhinoDoc.ActiveDoc)?.InstanceDefinitions.Find(Reference?.ParentIdefId ?? Guid.Empty, true);
    }

    /// <summary>A reference to a document object by id.</summary>
    public class ObjRef
    {
        private readonly RhinoDoc _doc;

        public ObjRef(Guid id) : this(RhinoDoc.ActiveDoc, id) { }

        public ObjRef(RhinoDoc doc, Guid id)
        {
            _doc = doc;
            ObjectId = id;
        }

        public ObjRef(RhinoObject rhinoObject) : this(rhinoObject.Document ?? RhinoDoc.ActiveDoc, rhinoObject.Id) { }

        public Guid ObjectId { get; }
        public RhinoDoc Document => _doc;
        public RhinoObject Object() => _doc?.Objects.FindId(ObjectId);
        public GeometryBase Geometry() => Object()?.Geometry;
        public Curve Curve() => Geometry() as Curve;
        public Brep Brep() => Geometry() as Brep;
        public Mesh Mesh() => Geometry() as Mesh;
        public Point Point() => Geometry() as Point;
        public TextEntity TextEntity() => Geometry() as TextEntity;
        public TextDot TextDot() => Geometry() as TextDot;
        public Hatch Hatch() => Geometry() as Hatch;
    }
}
