// Stand-in for Grasshopper.dll: document objects (descriptions, value tables, runtime messages, expiry, context menus).
// Written from LegoPod's calls; not Grasshopper's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using GH_IO;
using GH_IO.Serialization;
using Grasshopper.GUI;

namespace Grasshopper
{
    /// <summary>A named table of bool, int, double and string values (object and document value tables).</summary>
    public class GH_SettingsServer
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public GH_SettingsServer(string name = "")
        {
            Name = name;
        }

        public string Name { get; }
        public int Count => m_values.Count;
        public IEnumerable<string> Keys => m_values.Keys;
        public bool ContainsKey(string key) => m_values.ContainsKey(key);
        public void Clear() => m_values.Clear();

        private T Get<T>(string key, T fallback) => m_values.TryGetValue(key, out var v) && v is T t ? t : fallback;
        public bool GetValue(string key, bool fallback) => Get(key, fallback);
        public int GetValue(string key, int fallback) => Get(key, fallback);
        public double GetValue(string key, double fallback) => Get(key, fallback);
        public string GetValue(string key, string fallback) => Get(key, fallback);
        public void SetValue(string key, bool value) => m_values[key] = value;
        public void SetValue(string key, int value) => m_values[key] = value;
        public void SetValue(string key, double value) => m_values[key] = value;
        public void SetValue(string key, string value) => m_values[key] = value;

        internal void Write(GH_IWriter writer)
        {
            int i = 0;
            foreach (var pair in m_values)
            {
                var chunk = writer.CreateChunk("Value", i++);
                chunk.SetString("key", pair.Key);
                switch (pair.Value)
                {
                    case bool b: chunk.SetBoolean("value", b); break;
                    case int n: chunk.SetInt32("value", n); break;
                    case double d: chunk.SetDouble("value", d); break;
                    default: chunk.SetString("value", pair.Value as string ?? ""); break;
                }
            }
        }

        internal void Read(GH_IReader reader)
        {
            m_values.Clear();
            foreach (var chunk in reader.Chunks.Where(c => c.Name == "Value"))
            {
                var item = chunk.Items.FirstOrDefault(i => i.Name == "value");
                if (item != null)
                {
                    m_values[chunk.GetString("key")] = item.Value;
                }
            }
        }
    }

    public static class Global_Proc
    {
        /// <summary>Scales a pixel size for the screen; the stand-in draws at 96 dpi, so sizes stay as given.</summary>
        public static int UiAdjust(int size) => size;
    }
}

namespace Grasshopper.Kernel
{
    [Flags]
    public enum GH_Exposure
    {
        hidden = 1, primary = 2, secondary = 4, tertiary = 8, quarternary = 16, quinary = 32, senary = 64
    }

    public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }

    public enum GH_ObjectEventType { Name, NickName, Description, Icon, Options, Layout, Preview, Enabled }

    public enum GH_GetterResult { success, accept, cancel }

    public enum GH_LoadingInstruction { Proceed, Abort }

    public enum GH_ParamAccess { item, list, tree }

    public enum GH_ParamKind { floating, input, output }

    public interface IGH_InstanceDescription
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
        Guid InstanceGuid { get; }
    }

    public class GH_InstanceDescription : IGH_InstanceDescription
    {
        public GH_InstanceDescription(string name, string nickname, string description, string category, string subcategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subcategory;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public Guid InstanceGuid { get; internal set; } = Guid.NewGuid();
    }

    public interface IGH_DocumentObject : IGH_InstanceDescription, GH_ISerializable
    {
        Guid ComponentGuid { get; }
        GH_Exposure Exposure { get; }
        Bitmap Icon_24x24 { get; }
        IGH_Attributes Attributes { get; set; }
        void CreateAttributes();
        GH_Document OnPingDocument();
        void AppendAdditionalMenuItems(ToolStripDropDown menu);
        ContextMenuStrip BuildContextMenu();
        void AddedToDocument(GH_Document document);
    }

    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        bool Locked { get; set; }
        void ExpireSolution(bool recompute);
        void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
        IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
        void ClearRuntimeMessages();
    }

    /// <summary>Base of everything placed in a document.</summary>
    public abstract class GH_DocumentObject : GH_InstanceDescription, IGH_DocumentObject
    {
        protected IGH_Attributes m_attributes;
        private Bitmap m_iconCache;
        private readonly GH_SettingsServer m_valueTable = new GH_SettingsServer("ValueTable");
        private readonly List<string> m_undo = new List<string>();
        internal GH_Document m_document;

        protected GH_DocumentObject(IGH_InstanceDescription tag)
            : base(tag.Name, tag.NickName, tag.Description, tag.Category, tag.SubCategory)
        {
        }

        public event EventHandler<GH_ObjectEventType> ObjectChanged;
        public event EventHandler PreviewExpired;

        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => m_iconCache ?? (m_iconCache = Icon);
        public void DestroyIconCache() => m_iconCache = null;

        /// <summary>Created on first use when no attributes exist yet.</summary>
        public IGH_Attributes Attributes
        {
            get
            {
                if (m_attributes == null)
                {
                    CreateAttributes();
                }
                return m_attributes;
            }
            set => m_attributes = value;
        }

        public abstract void CreateAttributes();

        public virtual GH_Document OnPingDocument() => m_document;

        public virtual void AddedToDocument(GH_Document document)
        {
        }

        /// <summary>Undo records named by this object, in order (also kept by the document).</summary>
        public IReadOnlyList<string> UndoRecords => m_undo;

        public void RecordUndoEvent(string name)
        {
            m_undo.Add(name);
            OnPingDocument()?.RecordUndo(this, name);
        }

        public void OnObjectChanged(GH_ObjectEventType type) => ObjectChanged?.Invoke(this, type);

        /// <summary>
        /// The redraw argument is ignored here: this stub only raises PreviewExpired and never
        /// redraws anything, whereas Grasshopper's version can also redraw the Rhino viewports when
        /// redraw is true.
        /// </summary>
        public void ExpirePreview(bool redraw) => PreviewExpired?.Invoke(this, EventArgs.Empty);

        public GH_SettingsServer ValueTable => m_valueTable;
        public bool GetValue(string name, bool fallback) => m_valueTable.GetValue(name, fallback);
        public int GetValue(string name, int fallback) => m_valueTable.GetValue(name, fallback);
        public double GetValue(string name, double fallback) => m_valueTable.GetValue(name, fallback);
        public string GetValue(string name, string fallback) => m_valueTable.GetValue(name, fallback);
        public void SetValue(string name, bool value) => m_valueTable.SetValue(name, value);
        public void SetValue(string name, int value) => m_valueTable.SetValue(name, value);
        public void SetValue(string name, double value) => m_valueTable.SetValue(name, value);
        public void SetValue(string name, string value) => m_valueTable.SetValue(name, value);

        /// <summary>Writes the description, instance id and value table.</summary>
        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetGuid("InstanceGuid", InstanceGuid);
            writer.SetString("Name", Name ?? "");
            writer.SetString("NickName", NickName ?? "");
            writer.SetString("Description", Description ?? "");
            m_valueTable.Write(writer.CreateChunk("ValueTable"));
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            if (reader.ItemExists("InstanceGuid"))
            {
                InstanceGuid = reader.GetGuid("InstanceGuid");
            }
            string s = null;
            if (reader.TryGetString("Name", ref s)) Name = s;
            if (reader.TryGetString("NickName", ref s)) NickName = s;
            if (reader.TryGetString("Description", ref s)) Description = s;
            var table = reader.FindChunk("ValueTable");
            if (table != null)
            {
                m_valueTable.Read(table);
            }
            return true;
        }

        /// <summary>The full context menu: the object's base items, then its additional items.</summary>
        public ContextMenuStrip BuildContextMenu()
        {
            var menu = new ContextMenuStrip();
            AppendMenuItems(menu);
            return menu;
        }

        public virtual bool AppendMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, NickName, null, false);
            Menu_AppendSeparator(menu);
            AppendBaseMenuItems(menu);
            AppendAdditionalMenuItems(menu);
            return true;
        }

        /// <summary>Items every object of a kind gets before its own items.</summary>
        protected virtual void AppendBaseMenuItems(ToolStripDropDown menu)
        {
        }

        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
        }

        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text) => Menu_AppendItem(menu, text, null, null, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click) => Menu_AppendItem(menu, text, click, null, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, bool enabled) => Menu_AppendItem(menu, text, click, null, enabled, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, bool enabled, bool @checked) => Menu_AppendItem(menu, text, click, null, enabled, @checked);

        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, Image icon, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text, icon) { Enabled = enabled, Checked = @checked };
            if (click != null)
            {
                item.Click += click;
            }
            menu.Items.Add(item);
            return item;
        }

        public static ToolStripSeparator Menu_AppendSeparator(ToolStripDropDown menu)
        {
            var item = new ToolStripSeparator();
            menu.Items.Add(item);
            return item;
        }

        public static GH_MenuTextBox Menu_AppendTextItem(ToolStripDropDown menu, string text, GH_MenuTextBox.KeyDownEventHandler keydown,
            GH_MenuTextBox.TextChangedEventHandler textchanged, bool enabled, int width, bool lockOnFocus)
        {
            var box = new GH_MenuTextBox(text, keydown, textchanged) { Enabled = enabled, Width = width };
            menu.Items.Add(box);
            return box;
        }

        public static GH_MenuCustomControl Menu_AppendCustomItem(ToolStripDropDown menu, Control control, GH_MenuCustomControl.KeyDownEventHandler keydown,
            bool enabled, int width)
        {
            var host = new GH_MenuCustomControl(control, keydown) { Enabled = enabled, Width = width };
            menu.Items.Add(host);
            return host;
        }

        public override string ToString() => $"{Name} ({NickName})";
    }

    /// <summary>A document object that solves: expiry, runtime messages, lock.</summary>
    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> m_messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();
        internal bool m_expired = true;

        protected GH_ActiveObject(IGH_InstanceDescription tag) : base(tag)
        {
        }

        public bool Locked { get; set; }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => m_messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => m_messages.Where(m => m.Key == level).Select(m => m.Value).ToList();
        public void ClearRuntimeMessages() => m_messages.Clear();

        /// <summary>Expires this object and everything downstream; with recompute the document (or this object alone) solves right away.</summary>
        public virtual void ExpireSolution(bool recompute)
        {
            ExpireDownStream(new HashSet<IGH_ActiveObject>());
            if (!recompute)
            {
                return;
            }
            var doc = OnPingDocument();
            if (doc != null)
            {
                doc.NewSolution(false);
            }
            else
            {
                SolveAlone();
            }
        }

        /// <summary>Marks this object expired, clears its results and passes the expiry on to its recipients.</summary>
        internal virtual void ExpireDownStream(HashSet<IGH_ActiveObject> done)
        {
            if (!done.Add(this))
            {
                return;
            }
            m_expired = true;
            ClearData();
            foreach (var next in DownStream())
            {
                (next as GH_ActiveObject)?.ExpireDownStream(done);
            }
        }

        internal virtual IEnumerable<IGH_ActiveObject> DownStream() => Enumerable.Empty<IGH_ActiveObject>();
        internal virtual IEnumerable<IGH_ActiveObject> UpStream() => Enumerable.Empty<IGH_ActiveObject>();
        internal abstract void ClearData();
        internal abstract void ComputeData();

        /// <summary>Solves a document-less object: its expired sources first, then itself.</summary>
        internal void SolveAlone()
        {
            foreach (var up in UpStream().OfType<GH_ActiveObject>().Where(o => o.m_expired && o.OnPingDocument() == null))
            {
                up.SolveAlone();
            }
            if (m_expired)
            {
                m_expired = false;
                ComputeData();
            }
        }
    }
}
