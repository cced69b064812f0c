/*
 * Holds a string-to-string dictionary copied from a Rhino user dictionary, with each value turned
 * into text by ToString. It can be built from an object, its attributes, an object id in the
 * active document, or parallel key and value lists. CastFrom fills it from a GH_Guid, a
 * GH_Attribute or referenced geometry, and it fails for every other source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LegoPod.Kernel;
using Rhino.Collections;
using Rhino.DocObjects;
using Grasshopper.Kernel.Types;

namespace LegoPod.Params
{
    public sealed class GH_Dictionary : GH_Goo<Dictionary<string, string>>
    {
        /// <summary>
        /// Set only by the list constructor; Duplicate carries it over through MemberwiseClone.
        /// </summary>
        public DataMergeMethod MergingMethod;

        public override IGH_Goo Duplicate()
        {
            // The duplicate gets its own copy of the dictionary, so adding to it leaves this one alone.
            GH_Dictionary d = (GH_Dictionary)MemberwiseClone();
            if (m_value != null) d.m_value = new Dictionary<string, string>(m_value);
            return d;
        }
        public GH_Dictionary()
        {
            m_value = new Dictionary<string, string>();
        }
        public GH_Dictionary(RhinoObject o)
        {
            // Keys and values are paired by position, and each value becomes its ToString text, so
            // an integer 5 is stored as "5".
            m_value = o.Attributes.UserDictionary.Keys
                .Zip(o.Attributes.UserDictionary.Values, (k, v) => new KeyValuePair<string, string>(k, v.ToString()))
                .ToDictionary(i => i.Key, i => i.Value);
        }
        public GH_Dictionary(ObjectAttributes att)
        {
            m_value = att.UserDictionary.Keys
                .Zip(att.UserDictionary.Values, (k, v) => new KeyValuePair<string, string>(k, v.ToString()))
                .ToDictionary(i => i.Key, i => i.Value);
        }
        public GH_Dictionary(Guid id)
        {
            // Find returns null for an id not in the active document, which leaves the value
            // null, so the dictionary is not valid.
            ArchivableDictionary a = Server.ActiveRhinoDoc.Objects.Find(id)?.Attributes.UserDictionary;
            if (a == null) return;
            m_value = a.Keys
                .Zip(a.Values, (k, v) => new KeyValuePair<string, string>(k, v.ToString()))
                .ToDictionary(i => i.Key, i => i.Value);
        }
        public GH_Dictionary(List<string> keys, List<string> vals, DataMergeMethod k)
        {
            // Zip stops at the shorter list, so 3 keys and 2 values give 2 entries; a repeated key
            // makes ToDictionary throw.
            m_value = keys.Zip(vals, (a, v) => new KeyValuePair<string, string>(a, v.ToString()))
                .ToDictionary(i => i.Key, i => i.Value);
            MergingMethod = k;
        }


        public void Add(string key, string value)
        {
            // Dictionary.Add throws when the key already exists.
            this.Value.Add(key, value);
        }

        public override bool IsValid => m_value != null;
        public override string TypeName => "User Dictionary";
        public override string TypeDescription => "Defined User Dictionary";


        public override string ToString()
        {
            return IsValid ?
                "Mapping Data:\n" + String.Join("\n", m_value.Select(m => m.Key + ": " + m.Value)) :
                "Invalid Data";
        }

        public override bool CastFrom(object source)
        {
            if (source == null)
            {
                return false;
            }
            ArchivableDictionary dictionary;
            switch (source)
            {
                case GH_Guid g:
                    try
                    {
                        // An unknown id throws here and is caught as a failed cast; the value is
                        // assigned last, so it stays unchanged on failure.
                        dictionary = Server.ActiveRhinoDoc.Objects.Find(g.Value).Attributes.UserDictionary;
                        m_value = dictionary.Keys
                            .Zip(dictionary.Values, (k, v) => new KeyValuePair<string, string>(k, v.ToString()))
                            .ToDictionary(i => i.Key, i => i.Value);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                    return true;
                case GH_Attribute att:
                    // This branch has no try, so an exception while reading propagates to the
                    // caller.
                    dictionary = att.Value.UserDictionary;
                    m_value = dictionary.Keys
                        .Zip(dictionary.Values, (k, v) => new KeyValuePair<string, string>(k, v.ToString()))
                        .ToDictionary(i => i.Key, i => i.Value);
                    return true;
                case IGH_GeometricGoo o:
                    if (o.IsReferencedGeometry)
                    {
                        // A deleted object is not found, and the cast fails.
                        dictionary = Server.ActiveRhinoDoc.Objects.Find(o.ReferenceID)?.Attributes.UserDictionary;
                        if (dictionary == null) return false;
                        m_value = dictionary.Keys
                            .Zip(dictionary.Values, (k, v) => new KeyValuePair<string, string>(k, v.ToString()))
                            .ToDictionary(i => i.Key, i => i.Value);
                        return true;
                    }
                    // Unreferenced geometry has no document object to read a dictionary from.
                    return false;
                default:
                    // Any other source, plain strings included, fails without trying the base
                    // cast.
                    return false;
            }
        }
    }
}
