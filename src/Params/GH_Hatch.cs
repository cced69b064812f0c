/*
 * Wraps a Rhino hatch as Grasshopper geometric goo that can also point at a hatch object in a
 * Rhino document through ReferenceID. Every path that takes in a hatch goes through
 * InitiateByHatch. That method stores the hatch and builds the preview data from the document's
 * first hatch pattern: boundary curves and a Brep for shaded drawing. Pattern lines for wire
 * previews are computed lazily from the hatch's own pattern. Cast methods turn the hatch into
 * Guids, planes, numbers, attributes, curves and surfaces, and build it from Guids, closed curves
 * and surfaces. Serialization writes either the reference Guid or the hatch as JSON.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Types;
using LegoPod.Kernel;
using LegoPod.Template_Components;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Runtime;
using BoundingBox = Rhino.Geometry.BoundingBox;
using IGH_BakeAwareData = Grasshopper.Kernel.IGH_BakeAwareData;
using IGH_GeometricGoo = Grasshopper.Kernel.Types.IGH_GeometricGoo;
using IGH_PreviewData = Grasshopper.Kernel.IGH_PreviewData;

namespace LegoPod.Params {
    using Hatch = Rhino.Geometry.Hatch;
    public sealed class GH_Hatch : GH_GeometricGoo<Hatch>, IGH_BakeAwareData, IGH_PreviewData {
        /// <summary>
        /// Shared by all instances
        /// </summary>
        static HatchPattern _solid;

        /// <summary>
        /// Filled on first read of PatternLines and cleared by nothing in this class, including
        /// ClearCaches.
        /// </summary>
        List<Line> _patlines;

        // ReSharper disable once FieldCanBeMadeReadOnly.Local
        public  ObjectAttributes Att;
        public bool              Switch;

        Color SelectedColor = Color.FromArgb(150, 30, 150, 20);

        /// <summary>
        /// Color.Empty means no override in the shaded preview. It is only set from object
        /// attributes when the instance is loaded through LoadGeometry.
        /// </summary>
        public Color Col { get; internal set; } = Color.Empty;

        /// <summary>
        /// Empty Constructor
        /// </summary>
        public GH_Hatch() {

        }

        /// <summary>
        /// Reference Constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="doc"></param>
        public GH_Hatch(Guid id, RhinoDoc doc) {
            // If loading fails, the value stays null, so IsValid is false and the draw and cast
            // methods return early.
            ReferenceID = id;
            LoadGeometry(doc);
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="other"></param>
        public GH_Hatch(GH_Hatch other) {
            // Att, Col and the cached pattern lines are not carried over, so the copy previews
            // without a colour override.
            ReferenceID = other.ReferenceID;
            // The Hatch, Body and Boundaries are shared with the source, not duplicated.
            Value       = other.Value;
            Body        = other.Body;
            Boundaries  = other.Boundaries;
        }

        /// <summary>
        /// Construct by Hatch
        /// </summary>
        /// <param name="hatchObject"></param>
        public GH_Hatch(HatchObject hatchObject) {
            // Goes through the Hatch overload of InitiateByHatch, so the object's attributes and
            // colour are not read here.
            ReferenceID = hatchObject.Id;
            InitiateByHatch(hatchObject.HatchGeometry);
        }

        public GH_Hatch(Hatch hatch) {
            InitiateByHatch(hatch);
        }

        public GH_Hatch(ObjRef objRef) {
            // A null reference or a non-hatch object leaves an empty, invalid instance.
            if (objRef == null) {
                return;
            }

            if (!(objRef.Object() is HatchObject)) {
                return;
            }

            ReferenceID = objRef.ObjectId;
            InitiateByHatch(objRef.Hatch());
        }

        /// <summary>
        /// Shaded preview surface from the solid-pattern display geometry, oriented by
        /// InitiateByHatch.
        /// </summary>
        public Brep Body { get; private set; }
        public Curve[] Boundaries { get; private set; }

        /// <summary>
        /// Get the pattern from the value
        /// </summary>
        public HatchPattern Pattern => Server.ActiveRhinoDoc.HatchPatterns[m_value.PatternIndex];

        /// <summary>
        /// Index 0 is the same table slot that Solid caches.
        /// </summary>
        public bool IsSolid => m_value.PatternIndex == 0;

        public double Scale => Value.PatternScale;

        public double Rotation => Value.PatternRotation;

        public override bool IsValid => m_value != null;

        public override BoundingBox Boundingbox => Value.GetBoundingBox(false);

        /// <summary>
        /// Id of the Guid
        /// </summary>
        public override Guid ReferenceID { get; set; }

        /// <summary>
        /// Retrive the default hathc a singletone pattern
        /// </summary>
        public static HatchPattern Solid =>
            _solid ?? (_solid = Server.ActiveRhinoDoc.HatchPatterns[0]);

        /// <summary>
        /// Static, so one setting applies to every instance. When true, patterned hatches show only
        /// wires and pattern lines, with no shaded body.
        /// </summary>
        public static bool DetaiedView  = true;
        public static bool ColoredView  = true;
        /// <summary>
        /// Pattern names indexed by pattern index, refilled from the active document by
        /// GetPatternName when a lookup fails.
        /// </summary>
        public static string[] PatternsName { get; set; } = new string[0];

        /// <summary>
        /// Set only when the hatch was cast from a single closed curve.
        /// </summary>
        public Curve           SingleBoundary { get; private set; }
        public override string TypeName => "Hatch";

        public override string TypeDescription => "Represents Hatch";

        public List<Line> PatternLines => _patlines ?? (_patlines = ComputePatterns());

        /// <summary>
        /// Any exception from AddHatch yields false with Guid.Empty.
        /// </summary>
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid) {
           

            try {
                obj_guid = doc.Objects.AddHatch(Value, att);
            } catch (Exception) {
                obj_guid = Guid.Empty;
                return false;
            }

            return true;
        }

        public void DrawViewportWires(GH_PreviewWireArgs args) {
            if (!IsValid) {
                return;
            }

            foreach (var c in Boundaries) {
                args.Pipeline.DrawCurve(c, args.Color);
            }

            // Boundaries use the preview colour from args; pattern lines use Col.
            args.Pipeline.DrawLines(PatternLines, Col);
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args) {
            if (!IsValid) {
                return;
            }

            // Solid hatches, or any hatch when DetaiedView is off, fall through to the shaded
            // body.
            if (DetaiedView && !IsSolid) {
                return;
            }

            // A copy, so the colour override does not change the material shared with other
            // geometry.
            var material = new DisplayMaterial(args.Material);

            if (Col != Color.Empty) {
                material.Diffuse      = Col;
                // Alpha becomes transparency: A = 255 gives 0 (opaque), and A = 150 gives 105 /
                // 255 ≈ 0.41.
                material.Transparency = (255 - Col.A + 0d) / 255d;
                material.Specular     = Col;
                material.Shine        = 0;
                material.Emission     = Col;
            }

            args.Pipeline.DrawBrepShaded(Body, material);
        }

        public BoundingBox ClippingBox => Value.GetBoundingBox(false);

        /// <summary>
        /// Creates surface object
        /// </summary>
        /// <param name="q"></param>
        void InitiateByHatch(Hatch q) {
            // Display geometry always uses the solid pattern at scale 1. Only the boundary curves
            // and fill Brep are kept here.
            m_value = q;
            m_value.CreateDisplayGeometry(Solid, 1, out var crvs, out _, out var brep);
            // If the first face's normal at parameter (0,0) points to +Z, the Brep is flipped so
            // that its normal ends with Z ≤ 0.
            if (brep.Faces[0].NormalAt(0, 0).Z > 0) {
                brep.Flip();
            }

            Body       = brep;
            Boundaries = crvs;
        }

        /// <summary>
        /// Empty, so Read's call to it leaves the cached pattern lines in place.
        /// </summary>
        public override void ClearCaches() {
        }

        /// <summary>
        /// Reads attributes and colour before the geometry. A null object throws on its first line.
        /// </summary>
        void InitiateByHatch(HatchObject q) {
            Att = q.Attributes;
            Col = GH_Attribute.GetColor(Att);
            InitiateByHatch(q.HatchGeometry);
        }

        public override string ToString() {
            return IsValid ? "Hatch " + GetPatternName() : "Invalid Hatch";
        }

        /// <summary>
        /// First tries the static name cache. An out-of-range index, such as any index against the
        /// initial empty array, throws. The table is then reread from the active document and tried
        /// again, and a second failure gives an empty name.
        /// </summary>
        public string GetPatternName() {
            try {
                return PatternsName[Value.PatternIndex];
            } catch (Exception) {
                try {
                    PatternsName = Server.ActiveRhinoDoc.HatchPatterns.Select(i => i.Name).ToArray();
                    return PatternsName[Value.PatternIndex];
                } catch (Exception) {
                    return "";
                }
                
            }
        }

        public override IGH_GeometricGoo DuplicateGeometry() {
            // Shallow clone: the hatch, Body, Boundaries and cached pattern lines are shared with
            // the source.
            return MemberwiseClone() as IGH_GeometricGoo;
        }

        public override BoundingBox GetBoundingBox(Transform xform) {
            return Value.GetBoundingBox(xform);
        }

        public override IGH_GeometricGoo Transform(Transform xform) {
            // The result is built through the Hatch constructor, so ReferenceID, attributes and
            // colour are dropped and the display geometry is rebuilt for the moved hatch.
            var d = Value.DuplicateShallow() as Hatch;
            d.Transform(xform);
            return new GH_Hatch(d);
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) {
            // Morphs a duplicate; a hatch the morph cannot take gives null.
            var d = Value.Duplicate() as Hatch;
            // As with Transform, the result carries no reference ID.
            return xmorph.Morph(d) ? new GH_Hatch(d) : null;
        }

        // Base Cast Methods
        public override bool CastTo<TQ>(ref TQ output) {
            // IsAssignableFrom matches TQ or any base of it, so branch order decides for general
            // targets. For IGH_Goo, a referenced hatch gives its Guid and an unreferenced one
            // gives a GH_Plane.
            if (!IsValid) {
                return false;
            }

            // A non-referenced hatch passes on to the referenced-only Guid branch further down,
            // which refuses it.
            if (typeof(TQ).IsAssignableFrom(typeof(GH_Guid)) && IsReferencedGeometry) {
                output = (TQ)(object)new GH_Guid(ReferenceID);
                return true;
            }

            if (typeof(TQ).IsAssignableFrom(typeof(Hatch))) {
                output = (TQ)(object)Value;
                return true;
            }

            if (typeof(TQ).IsAssignableFrom(typeof(GH_Plane))) {
                output = (TQ)(object)new GH_Plane(Value.Plane);
                return true;
            }

            // A number target receives the pattern scale, while an integer target receives the
            // pattern index.
            if (typeof(TQ).IsAssignableFrom(typeof(GH_Number))) {
                output = (TQ)(object)new GH_Number(Scale);
                return true;
            }

            if (typeof(TQ).IsAssignableFrom(typeof(GH_Integer))) {
                output = (TQ)(object)new GH_Integer(Value.PatternIndex);
                return true;
            }

            if (typeof(TQ).IsAssignableFrom(typeof(GH_Attribute))) {
                if (!IsReferencedGeometry) {
                    return false;
                }

                // Attributes are read live from the active document's object, not from Att.
                output = (TQ)(object)new GH_Attribute(ReferenceHatchObject().Attributes);
                return true;
            }

            if (typeof(TQ).IsAssignableFrom(typeof(ObjectAttributes))) {
                if (!IsReferencedGeometry) {
                    return false;
                }

                output = (TQ)(object)ReferenceHatchObject().Attributes;
                return true;
            }

            if (typeof(TQ).IsAssignableFrom(typeof(GH_Guid))) {
                if (!IsReferencedGeometry) {
                    return false;
                }

                output = (TQ)(object)new GH_Guid(ReferenceID);
                return true;
            }

            if (typeof(TQ).IsAssignableFrom(typeof(GH_Curve))) {
                // Only the first boundary curve returned is kept.
                Value.CreateDisplayGeometry(Solid, 1, out var crvs, out _, out _);
                output = (TQ)(object)new GH_Curve(crvs[0]);
                return true;
            }

            if (typeof(TQ).IsAssignableFrom(typeof(GH_Surface))) {
                Value.CreateDisplayGeometry(Solid, 1, out _, out _, out var srf);
                // Only the first surface of the solid display Brep is kept.
                output = (TQ)(object)new GH_Surface(srf.Surfaces[0]);
                return true;
            }

            if (typeof(TQ).IsAssignableFrom(typeof(GH_GeometryGroup))) {
                var gg = new GH_GeometryGroup();
                Value.CreateDisplayGeometry(Solid, 1, out var crvs, out _, out var srf);
                // The group holds only the boundary curves, not the surface.
                gg.Objects.AddRange(crvs.Select(i => new GH_Curve(i)));
                output = (TQ)(object)gg;
                return true;
            }

            return false;
        }

        public override bool CastFrom(object source) {
            if (source == null) {
                return false;
            }

            Plane plane;

            switch (source) {
                case Guid guid:
                    ReferenceID = guid;
                    // Succeeds only if the active document holds a hatch object with that id.
                    return LoadGeometry(Server.ActiveRhinoDoc);
                case GH_Guid q:
                    ReferenceID = q.Value;
                    return LoadGeometry(Server.ActiveRhinoDoc);
                case GH_Surface gh_sft:
                    plane = default(Plane);
                    // The plane conversion only gates the cast; the plane itself is not used
                    // afterwards.
                    if (!GH_Convert.ToPlane(gh_sft, ref plane, GH_Conversion.Both)) {
                        return false;
                    }

                    try {
                        // Builds one hatch from the surface's edge curves with the solid pattern,
                        // rotation 0 and scale 1. Single throws when zero or several hatches
                        // result, which makes the cast fail.
                        InitiateByHatch(
                            Hatch.Create(gh_sft.Value.Edges.Select(i => i.EdgeCurve), Solid.Index, 0, 1,
                                         GH_Attribute.Tolerance).Single());
                    } catch (Exception) {
                        return false;
                    }

                    return true;
                case GH_Curve gh_crv:
                    var crv = gh_crv.Value;
                    if (!crv.IsClosed) {
                        return false;
                    }

                    try {
                        // Pattern index 0 and tolerance 0.01 are used, unlike the surface branch,
                        // which uses GH_Attribute.Tolerance.
                        InitiateByHatch(Hatch.Create(new[] { crv }, 0, 0, 1, 0.01).Single());
                        SingleBoundary = crv;
                    } catch (Exception) {
                        return false;
                    }

                    return true;
                default:
                    return base.CastFrom(source);
            }
        }

        public override bool Read(GH_IReader reader) {
            // Defaults to true, so data without an "isref" key is read as a reference.
            var isReference = true;
            reader.TryGetBoolean("isref", ref isReference);
            if (isReference) {
                // Only the id is restored; the geometry stays null until LoadGeometry runs.
                ReferenceID = new Guid(reader.GetByteArray("ID"));
                ClearCaches();
                return true;
            }

            try {
                var json = reader.GetString("json");

                // A JSON object that is not a Hatch becomes null, which makes InitiateByHatch
                // throw and Read return false.
                InitiateByHatch(CommonObject.FromJSON(LegoPod_Component.JsonDictionary(json)) as Hatch);
                return true;
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Default serialization options shared by every Write call.
        /// </summary>
        static Rhino.FileIO.SerializationOptions JS = new SerializationOptions();

        public override bool Write(GH_IWriter writer) {
            writer.SetBoolean("isref", IsReferencedGeometry);
            if (IsReferencedGeometry) {
                writer.SetByteArray("ID", ReferenceID.ToByteArray());
            } else if (IsValid) {
                // An invalid hatch writes no json, so reading it back fails.
                writer.SetString("json", m_value.ToJSON(JS));
            }

            return base.Write(writer);
        }

        /// <summary>
        /// Retrive the current Attributes from the document
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public ObjectAttributes RetriveAttributes(RhinoDoc doc) {
            return doc.Objects.FindId(ReferenceID).Attributes;
        }

        /// <summary>
        /// Create the surface from the Guid
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override bool LoadGeometry(RhinoDoc doc) {
            try {
                var       v = Server.ActiveRhinoDoc; //Work Around...
                // Missing or non-hatch objects become null, and the resulting exception becomes a
                // false return. The static type HatchObject selects the overload that also reads
                // attributes and colour.
                HatchObject o = doc.Objects.FindId(ReferenceID) as HatchObject;
                InitiateByHatch(o);
            } catch (Exception) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies only the pattern index, rotation and scale onto the referenced object and
        /// commits; boundaries and plane are left as they are in the document.
        /// </summary>
        public void CommitChanges(RhinoDoc doc) {
            HatchObject o = ReferenceHatchObject(doc);

            var hatch = o.HatchGeometry;

            hatch.PatternIndex    = Value.PatternIndex;
            hatch.PatternRotation = Rotation;
            hatch.PatternScale    = Scale;

            o.CommitChanges();
        }

        /// <summary>
        /// Retrive referenced Geometry
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public HatchObject ReferenceHatchObject(RhinoDoc doc) {
            return doc.Objects.FindId(ReferenceID) as HatchObject;
        }

        public HatchObject ReferenceHatchObject() {
            return ReferenceHatchObject(Server.ActiveRhinoDoc);
        }

        public static HatchPatternTable GetPatternTable() {
            return Server.ActiveRhinoDoc.HatchPatterns;
        }

        public static HatchPattern GetPatternByName(string name) {
            return GetPatternTable().FindName(name);
        }

        /// <summary>
        /// Computes the Pattern with default values
        /// /// </summary>
        /// <returns></returns>
        List<Line> ComputePatterns() {
            // Uses the hatch's own pattern, unlike the solid pattern used for boundaries and Body.
            Value.CreateDisplayGeometry(Pattern, 1, out _, out var line, out _);
            return line.ToList();
        }

        /// <summary>
        /// Returns every boundary curve, with the area taken from the solid-pattern Brep.
        /// </summary>
        public List<Curve> GetBaundary(out double area) {
            Value.CreateDisplayGeometry(Solid, 1, out var crvs, out _, out var b);
            area = b.GetArea();
            return crvs.ToList();
        }
    }
}
