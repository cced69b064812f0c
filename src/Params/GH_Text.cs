/*
 * Wraps a Rhino TextEntity as Grasshopper geometry data. The text is either held locally or tied
 * through ReferenceID to a text or text-dot object in a RhinoDoc. Creation goes through the static
 * UTF and CreateValue delegates, which ActivateUTFGate swaps as a pair for every instance. When
 * revising, the unrevised input is kept as a user string. ToString runs the text through the
 * per-instance AnsiOut and FormulaOut delegates, chosen by SetRough and SetComputing, which can
 * restore that stored input and resolve Area, Length and UserText field expressions. Serialization
 * stores either the reference ID or the entity as JSON, and the baking and style helpers write
 * into a document's objects and dimension style table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using LegoPod.Kernel;
using LegoPod.Misc;
using LegoPod.Properties;
using LegoPod.Template_Components;
using LegoPod.Text;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Runtime;

namespace LegoPod.Params
{
    public sealed class GH_Text : GH_GeometricGoo<TextEntity>, IGH_BakeAwareData, IGH_PreviewData
    {
        #region BOOLEANS

        /// <summary>
        /// When true, baking and preview treat the text as a dot, using only PlainText and the
        /// plane origin.
        /// </summary>
        public bool IsDot { get; set; } = false;
        public override bool IsValid => m_value != null;

        #endregion

        #region DATA_MEMBERS

        /// <summary>
        /// Shared by all instances and the identity by default; ActivateUTFGate replaces it and
        /// CreateValue together.
        /// </summary>
        public static Func<string, string> UTF = RoutinGate;
        public static Func<string, DimensionStyle, TextEntity> CreateValue = CreateRoutineValue;

        /// <summary>
        /// Per instance; the default reads the Baked_Content user string first, so ToString shows
        /// the original input rather than the revised text.
        /// </summary>
        private Func<TextEntity, string> AnsiOut = RevisedAnsiOut;
        /// <summary>
        /// The identity by default; SetComputing(true) switches it to resolve field expressions
        /// when displayed.
        /// </summary>
        private Func<string, string> FormulaOut = SimpleFormulaOut;

        #endregion

        #region BOUNDS_&_RENDERING

        /// <summary>
        /// Reads m_value directly, so it needs IsValid to be true.
        /// </summary>
        public override BoundingBox Boundingbox => m_value.GetBoundingBox(false);

        public override Guid ReferenceID { get; set; }

        #endregion

        #region MARSHALLING

        public override string TypeName => "TEXT";

        public override string TypeDescription => "Represents Text-Entity";

        public string Reg_PlainText { get; set; }
        public string Reg_StyleName { get; set; }
        public double? Reg_TextHeight { get; set; }

        /// <summary>
        /// Reads the style through Value, so it also needs a valid entity.
        /// </summary>
        public string StyleName =>
            Value.DimensionStyle.Name;
        #endregion

        #region CONSTRUCTORS

        public GH_Text()
        {
        }

        /// <summary>
        /// If the id is not found in doc, m_value stays null and the item is invalid.
        /// </summary>
        public GH_Text(Guid id, RhinoDoc doc)
        {
            ReferenceID = id;
            LoadGeometry(doc);
        }

        /// <summary>
        /// The copy shares the other item's TextEntity instance, and TextColor is copied directly
        /// rather than recomputed from TextAttribute, which is not copied.
        /// </summary>
        public GH_Text(GH_Text other)
        {
            ReferenceID = other.ReferenceID;
            m_value = other.Value;
            IsDot = other.IsDot;
            TextColor = other.TextColor;
        }

        public GH_Text(TextEntity textEntity)
        {
            m_value = textEntity;
        }

        /// <summary>
        /// Assigning TextAttribute also derives TextColor from the object's attributes.
        /// </summary>
        public GH_Text(TextObject contex)
        {
            ReferenceID = contex.Id;
            m_value = contex.TextGeometry;
            TextAttribute = contex.Attributes;
        }

        /// <summary>
        /// Only the id and dot flag are set, so m_value stays null and the item is invalid until
        /// LoadGeometry fills it.
        /// </summary>
        public GH_Text(TextDotObject contex)
        {
            ReferenceID = contex.Id;
            IsDot = true;
        }

        /// <summary>
        /// Goes through whichever CreateValue gate is active, then forces the entity's font to the
        /// style's font.
        /// </summary>
        public GH_Text(string contex, DimensionStyle stl)
        {
            m_value = CreateValue(contex, stl);
            m_value.Font = stl.Font;
        }

        public GH_Text(string text, Plane loc, string style, ObjectAttributes att)
        {
            // GetStyleByName adds the style to the active document if no style of that name
            // exists.
            m_value = TextEntity.Create(UTF(text), loc, GetStyleByName(style), false, -1, 0);
            // The original text is stored under the key "Content" only when the UTF gate changed
            // it.
            if (m_value.PlainText != text) m_value.SetUserString("Content", text);
            TextAttribute = att ?? GH_Attribute.BaseAtt;
        }

        #endregion

        #region PROPERTIES

        public string Text =>
            m_value.PlainText;

        /// <summary>
        /// Records the gate state so that repeated ActivateUTFGate calls with the same value do
        /// nothing.
        /// </summary>
        public static bool UtfActivation { get; private set; } = false;

        #endregion

        #region RHINO_TEXT_FONT

        private static Rhino.DocObjects.Font _font;

        /// <summary>
        /// Each read builds a new Font object.
        /// </summary>
        public static Rhino.DocObjects.Font GetFont => new Rhino.DocObjects.Font("Courier New");

        #endregion

        #region ATTRIBUTES

        private ObjectAttributes _textAttribute;

        /// <summary>
        /// The setter keeps TextColor in step with the attributes, and the preview prefers that
        /// colour over the material.
        /// </summary>
        public ObjectAttributes TextAttribute
        {
            get => _textAttribute;
            set
            {
                _textAttribute = value;
                TextColor = GH_Attribute.GetColor(value);
            }
        }
        /// <summary>
        /// Null means the preview falls back to the material's diffuse colour.
        /// </summary>
        public Color? TextColor = null;

        #endregion

        #region LEGOPOD_TEXT

        /// <summary>
        /// Affects only this instance's ToString output.
        /// </summary>
        public void SetComputing(bool value)
        {
            FormulaOut = value ? (Func<string, string>)RevisedFormulaOut : SimpleFormulaOut;
        }

        /// <summary>
        /// True shows the bare PlainText and ignores any stored original content.
        /// </summary>
        public void SetRough(bool value)
        {
            AnsiOut = value ? (Func<TextEntity, string>)SimpleAnsiOut : RevisedAnsiOut;
        }

        #endregion

        #region DOC_METHODS

        /// <summary>
        /// A successful bake stores the new object's id in ReferenceID, so the item becomes
        /// referenced geometry; any exception gives false and Guid.Empty.
        /// </summary>
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            try
            {
                obj_guid = IsDot ?
                    doc.Objects.AddTextDot(Value.PlainText, Value.Plane.Origin, att) :
                    doc.Objects.Add(Value, att);
                ReferenceID = obj_guid;
            }
            catch (Exception)
            {
                obj_guid = Guid.Empty;
                return false;
            }
            return true;
        }

        #endregion

        #region VIEWPORT_DRAWING

        public void DrawViewportWires(GH_PreviewWireArgs args){}
        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            if (!IsValid) return;
            Color color = TextColor ?? args.Material.Diffuse;
            if (IsDot)
            {
                // The dot's second colour is derived from the fill colour by
                // GH_Attribute.ParaColor.
                args.Pipeline.DrawDot(m_value.Plane.Origin, m_value.PlainText, color, GH_Attribute.ParaColor(color));
                return;
            }
            // The drawn height is the text height times the dimension scale, e.g. TextHeight 2.5
            // with DimensionScale 10 draws 25 units tall.
            args.Pipeline.Draw3dText(m_value.PlainText, color, m_value.Plane, m_value.DimensionScale * m_value.TextHeight,
               m_value.Font.FamilyPlusFaceName, m_value.IsAllBold(), m_value.IsAllItalic(), m_value.TextHorizontalAlignment, m_value.TextVerticalAlignment);
        }
        public BoundingBox ClippingBox => m_value.GetBoundingBox(false);

        #endregion

        #region GATE

        /// <summary>
        /// The setting is global: it changes how every later GH_Text is created, not just one
        /// instance.
        /// </summary>
        public static void ActivateUTFGate(bool activate)
        {
            if (activate == UtfActivation) return;
            UtfActivation = activate;
            if (activate)
            {
                UTF = RevisingGate;
                CreateValue = CreateRevisedValue;
                return;
            }
            UTF = RoutinGate;
            CreateValue = CreateRoutineValue;
        }
        private static string RoutinGate(string arg) =>
            arg;

        private static string RevisingGate(string arg) =>
            UTF_Gate.Revise(arg);

        /// <summary>
        /// Routine creation places the text on WorldXY without altering the string.
        /// </summary>
        private static TextEntity CreateRoutineValue(string t, DimensionStyle stl) => 
            TextEntity.Create(t, Plane.WorldXY, stl, false, 0, 0);

        private static TextEntity CreateRevisedValue(string t, DimensionStyle stl) 
        {
            // UTF here is already RevisingGate, because both delegates are swapped together.
            var m = TextEntity.Create(UTF(t), Plane.WorldXY, stl, false, 0, 0);
            // The original is kept only when revision changed the text, and RevisedAnsiOut reads
            // it back.
            if (m.PlainText != t) m.SetUserString(Resources.Baked_Content, t);
            return m;
        }

        #endregion

        #region WHATSIT

        private static string RevisedAnsiOut(TextEntity textEntity) =>
            textEntity.GetUserString(Resources.Baked_Content) ?? textEntity.PlainText;

        private static string SimpleAnsiOut(TextEntity textEntity) =>
            textEntity.PlainText;

        private static string SimpleFormulaOut(string arg) => arg;

        private static string RevisedFormulaOut(string arg) => FieldCompile(arg);

        /// <summary>
        /// Matches %&lt;Name("guid")&gt;% with an optional third ,"Key" argument, capturing the
        /// field name, the hyphenated id and the key.
        /// </summary>
        private static readonly Regex FieldMathch = new Regex(@"%<(?<filed>\w.+?)\(""(?<id>\w{8}-\w{4}-\w{4}-\w{4}-\w{12})""(?<T>,""\w+"")?\)>%");

        public override string ToString()
        {
            // ▪ marks referenced geometry and ▫ local geometry, followed by the text passed
            // through AnsiOut and then FormulaOut.
            return !IsValid ? "[Invalid Text]" : $"{(IsReferencedGeometry ? "▪" : "▫")} {FormulaOut(AnsiOut(Value))}";
        }

        public override void ClearCaches() { }

        /// <summary>
        /// The clone gets its own copy of the TextEntity, so restyling one leaves the other alone.
        /// </summary>
        public override IGH_GeometricGoo DuplicateGeometry()
        {
            // MemberwiseClone carries over ReferenceID, IsDot, attributes, colour and the chosen
            // output delegates.
            var dup = (GH_Text)MemberwiseClone();
            dup.m_value = m_value?.Duplicate() as TextEntity;
            return dup;
        }

        public override BoundingBox GetBoundingBox(Transform xform) =>
            m_value.GetBoundingBox(xform);

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            var duplicate = m_value.Duplicate() as TextEntity;
            // Setting the parent style keeps the duplicate's style settings before transforming.
            duplicate.ParentDimensionStyle = m_value.DimensionStyle;
            duplicate.Transform(xform);
            // The result wraps only the entity, so ReferenceID, IsDot and attributes are not
            // carried over.
            return new GH_Text(duplicate);
        }

        /// <summary>
        /// Morphing is done on outline curves, so the result is a GH_GeometryGroup of curves rather
        /// than text.
        /// </summary>
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            var group = new GH_GeometryGroup();
            var num = m_value.DimensionScale;
            // The curves are scaled in the text plane's X and Y only (Z factor 1), so they match
            // the displayed size set by DimensionScale.
            Transform scale = Rhino.Geometry.Transform.Scale(m_value.Plane, num, num, 1);
            group.Objects.AddRange(m_value.CreateCurves(m_value.DimensionStyle, false, 1.0, 0.0)
                                   .Select(c =>
                                   {
                                       c.Transform(scale);
                                       return new GH_Curve(c);
                                   }));
            return group.Morph(xmorph);
        }

        /// <summary>
        /// The checks run in order and the first assignable target wins, so a target type that
        /// GH_Guid satisfies gets the ReferenceID, which may be Guid.Empty for unreferenced text.
        /// </summary>
        public override bool CastTo<TQ>(ref TQ output)
        {
            if (!IsValid)
                return false;
            if (typeof(TQ).IsAssignableFrom(typeof(GH_Guid)))
            {
                output = (TQ)(object)new GH_Guid(ReferenceID);
                return true;
            }
            if (typeof(TQ).IsAssignableFrom(typeof(GH_Transform)))
            {
                // The transform maps WorldXY onto the text's plane.
                output = (TQ)(object)new GH_Transform(Rhino.Geometry.Transform.PlaneToPlane(Plane.WorldXY, Value.Plane));
                return true;
            }
            if (typeof(TQ).IsAssignableFrom(typeof(TextEntity)))
            {
                output = (TQ)(object)Value;
                return true;
            }
            if (typeof(TQ).IsAssignableFrom(typeof(GH_Point)))
            {
                output = (TQ)(object)new GH_Point(Value.Plane.Origin);
                return true;
            }
            if (typeof(TQ).IsAssignableFrom(typeof(GH_Plane)))
            {
                output = (TQ)(object)new GH_Plane(Value.Plane);
                return true;
            }
            if (typeof(TQ).IsAssignableFrom(typeof(GH_Number)))
            {
                output = (TQ)(object)new GH_Number(Value.TextHeight);
                return true;
            }
            if (!typeof(TQ).IsAssignableFrom(typeof(GH_Integer))) return false;
            // The integer cast gives the dimension style's index.
            output = (TQ)(object)new GH_Integer(Value.DimensionStyle.Index);
            return true;
        }

        public override object ScriptVariable() => Value;
        /// <summary>
        /// Guid sources load from the active document, strings build a new local entity, and
        /// anything else goes to the base class.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source == null)
            {
                return false;
            }
            if (source is Guid)
            {
                ReferenceID = (Guid)source;
                return LoadGeometry(Server.ActiveRhinoDoc);
            }

            var guid = source as GH_Guid;
            if (guid != null)
            {
                ReferenceID = guid.Value;
                return LoadGeometry(Server.ActiveRhinoDoc);
            }

            var text = source as GH_String;
            if (text != null)
            {
                // Fields in a string are always resolved here, whether or not SetComputing is on;
                // the new entity has a default style.
                Value = new TextEntity() { PlainText = FieldCompile(text.Value) };
                return true;
            }

            return base.CastFrom(source);
        }

        /// <summary>
        /// Each match is replaced through string.Replace, so every identical occurrence is
        /// substituted at once and later duplicate matches find nothing to replace.
        /// </summary>
        private static string FieldCompile(string txt)
        {
            var matches = FieldMathch.Matches(txt);
            // Text without any field expression is returned unchanged.
            if (matches.Count <= 0) return txt;
            foreach (Match m in matches)
            {
                var v = m.Groups[@"filed"].Value;

                if (v == "UserText")
                {
                    string ts = m.Groups[@"T"].Value;
                    // Strips the leading comma-quote and trailing quote, e.g. ,"Key" gives Key; a
                    // field without the key argument gives an empty key.
                    var tso = ts.Trim(',', '"');

                    txt = txt.Replace(m.Value, Rhino.Runtime.TextFields.UserText(m.Groups[@"id"].Value, tso));
                    continue;
                }

                // Field names other than UserText, Area and Length resolve to "_".
                v = FieldCompile(v, m.Groups[@"id"].Value);
                txt = txt.Replace(m.Value, v);
            }
            return txt;
        }

        private static string FieldCompile(string filed, string id)
        {
            switch (filed)
            {
                    case "Area":
                        // Values are formatted to two decimals, e.g. 3.14159 becomes "3.14".
                        return Rhino.Runtime.TextFields.Area(id).ToString("0.00");
                    case "Length":
                        return Rhino.Runtime.TextFields.CurveLength(id).ToString("0.00");
            }

            return "_";
        }

        /// <summary>
        /// A missing isref key means referenced, and IsDot changes only when isdot is present.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            var isRef = true;
            var isDot = false;

            reader.TryGetBoolean("isref", ref isRef);
            if (reader.TryGetBoolean("isdot", ref isDot)) IsDot = isDot;

            if (isRef)
            {
                // Only the id is read; the geometry itself is not loaded here.
                ReferenceID = new Guid(reader.GetByteArray("ID"));
                ClearCaches();
                return true;
            }
            try
            {
                var js = reader.GetString("json");
                // Any failure while parsing the JSON or converting it returns false.
                m_value = CommonObject.FromJSON(LegoPod_Component.JsonDictionary(js)) as TextEntity;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the same keys as Read: the id for referenced text, otherwise the entity as JSON.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            writer.SetBoolean("isref", IsReferencedGeometry);
            writer.SetBoolean("isdot", IsDot);

            if (IsReferencedGeometry) writer.SetByteArray("ID", ReferenceID.ToByteArray());
            else writer.SetString("json", m_value.ToJSON(JS));

            return base.Write(writer);
        }

        /// <summary>
        /// A text with no object in the document has the attributes it is baked with.
        /// </summary>
        public ObjectAttributes Attributes(RhinoDoc doc) =>
            doc.Objects.FindId(ReferenceID)?.Attributes ?? TextAttribute ?? GH_Attribute.BaseAtt;

        /// <summary>
        /// Returns false when the id is not in doc or the object is neither text nor a dot. The
        /// attributes are copied before the type is checked.
        /// </summary>
        public override bool LoadGeometry(RhinoDoc doc) 
        {
            var obj = doc.Objects.FindId(ReferenceID);
            if (obj == null) return false;
            try
            {
                TextAttribute = obj.Attributes;
                switch (obj) 
                {
                    case TextObject rTextObject:
                    m_value = rTextObject.TextGeometry;
                        return true;
                        case TextDotObject rDot:
                    var dot = rDot.Geometry as TextDot;
                    // A dot becomes a WorldXY-aligned entity moved to the dot's point, with the
                    // dot's font height as text height.
                    var loc =   Plane.WorldXY;
                    loc.Origin = dot.Point;
                    Value =  new TextEntity() { Plane = loc, TextHeight = dot.FontHeight, PlainText = dot.Text };
                    IsDot = true;
                        var content = dot.GetUserString(Resources.Baked_Content);
                        // Copying the stored original content lets RevisedAnsiOut show it for dots
                        // too.
                        if (content != null) Value.SetUserString(Resources.Baked_Content, content);
                        return true;
                        default: return false;
                }
             }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when no object has the id or the object is not a TextObject.
        /// </summary>
        public TextObject ReferenceTextObject(RhinoDoc doc) 
        {
            var obj = doc.Objects.FindId(ReferenceID);
            try
            {
                return obj as TextObject;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when no object has the id or the object is not a TextDotObject.
        /// </summary>
        public TextDotObject ReferenceDotObject(RhinoDoc doc)
        {
            var obj = doc.Objects.FindId(ReferenceID);
            try
            {
                return obj as TextDotObject;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Always uses the active document, not a document passed in.
        /// </summary>
        public static DimStyleTable GetStyleTable() =>
            Server.ActiveRhinoDoc.DimStyles;

        public static DimensionStyle GetStyleByName(string name)
        {
            var dimStyleTable = GetStyleTable();
            return dimStyleTable.FindName(name) ?? dimStyleTable[dimStyleTable.Add(name)];
        }

        /// <summary>
        /// Finds or creates the named style, overwrites it with this text's style settings and
        /// commits it to the table before any restyling.
        /// </summary>
        public DimensionStyle ApplyToStyle(string st_name, RhinoDoc doc, bool AssignStyle)
        {
            var table = doc.DimStyles;
            var ds = table.FindName(st_name);
            if (ds == null)
            {
                var index = table.Add(st_name);
                ds = table[index];
            }
            ds.CopyFrom(Value.DimensionStyle);
            table.Modify(ds, ds.Index, true);
            if (!AssignStyle) return ds;

            // Only text objects are restyled; a text with no TextObject behind it (unbaked, or a
            // dot) leaves the style written but restyles nothing.
            var txt = ReferenceTextObject(doc);
            if (txt == null) return ds;
            var ann = txt.AnnotationGeometry;
            ann.DimensionStyleId = ds.Id;
            ann.SetOverrideDimStyle(ds);
            ann.Font = ds.Font;
            // Clearing per-object overrides makes the text object follow ds.
            ann.ClearPropertyOverrides();
            txt.CommitChanges();
            return ds;
        }
        /// <summary>
        /// Without a registered style name, returns null and leaves the document untouched.
        /// </summary>
        public DimensionStyle ApplyToStyle(RhinoDoc doc)
        {
            return Reg_StyleName == null ? null : ApplyToStyle(Reg_StyleName, doc, true);
        }
        /// <summary>
        /// Unbaked text takes its layer from TextAttribute or the base attributes, through
        /// Attributes(doc).
        /// </summary>
        public string Layer(RhinoDoc doc) =>
            doc.Layers[this.Attributes(doc).LayerIndex].Name;

        public void SetStyle(DimensionStyle o)
        {
            // When Value is null there is no text to keep, so a new empty entity is made.
            if(Value == null) Value = new TextEntity() { PlainText = "" };
            Value.DimensionStyleId = o.Id;
            Value.Font = o.Font;
            // Clearing overrides makes the entity follow the assigned style.
            Value.ClearPropertyOverrides();
        }
       
        /// <summary>
        /// This is the X extent of the world-aligned bounding box, not the width along the text
        /// plane.
        /// </summary>
        public double Width() =>
            Boundingbox.Diagonal.X;

        /// <summary>
        /// Default serialization options, used by Write's ToJSON.
        /// </summary>
        private static SerializationOptions JS = new SerializationOptions(); 

        #endregion
    }
}
