// Stand-in for RhinoCommon.dll (Rhino): the document's tables (objects, layers, materials, block definitions,
// dimension styles, hatch patterns, groups). Written from LegoPod's calls; not Rhino's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.FileIO;
using Rhino.Geometry;
using Point = Rhino.Geometry.Point;

namespace Rhino.DocObjects.Tables
{
    /// <summary>An indexed list of components; deleted entries keep their index.</summary>
    public abstract class ComponentTable<T> : IEnumerable<T> where T : ModelComponent
    {
        internal readonly List<T> Items = new List<T>();

        protected ComponentTable(RhinoDoc doc)
        {
            Document = doc;
        }

        public RhinoDoc Document { get; }
        public int Count => Items.Count;
        public T this[int index] => index >= 0 && index < Items.Count ? Items[index] : null;

        internal int AddItem(T item)
        {
            item.Index = Items.Count;
            Items.Add(item);
            return item.Index;
        }

        internal T FindByName(string name) => Items.FirstOrDefault(i => !i.IsDeleted && string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
        public T FindName(string name) => FindByName(name);
        public IEnumerator<T> GetEnumerator() => Items.Where(i => !i.IsDeleted).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class LayerTable : ComponentTable<Layer>
    {
        internal LayerTable(RhinoDoc doc) : base(doc)
        {
            Add(new Layer { Name = "Default" });
        }

        public int CurrentLayerIndex { get; set; }

        public int Add(Layer layer)
        {
            if (layer == null || string.IsNullOrEmpty(layer.Name) || Items.Any(l => !l.IsDeleted && l.Name == layer.Name && l.ParentLayerId == layer.ParentLayerId))
            {
                return -1;
            }
            var copy = (Layer)Runtime.CommonObject.Copy(layer);
            copy.Id = Guid.NewGuid();
            copy.Document = Document;
            return AddItem(copy);
        }

        public int Add(string layerName, Color layerColor) => Add(new Layer { Name = layerName, Color = layerColor });

        /// <summary>
        /// ignoreDeletedLayers is ignored, so a deleted layer is never found. Rhino's Find returns
        /// deleted layers when the flag is false. The name also matches a layer under any parent.
        /// </summary>
        public int Find(string layerName, bool ignoreDeletedLayers) => FindByName(layerName)?.Index ?? -1;

        public int Find(Guid layerId, bool ignoreDeletedLayers, int notFoundReturnValue) => Items.FirstOrDefault(l => l.Id == layerId && !(ignoreDeletedLayers && l.IsDeleted))?.Index ?? notFoundReturnValue;

        public Layer FindIndex(int index) => this[index];

        /// <summary>Copies the given layer's settings onto the layer at the index.</summary>
        public bool Modify(Layer newSettings, int layerIndex, bool quiet)
        {
            var l = this[layerIndex];
            if (l == null || newSettings == null)
            {
                return false;
            }
            // Only these six settings are copied. Rhino's Modify takes on all of the given layer's
            // settings, so here the layer's other settings, such as its linetype or render
            // material, stay as they were.
            l.Name = newSettings.Name;
            l.Color = newSettings.Color;
            l.PlotWeight = newSettings.PlotWeight;
            l.ParentLayerId = newSettings.ParentLayerId;
            l.IsVisible = newSettings.IsVisible;
            l.IsLocked = newSettings.IsLocked;
            return true;
        }
    }

    public sealed class MaterialTable : ComponentTable<Material>
    {
        internal MaterialTable(RhinoDoc doc) : base(doc) { }

        /// <summary>An index out of range (an object's -1: no material of its own) gives a default material.</summary>
        public new Material this[int index] => base[index] ?? new Material();

        public int Add() => Add(new Material());

        public int Add(Material material)
        {
            var copy = (Material)Runtime.CommonObject.Copy(material);
            copy.Id = Guid.NewGuid();
            copy.Document = Document;
            var i = AddItem(copy);
            material.Index = i;
            material.Id = copy.Id;
            material.Document = Document;
            return i;
        }

        /// <summary>
        /// ignoreDeletedMaterials is ignored, and a deleted material is never matched. Rhino
        /// honours the flag.
        /// </summary>
        public int Find(string materialName, bool ignoreDeletedMaterials) => FindByName(materialName)?.Index ?? -1;
        public Material FindId(Guid id) => Items.FirstOrDefault(m => m.Id == id);

        public bool Modify(Material newSettings, int materialIndex, bool quiet)
        {
            if (base[materialIndex] == null || newSettings == null)
            {
                return false;
            }
            var copy = (Material)Runtime.CommonObject.Copy(newSettings);
            copy.Index = materialIndex;
            copy.Id = Items[materialIndex].Id;
            copy.Document = Document;
            Items[materialIndex] = copy;
            return true;
        }
    }

    public sealed class DimStyleTable : ComponentTable<DimensionStyle>
    {
        internal DimStyleTable(RhinoDoc doc) : base(doc)
        {
            AddItem(new DimensionStyle { Name = "Default" });
        }

        /// <summary>
        /// Fixed to the first style in this stub. Rhino's Current follows the document's current
        /// dimension style, which can be changed.
        /// </summary>
        public DimensionStyle Current => this[0];

        /// <summary>Adds a style with the settings of the first style; -1 when the name is taken.</summary>
        public int Add(string name)
        {
            if (string.IsNullOrEmpty(name) || FindByName(name) != null)
            {
                return -1;
            }
            var s = new DimensionStyle { Name = name };
            if (Count > 0)
            {
                s.CopyFrom(this[0]);
            }
            return AddItem(s);
        }

        /// <summary>
        /// ignoreDeleted is ignored here, so a deleted style is still returned. Rhino skips deleted
        /// styles when the flag is true.
        /// </summary>
        public DimensionStyle Find(Guid id, bool ignoreDeleted) => Items.FirstOrDefault(s => s.Id == id);

        public bool Modify(DimensionStyle newSettings, int index, bool quiet)
        {
            var s = this[index];
            if (s == null || newSettings == null)
            {
                return false;
            }
            if (!ReferenceEquals(s, newSettings))
            {
                s.CopyFrom(newSettings);
                s.Name = newSettings.Name;
            }
            return true;
        }
    }

    public sealed class HatchPatternTable : ComponentTable<HatchPattern>
    {
        internal HatchPatternTable(RhinoDoc doc) : base(doc)
        {
            AddItem(new HatchPattern { Name = "Solid", FillType = HatchPatternFillType.Solid, Description = "Solid fill" });
            var h1 = new HatchPattern { Name = "Hatch1", FillType = HatchPatternFillType.Lines, Description = "Lines at 45 degrees" };
            h1.Lines.Add(new HatchLine(Math.PI / 4, 0.125));
            AddItem(h1);
            var grid = new HatchPattern { Name = "Grid", FillType = HatchPatternFillType.Lines, Description = "Square grid" };
            grid.Lines.Add(new HatchLine(0, 0.25));
            grid.Lines.Add(new HatchLine(Math.PI / 2, 0.25));
            AddItem(grid);
        }

        public int Add(HatchPattern pattern) => pattern == null || FindByName(pattern.Name) != null ? -1 : AddItem(pattern);
        /// <summary>
        /// ignoreDeleted has no effect: deleted patterns are always skipped, even when Rhino would
        /// include them.
        /// </summary>
        public int Find(string name, bool ignoreDeleted) => FindByName(name)?.Index ?? -1;
    }

    public sealed class GroupTable : ComponentTable<Group>
    {
        internal GroupTable(RhinoDoc doc) : base(doc) { }

        public int Add() => Add(null, new Guid[0]);
        public int Add(IEnumerable<Guid> objectIds) => Add(null, objectIds);
        public int Add(string groupName) => Add(groupName, new Guid[0]);

        /// <summary>Adds a group (an empty name gets "Group NN") and puts the objects in it.</summary>
        public int Add(string groupName, IEnumerable<Guid> objectIds)
        {
            if (!string.IsNullOrEmpty(groupName) && FindByName(groupName) != null)
            {
                return -1;
            }
            var i = AddItem(new Group { Name = string.IsNullOrEmpty(groupName) ? $"Group{Count:00}" : groupName });
            AddToGroup(i, objectIds);
            return i;
        }

        public bool AddToGroup(int groupIndex, IEnumerable<Guid> objectIds)
        {
            if (this[groupIndex] == null)
            {
                return false;
            }
            var ok = true;
            foreach (var id in objectIds ?? new Guid[0])
            {
                ok &= Document.Objects.ChangeEntry(id, e => e.Attributes.AddToGroup(groupIndex));
            }
            return ok;
        }

        public bool AddToGroup(int groupIndex, Guid objectId) => AddToGroup(groupIndex, new[] { objectId });

        public int Find(string groupName) => FindByName(groupName)?.Index ?? -1;

        public string[] GroupNames(bool ignoreDeletedGroups) => Items.Where(g => !(ignoreDeletedGroups && g.IsDeleted)).Select(g => g.Name).ToArray();

        public RhinoObject[] GroupMembers(int groupIndex) => Document.Objects.Where(o => o.Attributes.GetGroupList()?.Contains(groupIndex) == true).ToArray();
    }

    public sealed class InstanceDefinitionTable : ComponentTable<InstanceDefinition>
    {
        internal InstanceDefinitionTable(RhinoDoc doc) : base(doc) { }

        public InstanceDefinition Find(string instanceDefinitionName) => FindByName(instanceDefinitionName);
        /// <summary>
        /// The flag is ignored, and deleted definitions are always skipped. Rhino returns a deleted
        /// definition when the flag is false.
        /// </summary>
        public InstanceDefinition Find(string instanceDefinitionName, bool ignoreDeletedInstanceDefinitions) => FindByName(instanceDefinitionName);
        /// <summary>
        /// Unlike the name lookups above, this one honours the flag, so a deleted definition is
        /// found by id when it is false.
        /// </summary>
        public InstanceDefinition Find(Guid instanceId, bool ignoreDeletedInstanceDefinitions) => Items.FirstOrDefault(d => d.Id == instanceId && !(ignoreDeletedInstanceDefinitions && d.IsDeleted));

        public InstanceDefinition[] GetList(bool ignoreDeleted) => Items.Where(d => !(ignoreDeleted && d.IsDeleted)).ToArray();

        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry) => Add(name, description, basePoint, geometry, null);

        public int Add(string name, string description, Point3d basePoint, GeometryBase geometry, ObjectAttributes attributes) => Add(name, description, basePoint, new[] { geometry }, new[] { attributes });

        /// <summary>Adds a definition; its geometry is moved so the base point lands on the origin.</summary>
        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
        {
            if (string.IsNullOrEmpty(name) || FindByName(name) != null || geometry == null)
            {
                return -1;
            }
            var d = new InstanceDefinition { Name = name, Description = description ?? "", Document = Document, BasePoint = basePoint };
            d.SetGeometry(Moved(geometry, basePoint), attributes);
            return AddItem(d);
        }

        private static IEnumerable<GeometryBase> Moved(IEnumerable<GeometryBase> geometry, Point3d basePoint)
        {
            var move = Transform.Translation(Point3d.Origin - basePoint);
            return geometry.Where(g => g != null).Select(g =>
            {
                var c = g.Duplicate();
                c.Transform(move);
                return c;
            }).ToList();
        }

        public bool Modify(int idefIndex, string newName, string newDescription, bool quiet)
        {
            var d = this[idefIndex];
            if (d == null || string.IsNullOrEmpty(newName) || (FindByName(newName) is InstanceDefinition other && other != d))
            {
                return false;
            }
            d.Name = newName;
            d.Description = newDescription ?? "";
            return true;
        }

        public bool Modify(InstanceDefinition idef, string newName, string newDescription, bool quiet) => idef != null && Modify(idef.Index, newName, newDescription, quiet);

        public bool ModifyGeometry(int idefIndex, IEnumerable<GeometryBase> newGeometry) => ModifyGeometry(idefIndex, newGeometry, null);

        public bool ModifyGeometry(int idefIndex, IEnumerable<GeometryBase> newGeometry, IEnumerable<ObjectAttributes> newAttributes)
        {
            var d = this[idefIndex];
            if (d == null || newGeometry == null)
            {
                return false;
            }
            d.SetGeometry(newGeometry.Where(g => g != null), newAttributes);
            return true;
        }

        public bool Delete(int idefIndex, bool deleteReferences, bool quiet)
        {
            var d = this[idefIndex];
            if (d == null || (!deleteReferences && d.GetReferences(0).Length > 0))
            {
                return false;
            }
            foreach (var r in d.GetReferences(0))
            {
                Document.Objects.Delete(r.Id, true);
            }
            d.IsDeleted = true;
            return true;
        }

        /// <summary>
        /// Reads the .3dm file and makes its objects the definition's geometry; the definition
        /// remembers the file and becomes linked (a static definition becomes embedded from the file).
        /// </summary>
        public bool UpdateLinkedInstanceDefinition(int idefIndex, string filename, bool updateNestedLinks, bool quiet)
        {
            var d = this[idefIndex];
            var file = File3dm.Read(filename);
            if (d == null || file == null)
            {
                return false;
            }
            // The file's own definitions come along (by name), so the instances in the linked block find theirs.
            var added = new List<InstanceDefinitionGeometry>();
            var ids = new Dictionary<Guid, Guid>();
            foreach (var fd in file.AllInstanceDefinitions)
            {
                var existing = Find(fd.Name);
                if (existing == null)
                {
                    existing = this[Add(fd.Name, fd.Description, Point3d.Origin, new GeometryBase[0])];
                    added.Add(fd);
                }
                ids[fd.Id] = existing.Id;
            }
            foreach (var r in file.Objects.Concat(file.AllInstanceDefinitions.SelectMany(fd => fd.Objects)).Select(o => o.Geometry).OfType<InstanceReferenceGeometry>())
            {
                r.ParentIdefId = ids.TryGetValue(r.ParentIdefId, out var id) ? id : r.ParentIdefId;
            }
            foreach (var fd in added)
            {
                ModifyGeometry(Find(fd.Name).Index, fd.Objects.Select(o => o.Geometry), fd.Objects.Select(o => o.Attributes));
            }
            d.SetGeometry(file.Objects.Select(o => o.Geometry), file.Objects.Select(o => o.Attributes));
            d.SourceArchive = filename;
            if (d.UpdateType == InstanceDefinitionUpdateType.Static)
            {
                d.UpdateType = InstanceDefinitionUpdateType.Embedded;
            }
            return true;
        }
    }

    /// <summary>The document's objects. Lookups hand out copies; changes come back through the table.</summary>
    public sealed class ObjectTable : IEnumerable<RhinoObject>
    {
        internal sealed class Entry
        {
            public Guid Id;
            public GeometryBase Geometry;
            public ObjectAttributes Attributes;
            public bool Selected;
        }

        private readonly List<Entry> _entries = new List<Entry>();

        internal ObjectTable(RhinoDoc doc)
        {
            Document = doc;
        }

        public RhinoDoc Document { get; }
        public int Count => _entries.Count;

        private Entry Get(Guid id) => _entries.FirstOrDefault(e => e.Id == id);

        private RhinoObject View(Entry e)
        {
            var o = RhinoObject.Create(Document, e.Id, e.Geometry.Duplicate(), e.Attributes.Duplicate());
            o.Commit = Commit;
            return o;
        }

        private bool Commit(RhinoObject o)
        {
            var e = Get(o.Id);
            if (e == null || o.Geometry == null)
            {
                return false;
            }
            e.Geometry = o.Geometry.Duplicate();
            e.Attributes = (o.Attributes ?? e.Attributes).Duplicate();
            e.Attributes.ObjectId = e.Id;
            return true;
        }

        internal bool ChangeEntry(Guid id, Action<Entry> change)
        {
            var e = Get(id);
            if (e == null)
            {
                return false;
            }
            change(e);
            return true;
        }

        public Guid Add(GeometryBase geometry) => Add(geometry, null);

        public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            if (geometry == null || !geometry.IsValid)
            {
                return Guid.Empty;
            }
            var a = attributes?.Duplicate() ?? new ObjectAttributes { LayerIndex = Document.Layers.CurrentLayerIndex };
            var e = new Entry { Id = Guid.NewGuid(), Geometry = geometry.Duplicate(), Attributes = a };
            a.ObjectId = e.Id;
            _entries.Add(e);
            return e.Id;
        }

        public Guid AddPoint(Point3d point) => Add(new Point(point), null);
        public Guid AddPoint(Point3d point, ObjectAttributes attributes) => Add(new Point(point), attributes);
        public Guid AddLine(Line line) => Add(new LineCurve(line), null);
        public Guid AddLine(Line line, ObjectAttributes attributes) => Add(new LineCurve(line), attributes);
        public Guid AddCurve(Curve curve) => Add(curve, null);
        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(curve, attributes);
        public Guid AddRectangle(Rectangle3d rectangle) => Add(rectangle.ToNurbsCurve(), null);
        public Guid AddRectangle(Rectangle3d rectangle, ObjectAttributes attributes) => Add(rectangle.ToNurbsCurve(), attributes);
        public Guid AddMesh(Mesh mesh) => Add(mesh, null);
        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) => Add(mesh, attributes);
        public Guid AddBrep(Brep brep) => Add(brep, null);
        public Guid AddBrep(Brep brep, ObjectAttributes attributes) => Add(brep, attributes);
        public Guid AddText(TextEntity text) => Add(text, null);
        public Guid AddText(TextEntity text, ObjectAttributes attributes) => Add(text, attributes);
        public Guid AddTextDot(TextDot dot) => Add(dot, null);
        public Guid AddTextDot(TextDot dot, ObjectAttributes attributes) => Add(dot, attributes);
        public Guid AddTextDot(string text, Point3d location) => Add(new TextDot(text, location), null);
        public Guid AddTextDot(string text, Point3d location, ObjectAttributes attributes) => Add(new TextDot(text, location), attributes);
        public Guid AddHatch(Hatch hatch) => Add(hatch, null);
        public Guid AddHatch(Hatch hatch, ObjectAttributes attributes) => Add(hatch, attributes);

        /// <summary>Inserts an instance of the definition at the index; Guid.Empty when there is none.</summary>
        public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform, ObjectAttributes attributes)
        {
            var d = Document.InstanceDefinitions[instanceDefinitionIndex];
            return d == null || d.IsDeleted ? Guid.Empty : Add(new InstanceReferenceGeometry(d.Id, instanceXform), attributes);
        }

        public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform) => AddInstanceObject(instanceDefinitionIndex, instanceXform, null);

        public RhinoObject FindId(Guid id)
        {
            var e = Get(id);
            // Instance definition geometry is found by its id too.
            return e == null ? Document.InstanceDefinitions.SelectMany(d => d.GetObjects()).FirstOrDefault(o => o.Id == id) : View(e);
        }

        public RhinoObject Find(Guid objectId) => FindId(objectId);

        public RhinoObject[] FindByObjectType(ObjectType filter) => _entries.Where(e => (e.Geometry.ObjectType & filter) != 0).Select(View).ToArray();

        public RhinoObject[] FindByUserString(string key, string value, bool caseSensitive)
        {
            var cmp = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return _entries.Where(e =>
            {
                var v = e.Attributes.GetUserString(key);
                return v != null && (value == null || string.Equals(v, value, cmp));
            }).Select(View).ToArray();
        }

        public bool Delete(Guid objectId, bool quiet) => _entries.RemoveAll(e => e.Id == objectId) > 0;
        public bool Delete(RhinoObject obj, bool quiet) => obj != null && Delete(obj.Id, quiet);
        public int Delete(IEnumerable<Guid> objectIds, bool quiet) => objectIds.ToList().Count(id => Delete(id, quiet));

        public bool Replace(Guid objectId, GeometryBase geometry) => geometry != null && geometry.IsValid && ChangeEntry(objectId, e => e.Geometry = geometry.Duplicate());
        public bool Replace(Guid objectId, Point3d point) => Replace(objectId, new Point(point));
        public bool Replace(Guid objectId, Line line) => Replace(objectId, new LineCurve(line));
        public bool Replace(Guid objectId, Circle circle) => Replace(objectId, new ArcCurve(circle));
        public bool Replace(Guid objectId, Arc arc) => Replace(objectId, new ArcCurve(arc));
        public bool Replace(Guid objectId, Curve curve) => Replace(objectId, (GeometryBase)curve);
        public bool Replace(Guid objectId, Mesh mesh) => Replace(objectId, (GeometryBase)mesh);
        public bool Replace(Guid objectId, Brep brep) => Replace(objectId, (GeometryBase)brep);

        /// <summary>Points the instance at another definition, keeping its transform.</summary>
        public bool ReplaceInstanceObject(Guid objectId, int instanceDefinitionIndex)
        {
            var d = Document.InstanceDefinitions[instanceDefinitionIndex];
            var e = Get(objectId);
            if (d == null || !(e?.Geometry is InstanceReferenceGeometry r))
            {
                return false;
            }
            e.Geometry = new InstanceReferenceGeometry(d.Id, r.Xform);
            return true;
        }

        /// <summary>Transforms the object; with deleteOriginal false a transformed copy is added.</summary>
        public Guid Transform(Guid objectId, Transform xform, bool deleteOriginal)
        {
            var e = Get(objectId);
            if (e == null)
            {
                return Guid.Empty;
            }
            var g = e.Geometry.Duplicate();
            if (!g.Transform(xform))
            {
                return Guid.Empty;
            }
            if (deleteOriginal)
            {
                e.Geometry = g;
                return e.Id;
            }
            return Add(g, e.Attributes);
        }

        public Guid Transform(RhinoObject obj, Transform xform, bool deleteOriginal) => Transform(obj.Id, xform, deleteOriginal);

        public bool ModifyAttributes(Guid objectId, ObjectAttributes newAttributes, bool quiet) =>
            newAttributes != null && ChangeEntry(objectId, e =>
            {
                e.Attributes = newAttributes.Duplicate();
                e.Attributes.ObjectId = e.Id;
            });

        public bool ModifyAttributes(RhinoObject obj, ObjectAttributes newAttributes, bool quiet) => obj != null && ModifyAttributes(obj.Id, newAttributes, quiet);

        public bool Select(Guid objectId) => Select(objectId, true);
        public bool Select(Guid objectId, bool select) => ChangeEntry(objectId, e => e.Selected = select);
        public int Select(IEnumerable<Guid> objectIds) => objectIds.Count(Select);
        public bool IsSelected(Guid objectId) => Get(objectId)?.Selected == true;

        public int UnselectAll()
        {
            var n = _entries.Count(e => e.Selected);
            _entries.ForEach(e => e.Selected = false);
            return n;
        }

        /// <summary>
        /// includeLights and includeGrips are ignored, and every selected entry is returned. Rhino
        /// leaves lights and grips out unless they are asked for.
        /// </summary>
        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) => _entries.Where(e => e.Selected).Select(View).ToList();

        public IEnumerator<RhinoObject> GetEnumerator() => _entries.Select(View).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
