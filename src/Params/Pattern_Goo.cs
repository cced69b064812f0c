/*
 * Wraps a hatch pattern from the active Rhino document as Grasshopper goo. It is built or cast
 * from an index, number, name, hatch, or pattern, and casts to its integer index. Files store it
 * by name, and reading looks that name up again in the active document.
 */
using System;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using LegoPod.Kernel;
using Rhino.DocObjects;

namespace LegoPod.Params {
    public sealed class Pattern_Goo : GH_Goo<HatchPattern> {
        int fromName(string name) {
            try {
                // Gives -1 both when no pattern has the name and when reaching the document
                // throws.
                return Server.ActiveRhinoDoc.HatchPatterns.FindName(name)?.Index ?? -1;
            } catch (Exception) {
                return -1;
            }
        }

        public Pattern_Goo() {
            try {
                // On failure, such as an empty pattern table, Value stays null and the goo is
                // invalid.
                Value = Server.ActiveRhinoDoc.HatchPatterns.First();
            } catch (Exception) {
                // ignored
            }
        }

        public Pattern_Goo(HatchPattern hatchPattern) {
            Value = hatchPattern;
        }

        public Pattern_Goo(int index) {
            Value = Server.ActiveRhinoDoc.HatchPatterns[index];
        }

        public override object ScriptVariable() {
            return base.ScriptVariable();
        }

        public override bool CastFrom(object source) {
            switch (source) {
                case GH_Number d:
                    // Convert.ToInt32 rounds to the nearest even integer, so 2.5 selects pattern 2
                    // and 3.5 selects pattern 4.
                    Value = Server.ActiveRhinoDoc.HatchPatterns[Convert.ToInt32(d.Value)];
                    return true;
                case GH_Integer i:
                    Value = Server.ActiveRhinoDoc.HatchPatterns[i.Value];
                    return true;
                case GH_Hatch t:
                    Value = t.Pattern;
                    return true;
                case GH_String s: {
                    var res = Server.ActiveRhinoDoc.HatchPatterns.FindName(s.Value);
                    // An unknown name fails the cast and leaves Value unchanged.
                    if (res == null) {
                        return false;
                    }

                    Value = res;
                    return true;
                }
                case HatchPattern t:
                    Value = t;
                    return true;
                default:
                    return base.CastFrom(source);
            }
        }

        public override bool IsValid => Value != null;

        public override string TypeName => "Hatch Pattern";

        public override string TypeDescription => "Hatch Pattern, Convertable FROM or TO index or name";

        public override bool CastTo<Q>(ref Q target) {
            // An invalid pattern passes on to the base cast, which fails.
            if (typeof(Q).IsAssignableFrom(typeof(GH_Integer)) && IsValid) {
                target = (Q)(object)new GH_Integer(Value.Index);
                return true;
            }

            return base.CastTo(ref target);
        }

        public override IGH_Goo Duplicate() {
            // Shallow clone, so both copies refer to the same HatchPattern.
            return MemberwiseClone() as IGH_Goo;
        }

        public override string ToString() {
            if (!IsValid) {
                return "Invalid Pattern";
            }

            try {
                return Value.Name;
            } catch (Exception) {
                // ignored
            }

            // Reached only when reading Name throws; the pattern's own ToString fills in the text.
            return "Invalid Pattern with Index " + Value;
        }

        public override bool Write(GH_IWriter writer) {
            // Saved by name only, so loading depends on a pattern with that name existing in the
            // active document; an invalid pattern saves an empty name and reads back invalid.
            writer.SetString("Pattern", Value?.Name ?? "");
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader) {
            try {
                var name = reader.GetString("Pattern");
                // An unknown name sets Value to null, and reading still goes on to the base.
                Value = Server.ActiveRhinoDoc.HatchPatterns.FindName(name);
            } catch (Exception) {
                return false;
            }

            return base.Read(reader);
        }

    }
}
