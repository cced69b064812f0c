/*
 * Wraps a Rhino Material as Grasshopper data and records where an object's material should come
 * from: by layer, by parent, by object, or by reference to an existing material-table entry.
 * Constructors and CastFrom resolve colours, display materials, names, ids and indices against the
 * active document's material table. When a colour or display material has no match, a material
 * with a derived name is created, so identical inputs reuse one table entry. Tag colours and tag
 * strings set only the source and a description. CastTo hands back the diffuse colour, the id or
 * the stored index, and ToString shows the material name or the description.
 */
using System;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using LegoPod.Attributes;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Render;

namespace LegoPod.Kernel
{
    public sealed class MatGoo : GH_Goo<Material>
    {
        public enum MSource { ByLayer, ByParrent, ByObject, Reference }
        /// <summary>
        /// Set by each constructor and by most cast paths; ByLayer and ByParrent point to no table
        /// material.
        /// </summary>
        public MSource MatSource;
        /// <summary>
        /// Index into the active document's material table: -1 for tag colours, otherwise whatever
        /// the table lookup or the add returned.
        /// </summary>
        public int index = 0;
        /// <summary>
        /// Fallback text for ToString when Value is null or its Name is null.
        /// </summary>
        public string Desciption = "";
        public MatGoo()
        {
            Value = new Material();
            MatSource = MSource.ByObject;
        }

        public MatGoo(Material val)
        {
            Value = val;
            MatSource = MSource.ByObject;
            // Keeps the material's own table index, so a cast to an integer reports it.
            index = val.MaterialIndex;
        }

        public MatGoo(Guid id)
        {
            // Resolves the id in the document that is active at construction time; the goo keeps
            // the found Material, not the id.
            MaterialTable ModelMs = Rhino.RhinoDoc.ActiveDoc.Materials;
            Value = ModelMs.FindId(id);
            index = Value.MaterialIndex;
            MatSource = MSource.Reference;
        }

        public MatGoo(int i)
        {
            MaterialTable ModelMs = Rhino.RhinoDoc.ActiveDoc.Materials;
            index = i;
            // Indexer lookup; the index is stored as given.
            Value = ModelMs[index];
            MatSource = MSource.Reference;
        }

        public MatGoo(string s)
        {
            Material m;
            // A name with no table match throws here instead of producing an invalid goo.
            index = Mindex(s, out m);
            if (index == -1)
                throw new Exception("Couldnt fine a material with such name");
            Value = m;
            MatSource = MSource.Reference;
            Desciption = "From Name";
        }

        /// <summary>
        /// A null Value, as after a by-layer or by-parent colour cast, makes the goo invalid; the
        /// string tags set an empty Material and stay valid.
        /// </summary>
        public override bool IsValid => Value != null;
        public override string TypeDescription => "Rhino Material from Instance-Manager";
        public override string TypeName => "Material";

        public override bool CastFrom(object source)
        {
            if (source == null) return false;
            // A fresh default gives every branch a usable Value to start from; branches that need
            // no material overwrite it.
            Value = new Material();
            switch (source)
            {
                case GH_Colour color:
                    {
                        Color col = color.Value;
                        // The tag decides whether the colour is a marker for layer or parent
                        // rather than a real colour; any other tag falls through to the material
                        // lookup below.
                        SColors.ColorTags t = SColors.GetTag(col);
                        index = -1;
                        switch (t)
                        {
                            case SColors.ColorTags.Parent:
                                Value = null;
                                MatSource = MSource.ByParrent;
                                Desciption = "By Parent";
                                return true;

                            case SColors.ColorTags.Layer:
                                Value = null;
                                MatSource = MSource.ByLayer;
                                Desciption = "By Layer";
                                return true;

                            case SColors.ColorTags.Normal:
                            default: break;
                        }
                        // The derived name lets repeated casts of the same colour find the
                        // material made the first time instead of adding another.
                        string matname = MatNameDefine(col);
                        Material mm;
                        int ind = Mindex(matname, out mm);
                        if (ind == -1)
                        {
                            // Transparency comes from alpha: A = 255 gives 0, and A = 128 gives 1
                            // - 128/255.0, about 0.498; the 255.0 keeps the division in floating
                            // point.
                            mm = new Material { AmbientColor = col, DiffuseColor = col, Transparency = 1 - col.A / 255.0, Name = matname };
                            ind = Rhino.RhinoDoc.ActiveDoc.Materials.Add(mm);
                            mm.CommitChanges();
                        }

                        index = ind;
                        MatSource = MSource.ByObject;
                        Value = mm;
                        Desciption = matname;

                        return true;
                    }
                // The guard sends display materials without a render-material id on to the next
                // case.
                case GH_Material material when material.RdkMaterialId != Guid.Empty:
                    {
                        var rend = RenderContent.FromId(Server.ActiveRhinoDoc, material.RdkMaterialId) as RenderMaterial;
                        // The render material is looked up by name in the material table. A name
                        // that is not found there fails the cast.
                        Value = FromString(rend?.Name);
                        if (Value == null) return false;
                        index = Value.Index;
                        Desciption = "From Reference";
                        return true;
                    }
                case GH_Material material:
                    {
                        DisplayMaterial m = material.Value;
                        // The name is built from the display material's properties, so equal
                        // display materials map to one table entry.
                        string matname = MatNameDefine(m.Diffuse, m.Specular, m.Emission, m.Transparency, m.Shine);
                        Material mm;
                        int ind = Mindex(matname, out mm);
                        if (ind == -1)
                        {
                            mm = new Material
                            {
                                DiffuseColor = m.Diffuse,
                                EmissionColor = m.Emission,
                                ReflectionColor = m.Specular,
                                Reflectivity = (m.Emission.GetBrightness()),
                                ReflectionGlossiness = 1 - m.Shine,
                                Transparency = m.Transparency,
                                Name = matname
                            };
                            ind = Rhino.RhinoDoc.ActiveDoc.Materials.Add(mm);
                        }

                        index = ind;
                        MatSource = MSource.ByObject;
                        Value = mm;
                        // The table index is appended to the name in the description.
                        Desciption = matname + " " + ind;
                        return true;
                    }
                case GH_String _str:
                    // Matching is on trimmed, lower-cased text, so " ByLayer " and "by layer" both
                    // reach the layer case.
                    switch ((_str.Value).Trim().ToLower())
                    {
                        case "by layer":
                        case "bylayer":
                            Value = new Material();
                            MatSource = MSource.ByLayer;
                            Desciption = "By Layer";
                            return true;
                        case "by parent":
                        case "byparent":
                            Value = new Material();
                            MatSource = MSource.ByParrent;
                            Desciption = "By Parent";
                            return true;

                        default:
                            {
                                // The lookup uses the untrimmed text; a name with no table match
                                // fails the cast and leaves index at -1.
                                string mat = _str.Value;
                                Material m;
                                index = Mindex(mat, out m);
                                if (index == -1)
                                    return false;
                                Value = m;
                                Desciption = "From Name";
                                return true;
                            }
                    }

                default: return base.CastFrom(source);
            }
        }

        public override bool CastTo<Q>(ref Q target)
        {
            // Each check is a type test on Q, so a Q that can hold GH_Colour, such as IGH_Goo,
            // always gets the colour. A by-layer or by-parent tag colour (null Value) has no colour
            // or id to give.
            if (typeof(Q).IsAssignableFrom(typeof(GH_Colour)) && Value != null)
            {
                target = (Q)(object)new GH_Colour(Value.DiffuseColor);
                return true;
            }

            if (typeof(Q).IsAssignableFrom(typeof(GH_Guid)) && Value != null)
            {
                target = (Q)(object)new GH_Guid(Value.Id);
                return true;
            }

            if (typeof(Q).IsAssignableFrom(typeof(GH_Integer)))
            {
                // Given even when Value is null; a tag colour leaves it at -1.
                target = (Q)(object)new GH_Integer(index);
                return true;
            }

            return base.CastTo(ref target);
        }

        private static string HexColorA(Color a)
        {
            // Eight hex digits in alpha, red, green, blue order; opaque red gives "FFFF0000".
            return $"{a.A:X2}{a.R:X2}{a.G:X2}{a.B:X2}";
        }

        private static string HexColor(Color a)
        {
            return $"{a.R:X2}{a.G:X2}{a.B:X2}";
        }

        private static string MatNameDefine(Color DiffuseColor, Color SpecularColor, Color EmissionColor, double Transparency, double Shine)
        {
            // The fields are diffuse as RRGGBB, transparency and shine scaled to 0-255 in unpadded
            // hex, specular as RRGGBB, and emission brightness as two hex digits. Red diffuse,
            // transparency 0.5, shine 0, white specular and black emission give
            // "FF0000:7F:0:FFFFFF:00", since (int)(0.5*255) is 127.
            return $"{HexColor(DiffuseColor)}:{(int) (Transparency * 255):X}" +
                   $":{(int) (Shine * 255):X}:{HexColor(SpecularColor)}" +
                   $":{(int) (EmissionColor.GetBrightness() * 255):X2}";
        }

        private static string MatNameDefine(Color DiffuseColor)
        {
            // A prefix followed by the ARGB hex, for example "GH-Mat:FFFF0000" for opaque red.
            return "GH-Mat:" + HexColorA(DiffuseColor);
        }

        /// <summary>
        /// Returns the table index, or -1 with a null material when no entry has that name; the
        /// colour and display-material casts use -1 to decide whether to add a new material.
        /// </summary>
        public static int Mindex(string matname, out Material material)
        {
            MaterialTable MaterialTable = Rhino.RhinoDoc.ActiveDoc.Materials;
            int i = MaterialTable.Find(matname, true);
            material = i >= 0 ? MaterialTable[i] : null;
            return i;
        }

        /// <summary>
        /// The same lookup as Mindex, returning only the material.
        /// </summary>
        public static Material FromString(string matname)
        {
            MaterialTable MaterialTable = Rhino.RhinoDoc.ActiveDoc.Materials;
            int r = MaterialTable.Find(matname, true);
            return r >= 0 ? MaterialTable[r] : null;
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the same Material instance.
        /// </summary>
        public override IGH_Goo Duplicate() => MemberwiseClone() as IGH_Goo;

        public override string ToString()
        {
            // Tag colour casts have a null Value, so they show their description, such as "By
            // Layer".
            return Value?.Name ?? Desciption;
        }
    }
}
