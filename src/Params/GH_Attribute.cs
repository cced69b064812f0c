/*
 * Wraps Rhino ObjectAttributes as a Grasshopper value, together with a Change record of which
 * fields it overrides, so that only those fields are later copied onto real objects. Each
 * assignment to Value rebuilds a short text from the Change flags, and ToString returns that text,
 * so Overrides must be in place before Value is set. CastFrom turns strings, numbers, colours,
 * materials, dictionaries, referenced geometry, ids and other attribute values into an attribute
 * that overrides one aspect. ApplayToAttributes and ApplyOn then write the flagged fields and
 * merge the user strings into a target. Layer paths written with colons are found, or created,
 * level by level in the active document.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using Grasshopper.Kernel.Types;
using LegoPod.Attributes;
using LegoPod.Kernel;
using Rhino;
using Rhino.DocObjects.Tables;
using Rhino.Display;
using Rhino.DocObjects;

namespace LegoPod.Params
{
    public sealed class GH_Attribute : GH_Goo<ObjectAttributes>
    {
        public static readonly string LABLE_TAG = "G_Lable";

        /// <summary>
        /// Material text for the description, listed only when the material flag is set and this is
        /// not empty.
        /// </summary>
        private string matdef = "";
        /// <summary>
        /// Text returned by ToString; rebuilt on every Value assignment, and overwritten directly
        /// by Idbase.
        /// </summary>
        private string desc = "";
        /// <summary>
        /// OverrideValues to keep track of Attribute and make a nice Description of
        /// </summary>
        public Change Overrides;

        /// <summary>
        /// Prefix put before "UserData" in the description, picked by the merge method's underlying
        /// enum value; the first entry adds nothing.
        /// </summary>
        private string[] MergeSignes = { "", "!", "+", "*", "^", "-", "%" } ;

        public string Lable = "";

        /// <summary>
        /// Per-field flags saying which attribute fields this value overrides. The text in
        /// fixedDescription, when not empty, replaces the generated description.
        /// </summary>
        public class Change 
        {
            public string fixedDescription = "";

            /// <summary>
            /// Each flag tells ApplayToAttributes to copy the matching field; neo is not read
            /// there.
            /// </summary>
            public bool arrow, layer, material, thickness, color, name, neo;
            internal bool userData;
            public DataMergeMethod merge;

            /// <summary>
            /// All override flags start false, so an attribute built with this copies nothing until
            /// a flag is set.
            /// </summary>
            public Change()
            {
                Reset(false);
            }

            /// <summary>
            /// merge always goes back to Override whatever k is. userData is left alone, so it
            /// stays false unless SetupData or SetDataBy sets it.
            /// </summary>
            private void Reset(bool k)
            {
                neo = k;
                color = k;
                thickness = k;
                layer = k;
                name = k;
                material = k;
                arrow =k;
                merge = DataMergeMethod.Override;
            }

            /// <summary>
            /// Sets all seven field flags to IsNew at once; userData is not touched.
            /// </summary>
            public Change(bool IsNew)
            {
                Reset(IsNew); ;
            }

            /// <summary>
            /// Every field is a bool, an enum or a string, so this shallow copy shares nothing that
            /// can be changed in place.
            /// </summary>
            public Change Copy() => (Change)MemberwiseClone();
        }

        /// <summary>
        /// Lists an enum's member names with underscores turned into spaces, e.g. a member A_B
        /// gives "A B".
        /// </summary>
        public static List<string> GetEnumNames<T>()
        {
            return Enum.GetNames(typeof(T)).Select(i => i.Replace("_", " ")).ToList();
        }

        public int DataCount
        {
            // Counts the user strings, and gives 0 when there is no value.
            get { return Value == null ? 0 : Value.UserStringCount; }
        }

        public NameValueCollection UserStrings
        {
            get
            {
                return Value==null?null:Value.GetUserStrings();
            }
        }

        public string[] UserKeys
        {
            get
            {
                return Value == null ? null : Value.GetUserStrings().AllKeys;
            }
        }

        public string GetUserString(string key)
        {
           return Value == null ? null : Value.GetUserString(key);
            
        }

        public Dictionary<string,string> GetDictionary()
        {
            // Keys come from UserKeys, and each value is looked up again by its key; null when
            // there is no value.
            return Value == null ? null : UserKeys.ToDictionary(i => i, i => Value.GetUserString(i));
        }

        public override ObjectAttributes Value
        {
            get
            {
                return base.Value;    
            }
            set
            {
                // The stored attributes are set first, because the parts built below read them
                // back through the getter and LayerName.
                base.Value = value;
                desc = Overrides.fixedDescription;
                // A fixed text in Overrides.fixedDescription wins and skips the field-by-field summary.
                if (desc != "") return;
                if (Overrides.neo)desc = "Object Attribute";


                List<string> descs = new List<string>();

                ObjectAttributes val = Value;
                if (Overrides.layer) descs.Add("Layer→" + LayerName());
                // Example: weight from the object with PlotWeight 0 gives "Weight→Default", -1
                // gives "Weight→No Print" and 0.35 gives "Weight→0.35"; a layer source gives
                // "Weight→ByLayer", and any other source gives "Weight→ByParent".
                if (Overrides.thickness) descs.Add("Weight→" + (val.PlotWeightSource == ObjectPlotWeightSource.PlotWeightFromObject
                    ? (val.PlotWeight == 0 ? "Default" : (val.PlotWeight < 0 ? "No Print" : val.PlotWeight.ToString("0.00")))
                    : "By" + (val.PlotWeightSource == ObjectPlotWeightSource.PlotWeightFromLayer ? "Layer" : "Parent")));
                // An object colour shows as "Color#" and eight hex digits of the colour's hash
                // code; otherwise "Color→ByLayer", "ByParent" or, for any other source,
                // "ByMaterial".
                if (Overrides.color) descs.Add(val.ColorSource == ObjectColorSource.ColorFromObject
                    ? "Color#" + val.ObjectColor.GetHashCode().ToString("X8") : "Color→By" + (val.ColorSource == ObjectColorSource.ColorFromLayer ? "Layer" : val.ColorSource == ObjectColorSource.ColorFromParent ? "Parent" : "Material"));
                if (Overrides.material && matdef!="") descs.Add("Mat→" + matdef);
                if (Overrides.name && val.Name!="") descs.Add("Name→" + val.Name);
                if (Overrides.userData) descs.Add(MergeSignes[Overrides.merge.GetHashCode()] + "UserData");
                // Example: with the layer and name flags set, the text is "Layer→A:B; Name→Wall";
                // with nothing to list it is "Null Attribute".
                desc = descs.Any() ? String.Join("; ", descs) : "Null Attribute";
            }
        }

        public static ObjectAttributes BaseAtt
        {
            get
            {
                // A new object on each call, placed on the active document's current layer, so an
                // open document is required.
                return new ObjectAttributes { LayerIndex = Server.ActiveRhinoDoc.Layers.CurrentLayerIndex };
            }
        }

        /// <summary>
        /// No flags are set, so the description is "Null Attribute".
        /// </summary>
        public GH_Attribute() { Overrides = new Change();Value=BaseAtt; }
        /// <summary>
        /// Every field flag is set, so all plain fields are copied when applied; user data is not,
        /// since userData stays false.
        /// </summary>
        public GH_Attribute(ObjectAttributes val) { Overrides = new Change(true); Value = val; }
        public GH_Attribute(ObjectAttributes val, Change cangeset) { Overrides = cangeset; Value = val; }
        public GH_Attribute(ObjectAttributes val, Change cangeset, string madef) { Overrides = cangeset; Value = val; matdef = madef; }
        /// <summary>
        /// The name is set on m_value first, so the Value assignment builds the description with it.
        /// </summary>
        public GH_Attribute(string n) : this() { Overrides.name = true; m_value.Name = n; Value = m_value; }
        /// <summary>
        /// User data is written after Value, so the description built here does not list it.
        /// </summary>
        public GH_Attribute(ObjectAttributes val, Change cangeset, string madef,GH_Dictionary dico) { Overrides = cangeset; Value = val; matdef = madef; SetupData(dico); }
        /// <summary>
        /// Writes every pair straight into Value, replacing keys that are already there, whatever
        /// the merge method; the method is only recorded for the later merge in ApplayToAttributes.
        /// Value must not be null, and the description is not rebuilt until Value is set again.
        /// </summary>
        public void SetupData(GH_Dictionary dico)
        {
            Overrides.merge = dico.MergingMethod;
            Overrides.userData = true;
            foreach (var i in dico.Value)
                Value.SetUserString(i.Key, i.Value);
        }

        public void SetData(string key, string value)
        {
            Value.SetUserString(key,value);
        }

        /// <summary>
        /// Unlike SetupData, this merges into Value with the dictionary's own method, and does
        /// nothing when there is no value.
        /// </summary>
        public void SetDataBy(GH_Dictionary dic)
        {
            if (Value == null) return;
            Overrides.merge = dic.MergingMethod;
            Overrides.userData = true;
                MergeUserData(dic.Value, Value, dic.MergingMethod);

        }


        public override bool IsValid
        {
            get { return Value != null; }
        }

        public override string TypeDescription
        {
            get { return "Object Attribute"; }
        }

        public override string TypeName
        {
            get { return "Object Attribute"; }
        }
        public static double Tolerance { get { return Server.ActiveRhinoDoc.ModelAbsoluteTolerance; } }

        /// <summary>
        /// Copies only the flagged fields onto refAtt and returns that same object, not a new one.
        /// EnsurePrivateCopy is called before the edits so they go into refAtt's own data.
        /// </summary>
        public ObjectAttributes ApplayToAttributes(ObjectAttributes refAtt)
        {
            var val = Value;
            refAtt.EnsurePrivateCopy();
            if (Overrides.layer)
                refAtt.LayerIndex = val.LayerIndex;    
            if (Overrides.color)
            {
                refAtt.ColorSource = val.ColorSource;
                refAtt.ObjectColor = val.ObjectColor;
            }
            if (Overrides.name)
                refAtt.Name = val.Name;
            if (Overrides.thickness)
            {
                refAtt.PlotWeight = val.PlotWeight;
                refAtt.PlotWeightSource = val.PlotWeightSource;
            } 
            if (Overrides.material)
            {
                refAtt.MaterialIndex = val.MaterialIndex;
                refAtt.MaterialSource = val.MaterialSource;
            }
                
            if (Overrides.arrow)
                refAtt.ObjectDecoration = val.ObjectDecoration;
            // The user strings are merged from this value into the target using the recorded
            // method.
            if (Overrides.userData)
                MergeUserData(GetDictionary(),refAtt,Overrides.merge);
            return refAtt;
        }

        public static void MergeUserData(Dictionary<string,string> myDict,ObjectAttributes target,DataMergeMethod method)
        {
            Dictionary<string, string>.KeyCollection myKeys = myDict.Keys;
            // The target's keys are read once, before any writes, so keys written below never
            // change which keys count as present. Trace with myDict {a:1, b:2} and target keys {b,
            // c}: Append sets a; Exclude sets a=1 and b empty; Intersect sets b=2 and c empty;
            // Match sets b=2; Override sets a and b; Subtract empties b; Rebuild empties c and
            // then sets a and b.
            string[] targetKeys = target.GetUserStrings().AllKeys;
                
            switch (method)
            {
                case DataMergeMethod.Append:
                    foreach (string i in myKeys.Except(targetKeys))
                        target.SetUserString(i, myDict[i]);
                    break;
                case DataMergeMethod.Exclude:
                    foreach (string i in myDict.Keys)
                        target.SetUserString(i, targetKeys.Contains(i) ? "" : myDict[i]);
                    break;
                case DataMergeMethod.Intersect:
                    foreach (string j in targetKeys)
                        target.SetUserString(j, myDict.ContainsKey(j) ? myDict[j] : "");
                    break;
                case DataMergeMethod.Match:
                    foreach (string i in myKeys.Intersect(targetKeys)) 
                        target.SetUserString(i,myDict[i]);
                    break;
                case DataMergeMethod.Override:
                    foreach (var i in myDict)
                        target.SetUserString(i.Key,i.Value);
                    break;
                case DataMergeMethod.Subtract:
                    foreach (var i in myDict.Keys.Where(i => targetKeys.Contains(i)))
                        target.SetUserString(i, "");
                    break;
                case DataMergeMethod.Rebuild:
                    foreach (string i in targetKeys.Except(myKeys))
                        target.SetUserString(i, "");
                    foreach (var i in myDict)
                        target.SetUserString(i.Key, i.Value);
                    break;
                default:
                    break;
            }
        }

        public static Layer DiscoverLayer(string name)
        {
            // Splits on runs of colons, trims each part and drops empty ones, so "A::B: C" gives
            // [A, B, C]; any layers created are black.
            return DiscoverLayer(Regex.Split(name, @":+").Select(i => i.Trim()).Where(i => i != "").ToList(), Color.Black);
        }

        /// <summary>
        /// Consumes names from the end: the last name is found by name or added with the given
        /// colour, then the remaining names are resolved the same way as its parent chain. For [A,
        /// B, C], C is resolved first, then B with parent A, and C is then put under B. The list
        /// passed in is emptied.
        /// </summary>
        public static Layer DiscoverLayer(List<string> names,System.Drawing.Color color)
        {
            var layerT = Server.ActiveRhinoDoc.Layers;
            string name = names.Last();
            names.RemoveAt(names.Count - 1);
            Layer t = layerT.FindName(name);
            if (t == null) t = layerT[layerT.Add(name, color)];
            if (!names.Any()) return t;

            Layer p = DiscoverLayer(names, color);
            // A layer that already is p or one of its parents (a name met again in the path) keeps
            // its parent, so no layer becomes its own ancestor.
            for (int i = p.Index; i != -1; i = layerT.Find(layerT[i].ParentLayerId, true, -1))
                if (i == t.Index) return t;
            t.ParentLayerId = p.Id;
            return t;
        }

        public Layer SetLayer(string name)
        {
            List<string> names = Regex.Split(name, @":+").Select(i => i.Trim()).Where(i => i != "").ToList();
            // New layers take the object colour only when colour is overridden, otherwise black.
            Color color = Overrides.color ? Value.ObjectColor : System.Drawing.Color.Black;
            Layer t = DiscoverLayer(names, color);
            // The layer flag is set and Value is pointed at the resolved layer, so Value must
            // already exist.
            Overrides.layer = true;
            Value.LayerIndex = t.Index;

            return t;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            // Checked first, so Q = object also lands here. It hands out the stored instance
            // itself, not a copy, and resets Overrides so that every field flag is true.
            if (typeof(Q).IsAssignableFrom(typeof(ObjectAttributes)))
            {
                target = (Q)(object)m_value;
                Overrides = new Change(true);
                return true;
            }
            if (typeof(Q).IsAssignableFrom(typeof(GH_Colour)))
            {
                // The other branches each expose one field: object colour, whatever the colour
                // source; plot weight; layer index; visibility; object id.
                target = (Q)(object)new GH_Colour(m_value.ObjectColor);
                return true;
            }
            if (typeof(Q).IsAssignableFrom(typeof(GH_Number)))
            {
                target = (Q)(object)new GH_Number(m_value.PlotWeight);
                return true;
            }
            if (typeof(Q).IsAssignableFrom(typeof(GH_Integer)))
            {
                target = (Q)(object)new GH_Integer(m_value.LayerIndex);
                return true;
            }
            if (typeof(Q).IsAssignableFrom(typeof(GH_Boolean)))
            {
                target = (Q)(object)new GH_Boolean(m_value.Visible);
                return true;
            }
            if (typeof(Q).IsAssignableFrom(typeof(GH_Guid)))
            {
                target = (Q)(object)new GH_Guid(m_value.ObjectId);
                return true;
            }
            return false;
        }

        public override bool CastFrom(object source)
        {
            // A fresh base attribute and all-false flags are set before the null check, so even a
            // failed cast clears the earlier overrides.
            ObjectAttributes val = BaseAtt;
            Overrides = new Change();
            if (source == null) return false;

            GH_String gs = source as GH_String;
            if (gs != null)
            {
                string name = gs.Value;
                // A leading "%" means the rest of the text is a layer path. SetLayer works on the
                // current Value, so val is put in place first and the setter then builds the
                // description.
                if (name.StartsWith("%"))
                {
                    m_value = val;
                    SetLayer(name.Substring(1));
                    Value = val;
                    return true;
                }
                // Any other text becomes the object name, e.g. "Wall" gives "Name→Wall".
                Overrides.name = true;
                val.Name = name;
                Value = val;
                return true;
            }

            GH_Integer gi = source as GH_Integer;
            if (gi != null)
            {
                // Integers and numbers both set a plot weight taken from the object.
                Overrides.thickness = true;
                val.PlotWeight = gi.Value;
                val.PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromObject;
                Value = val;
                return true;
            }

            GH_Number gn = source as GH_Number;
            if (gn != null)
            {
                Overrides.thickness = true;
                val.PlotWeight = gn.Value;
                val.PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromObject;
                Value = val;
                return true;
            }

            GH_Colour gc = source as GH_Colour;
            if (gc != null)
            {
                Overrides.color = true;
                Color c = gc.Value;
                // Only a normal colour is stored itself; the tagged special colours just switch
                // the colour source to layer, parent or material.
                switch (SColors.GetTag(c))
                {
                    case SColors.ColorTags.Normal:
                        val.ObjectColor = c;
                        val.ColorSource = ObjectColorSource.ColorFromObject;
                        val.PlotColorSource = ObjectPlotColorSource.PlotColorFromDisplay;
                        break;

                    case SColors.ColorTags.Layer:
                        val.ColorSource = ObjectColorSource.ColorFromLayer;
                        break;

                    case SColors.ColorTags.Parent:
                        val.ColorSource = ObjectColorSource.ColorFromParent;
                        break;

                    case SColors.ColorTags.Material:
                        val.ColorSource = ObjectColorSource.ColorFromMaterial;
                        break;
                }
                val.PlotColorSource = ObjectPlotColorSource.PlotColorFromDisplay;
                Value = val;
                return true;
            }

            GH_Material gmat = source as GH_Material;
            if (gmat != null)
            {
                // Only the colour flag is set here, so the material is neither applied nor listed
                // in the description.
                Overrides.color = true;
                val.ObjectColor = gmat.Value.Diffuse;
                val.ColorSource = ObjectColorSource.ColorFromObject;
                Value = val;
                matdef = "From GH.Mat";
                return true;
            }

            MatGoo gm = source as MatGoo;
            if (gm != null)
            {
                // Only the material flag is set, so ApplayToAttributes copies the material index
                // and source but not the diffuse colour stored below.
                Overrides.material = true;
                val.MaterialIndex = gm.Value.MaterialIndex;
                val.MaterialSource = ObjectMaterialSource.MaterialFromObject;
                val.ObjectColor = gm.Value.DiffuseColor;
                val.ColorSource = ObjectColorSource.ColorFromObject;
                Value = val;
                matdef = gm.Desciption;
                return true;
            }

            GH_Dictionary gd = source as GH_Dictionary;
            if (gd != null)
            {
                if (!gd.IsValid) return false;
                // SetupData writes into the current Value, so val is put in place first;
                // reassigning Value afterwards rebuilds the description with the user-data flag.
                m_value = val;
                SetupData(gd);
                Value = val;
                return true;
            }

            IGH_GeometricGoo gg = source as IGH_GeometricGoo;
            if (gg != null)
            {
                // Only geometry that references a document object is accepted, and it is read
                // through its id.
                if (gg.IsReferencedGeometry == false) return false;
                return Idbase(gg.ReferenceID);
            }

            GH_Guid gid = source as GH_Guid;
            if (gid != null)
                return Idbase(gid.Value);

            GH_Goo<ObjectAttributes> ga = source as GH_Goo<ObjectAttributes>;
            if (ga != null)
            {
                // The incoming attributes are taken as they are, with all flags false, so nothing
                // is applied and the description is "Null Attribute".
                Value = ga.Value;
                return true;
            }

            return base.CastFrom(source);
        }

        /// <summary>
        /// Reads the attributes of the document object with this id; any failure, such as no such
        /// object, returns false. Overrides is then replaced with every field flag set, and neo
        /// cleared. When user strings exist, a fixed text such as "UserDict: a, b" is stored, but
        /// it only shows once Value is assigned again.
        /// </summary>
        private bool Idbase(Guid id)
        {
            try
            {
                Value = new ObjRef(id).Object().Attributes;
                desc = "Reference Attribute";
            }
            catch (Exception)
            {
                    
                return false;
            }
            Overrides = new Change(true) { neo = false };
            if (DataCount > 0)
                Overrides.fixedDescription = "UserDict: " + String.Join(", ", UserKeys);
            return true;
        }


        /// <summary>
        /// The copy has its own ObjectAttributes and Overrides, so changing it leaves the original as it was.
        /// </summary>
        public override IGH_Goo Duplicate()
        {
            GH_Attribute d = (GH_Attribute)MemberwiseClone();
            // ?. keeps a missing value null in the copy.
            d.m_value = m_value?.Duplicate();
            d.Overrides = Overrides.Copy();
            return d;
        }

        public string LayerName()
        {
            return LayerName(Server.ActiveRhinoDoc.Layers, Value.LayerIndex);
        }

       

        /// <summary>
        /// Builds the full path by recursing through the parent layers, e.g. C under B under A
        /// gives "A:B:C"; index -1 gives "".
        /// </summary>
        public string LayerName(LayerTable lt,int n)
        {
            if (n == -1) return "";
            Layer l = lt[n];
            return (l.ParentLayerId == Guid.Empty ? "" : LayerName(lt, lt.Find(l.ParentLayerId, true, -1)) + ":") + l.Name;
        }

        /// <summary>
        /// Only the layer's own name, without its parents.
        /// </summary>
        public string LayerSimpleName()
        {
            return Server.ActiveRhinoDoc.Layers[Value.LayerIndex].Name;
        }

        public override string ToString()
        {
            return desc;
        }

        public void ApplyOn(Rhino.RhinoDoc doc,Guid id)
        {
            // Finds the object, applies the overrides to its attributes and writes them back.
            doc.Objects.ModifyAttributes(id, ApplayToAttributes(doc.Objects.FindId(id).Attributes),false);
        }

        public static Color ParaColor(Color color)
        {
            // Picks a contrasting text colour from HSL lightness: white (1.0) gives black, while
            // pure yellow (exactly 0.5) gives white.
            return color.GetBrightness() > 0.5 ? Color.Black : Color.White;
        }

        public static Color GetColor(ObjectAttributes att)
        {
            // Object and layer sources give a real colour; parent and material sources give
            // Color.Empty.
            if (att.ColorSource == ObjectColorSource.ColorFromObject)
                return att.ObjectColor;
            
            if (att.ColorSource == ObjectColorSource.ColorFromLayer)
                return GetLayerColor(att.LayerIndex);
            
            return Color.Empty;
        }

        private static Color GetLayerColor(int attLayerIndex)
        {
            return Server.ActiveRhinoDoc.Layers[attLayerIndex].Color; ;
        }
    }
}
