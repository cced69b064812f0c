// Stand-in for RhinoCommon.dll (Rhino): CommonObject with its JSON form, ArchivableDictionary, ObjectType.
// Written from LegoPod's calls; not Rhino's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Rhino.Geometry;

namespace Rhino.FileIO
{
    public class SerializationOptions
    {
    }
}

namespace Rhino.Runtime
{
    /// <summary>
    /// Base of geometry. The JSON form is a flat object {"type":"...","data":"base64"} whose data is the
    /// object's own binary form, so it survives simple key/value readers.
    /// </summary>
    [Serializable]
    public abstract class CommonObject
    {
        /// <summary>
        /// The options are ignored here, and data holds .NET BinaryFormatter bytes rather than the
        /// openNURBS archive that Rhino writes, so JSON made by Rhino and JSON made by this stub
        /// cannot be read by each other.
        /// </summary>
        public string ToJSON(FileIO.SerializationOptions options) =>
            "{\"type\":\"" + GetType().FullName + "\",\"data\":\"" + Convert.ToBase64String(ToBytes(this)) + "\"}";

        public static CommonObject FromJSON(IDictionary<string, string> jsonDictionary)
        {
            if (jsonDictionary == null || !jsonDictionary.TryGetValue("data", out var data))
            {
                return null;
            }
            using (var ms = new MemoryStream(Convert.FromBase64String(data)))
            {
                return new BinaryFormatter().Deserialize(ms) as CommonObject;
            }
        }

        public static CommonObject FromJSON(string json)
        {
            var m = System.Text.RegularExpressions.Regex.Match(json ?? "", "\"data\"\\s*:\\s*\"([^\"]*)\"");
            return m.Success ? FromJSON(new Dictionary<string, string> { { "data", m.Groups[1].Value } }) : null;
        }

        internal object DeepCopy() => Copy(this);

        /// <summary>Deep copy of a serializable object through its binary form.</summary>
        internal static object Copy(object o)
        {
            using (var ms = new MemoryStream(ToBytes(o)))
            {
                return new BinaryFormatter().Deserialize(ms);
            }
        }

        internal static byte[] ToBytes(object o)
        {
            using (var ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, o);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Empty in this stub, which holds no native memory. Rhino's CommonObject is IDisposable
        /// and frees its underlying native object here.
        /// </summary>
        public void Dispose() { }
    }
}

namespace Rhino.Collections
{
    /// <summary>String-keyed store of values (numbers, text, geometry, nested dictionaries...).</summary>
    [Serializable]
    public class ArchivableDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _items = new List<KeyValuePair<string, object>>();

        public int Count => _items.Count;
        public string[] Keys => _items.Select(i => i.Key).ToArray();
        public object[] Values => _items.Select(i => i.Value).ToArray();

        public object this[string key]
        {
            get => TryGetValue(key, out var v) ? v : throw new KeyNotFoundException(key);
            set => SetItem(key, value);
        }

        public bool ContainsKey(string key) => _items.Any(i => i.Key == key);

        public bool TryGetValue(string key, out object value)
        {
            var i = _items.FindIndex(p => p.Key == key);
            value = i < 0 ? null : _items[i].Value;
            return i >= 0;
        }

        public bool TryGetDictionary(string key, out ArchivableDictionary value)
        {
            TryGetValue(key, out var v);
            value = v as ArchivableDictionary;
            return value != null;
        }

        public bool TryGetString(string key, out string value)
        {
            TryGetValue(key, out var v);
            value = v as string;
            return value != null;
        }

        public string GetString(string key) => TryGetString(key, out var s) ? s : null;

        public bool Remove(string key) => _items.RemoveAll(i => i.Key == key) > 0;
        public void Clear() => _items.Clear();

        private bool SetItem(string key, object value)
        {
            if (key == null)
            {
                return false;
            }
            var i = _items.FindIndex(p => p.Key == key);
            var pair = new KeyValuePair<string, object>(key, value);
            if (i < 0)
            {
                _items.Add(pair);
            }
            else
            {
                _items[i] = pair;
            }
            return true;
        }

        public bool Set(string key, string val) => SetItem(key, val);
        public bool Set(string key, bool val) => SetItem(key, val);
        public bool Set(string key, int val) => SetItem(key, val);
        public bool Set(string key, double val) => SetItem(key, val);
        public bool Set(string key, Guid val) => SetItem(key, val);
        public bool Set(string key, Point3d val) => SetItem(key, val);
        public bool Set(string key, Vector3d val) => SetItem(key, val);
        public bool Set(string key, Line val) => SetItem(key, val);
        public bool Set(string key, Plane val) => SetItem(key, val);
        public bool Set(string key, Interval val) => SetItem(key, val);
        public bool Set(string key, Transform val) => SetItem(key, val);
        public bool Set(string key, GeometryBase val) => SetItem(key, val?.Duplicate());
        public bool Set(string key, ArchivableDictionary val) => SetItem(key, val);
        public bool Set(string key, IEnumerable<string> val) => SetItem(key, val?.ToList());
        public bool Set(string key, IEnumerable<bool> val) => SetItem(key, val?.ToList());
        public bool Set(string key, IEnumerable<int> val) => SetItem(key, val?.ToList());
        public bool Set(string key, IEnumerable<double> val) => SetItem(key, val?.ToList());

        public ArchivableDictionary Clone() => (ArchivableDictionary)Runtime.CommonObject.Copy(this);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rhino.DocObjects
{
    /// <summary>
    /// Holds only part of Rhino's ObjectType members. The members present keep Rhino's bit values,
    /// so masks built from them test the same way.
    /// </summary>
    [Flags]
    public enum ObjectType : uint
    {
        None = 0,
        Point = 1,
        PointSet = 2,
        Curve = 4,
        Surface = 8,
        Brep = 0x10,
        Mesh = 0x20,
        Light = 0x100,
        Annotation = 0x200,
        InstanceDefinition = 0x800,
        InstanceReference = 0x1000,
        TextDot = 0x2000,
        Hatch = 0x10000,
        Extrusion = 0x40000000,
        AnyObject = 0xFFFFFFFF,
    }
}
