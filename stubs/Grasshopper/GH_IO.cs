// Stand-in for Grasshopper.dll: the GH_IO archive (named values and chunks, written to XML text and read back).
// Written from LegoPod's calls; not Grasshopper's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using GH_IO.Serialization;
using GH_IO.Types;

namespace GH_IO
{
    /// <summary>Anything that writes itself into a chunk and reads itself back.</summary>
    public interface GH_ISerializable
    {
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }
}

namespace GH_IO.Types
{
    /// <summary>One named (and optionally indexed) value kept in a chunk.</summary>
    public sealed class GH_Item
    {
        public GH_Item(string name, int index, object value)
        {
            Name = name;
            Index = index;
            Value = value;
        }

        public string Name { get; }
        public int Index { get; }
        public object Value { get; set; }

        internal string TypeTag => Value switch
        {
            bool _ => "bool", byte _ => "byte", int _ => "int", double _ => "double", Guid _ => "guid",
            byte[] _ => "bytes", Color _ => "color", _ => "string"
        };

        internal string Text => Value switch
        {
            bool b => b ? "true" : "false",
            double d => d.ToString("R", CultureInfo.InvariantCulture),
            byte[] bytes => Convert.ToBase64String(bytes),
            Color c => c.ToArgb().ToString(CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => Value?.ToString() ?? ""
        };

        internal static object Parse(string tag, string text)
        {
            var ci = CultureInfo.InvariantCulture;
            switch (tag)
            {
                case "bool": return text == "true";
                case "byte": return byte.Parse(text, ci);
                case "int": return int.Parse(text, ci);
                case "double": return double.Parse(text, ci);
                case "guid": return new Guid(text);
                case "bytes": return Convert.FromBase64String(text);
                case "color": return Color.FromArgb(int.Parse(text, ci));
                default: return text;
            }
        }
    }
}

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        string Name { get; }
        void SetString(string name, string value);
        void SetString(string name, int index, string value);
        void SetInt32(string name, int value);
        void SetInt32(string name, int index, int value);
        void SetBoolean(string name, bool value);
        void SetDouble(string name, double value);
        void SetGuid(string name, Guid value);
        void SetByte(string name, byte value);
        void SetByteArray(string name, byte[] value);
        void SetDrawingColor(string name, Color value);
        GH_IWriter CreateChunk(string name);
        GH_IWriter CreateChunk(string name, int index);
    }

    public interface GH_IReader
    {
        string Name { get; }
        int Index { get; }
        bool ItemExists(string name);
        bool ItemExists(string name, int index);
        bool ChunkExists(string name);
        string GetString(string name);
        string GetString(string name, int index);
        int GetInt32(string name);
        int GetInt32(string name, int index);
        bool GetBoolean(string name);
        double GetDouble(string name);
        Guid GetGuid(string name);
        byte GetByte(string name);
        byte[] GetByteArray(string name);
        Color GetDrawingColor(string name);
        bool TryGetBoolean(string name, ref bool value);
        bool TryGetInt32(string name, ref int value);
        bool TryGetDouble(string name, ref double value);
        bool TryGetString(string name, ref string value);
        GH_IReader FindChunk(string name);
        GH_IReader FindChunk(string name, int index);
        IReadOnlyList<GH_IReader> Chunks { get; }
        IReadOnlyList<GH_Item> Items { get; }
    }

    /// <summary>A named node of the archive holding values and child chunks; it is both writer and reader.</summary>
    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        private readonly List<GH_Item> m_items = new List<GH_Item>();
        private readonly List<GH_Chunk> m_chunks = new List<GH_Chunk>();

        public GH_Chunk(string name, int index = -1)
        {
            Name = name;
            Index = index;
        }

        public string Name { get; }
        public int Index { get; }
        public IReadOnlyList<GH_Item> Items => m_items;
        public IReadOnlyList<GH_IReader> Chunks => m_chunks;

        private void Set(string name, int index, object value)
        {
            m_items.RemoveAll(i => i.Name == name && i.Index == index);
            m_items.Add(new GH_Item(name, index, value));
        }

        private GH_Item Find(string name, int index = -1) => m_items.FirstOrDefault(i => i.Name == name && i.Index == index);

        private T Get<T>(string name, int index = -1)
        {
            var item = Find(name, index);
            if (item == null)
            {
                throw new KeyNotFoundException($"Chunk '{Name}' has no item '{name}'.");
            }
            return (T)Convert.ChangeType(item.Value, typeof(T), CultureInfo.InvariantCulture);
        }

        private bool TryGet<T>(string name, ref T value)
        {
            var item = Find(name);
            if (item == null || !(item.Value is T v))
            {
                return false;
            }
            value = v;
            return true;
        }

        public void SetString(string name, string value) => Set(name, -1, value);
        public void SetString(string name, int index, string value) => Set(name, index, value);
        public void SetInt32(string name, int value) => Set(name, -1, value);
        public void SetInt32(string name, int index, int value) => Set(name, index, value);
        public void SetBoolean(string name, bool value) => Set(name, -1, value);
        public void SetDouble(string name, double value) => Set(name, -1, value);
        public void SetGuid(string name, Guid value) => Set(name, -1, value);
        public void SetByte(string name, byte value) => Set(name, -1, value);
        public void SetByteArray(string name, byte[] value) => Set(name, -1, value);
        public void SetDrawingColor(string name, Color value) => Set(name, -1, value);

        public GH_IWriter CreateChunk(string name) => CreateChunk(name, -1);

        public GH_IWriter CreateChunk(string name, int index)
        {
            m_chunks.RemoveAll(c => c.Name == name && c.Index == index);
            var chunk = new GH_Chunk(name, index);
            m_chunks.Add(chunk);
            return chunk;
        }

        public bool ItemExists(string name) => Find(name) != null;
        public bool ItemExists(string name, int index) => Find(name, index) != null;
        public bool ChunkExists(string name) => m_chunks.Any(c => c.Name == name);
        public string GetString(string name) => Find(name)?.Text ?? Get<string>(name);
        public string GetString(string name, int index) => Find(name, index)?.Text ?? Get<string>(name, index);
        public int GetInt32(string name) => Get<int>(name);
        public int GetInt32(string name, int index) => Get<int>(name, index);
        public bool GetBoolean(string name) => Get<bool>(name);
        public double GetDouble(string name) => Get<double>(name);
        public Guid GetGuid(string name) => Find(name)?.Value is Guid g ? g : new Guid(GetString(name));
        public byte GetByte(string name) => Get<byte>(name);
        public byte[] GetByteArray(string name) => Find(name)?.Value as byte[] ?? throw new KeyNotFoundException(name);
        public Color GetDrawingColor(string name) => Find(name)?.Value is Color c ? c : throw new KeyNotFoundException(name);
        public bool TryGetBoolean(string name, ref bool value) => TryGet(name, ref value);
        public bool TryGetInt32(string name, ref int value) => TryGet(name, ref value);
        public bool TryGetDouble(string name, ref double value) => TryGet(name, ref value);
        public bool TryGetString(string name, ref string value) => TryGet(name, ref value);
        public GH_IReader FindChunk(string name) => m_chunks.FirstOrDefault(c => c.Name == name);
        public GH_IReader FindChunk(string name, int index) => m_chunks.FirstOrDefault(c => c.Name == name && c.Index == index);

        internal XElement ToXml()
        {
            var e = new XElement("chunk", new XAttribute("name", Name));
            if (Index >= 0)
            {
                e.Add(new XAttribute("index", Index));
            }
            foreach (var i in m_items)
            {
                // Items are written as item elements carrying a short type tag, a layout that
                // differs from the one in Grasshopper's own .ghx XML (which nests items and chunks
                // under counted containers and tags each item with type_name and type_code), so
                // text saved by one does not load in the other.
                var x = new XElement("item", new XAttribute("name", i.Name), new XAttribute("type", i.TypeTag), i.Text);
                if (i.Index >= 0)
                {
                    x.Add(new XAttribute("index", i.Index));
                }
                e.Add(x);
            }
            foreach (var c in m_chunks)
            {
                e.Add(c.ToXml());
            }
            return e;
        }

        internal static GH_Chunk FromXml(XElement e)
        {
            int Idx(XElement x) => x.Attribute("index") == null ? -1 : int.Parse(x.Attribute("index").Value, CultureInfo.InvariantCulture);
            var chunk = new GH_Chunk(e.Attribute("name").Value, Idx(e));
            foreach (var x in e.Elements("item"))
            {
                chunk.m_items.Add(new GH_Item(x.Attribute("name").Value, Idx(x), GH_Item.Parse(x.Attribute("type").Value, x.Value)));
            }
            chunk.m_chunks.AddRange(e.Elements("chunk").Select(FromXml));
            return chunk;
        }
    }

    /// <summary>An in-memory archive: a root chunk that objects write into, saved to and loaded from XML text.</summary>
    public class GH_Archive
    {
        public GH_Chunk Root { get; private set; } = new GH_Chunk("Archive");

        /// <summary>Writes an object into its own chunk under the root.</summary>
        public bool AppendObject(GH_ISerializable obj, string name) => obj.Write(Root.CreateChunk(name));

        /// <summary>Reads an object back from the chunk of that name.</summary>
        public bool ExtractObject(GH_ISerializable obj, string name)
        {
            var chunk = Root.FindChunk(name);
            return chunk != null && obj.Read(chunk);
        }

        /// <summary>
        /// Only XML text is offered here, while Grasshopper's GH_Archive also writes and reads a
        /// binary form.
        /// </summary>
        public string Serialize_Xml() => Root.ToXml().ToString();

        public bool Deserialize_Xml(string xml)
        {
            try
            {
                Root = GH_Chunk.FromXml(XElement.Parse(xml));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
