// Stand-in for Grasshopper.dll: the value list object, and the assembly info, priority and component server.
// Written from LegoPod's calls; not Grasshopper's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Special
{
    public enum GH_ValueListMode { CheckList, DropDown, Sequence, Cycle }

    /// <summary>One entry of a value list: a name shown, and an expression giving its value.</summary>
    public class GH_ValueListItem
    {
        public GH_ValueListItem(string name, string expression)
        {
            Name = name;
            Expression = expression;
        }

        public string Name { get; set; }
        public string Expression { get; set; }
        public bool Selected { get; set; }

        /// <summary>The expression evaluated: "quoted" → text, true/false → boolean, digits → integer or number.</summary>
        public IGH_Goo Value => GH_Convert.ToGoo(GH_LiteralParser.Evaluate(Expression));
    }

    /// <summary>A source offering preset values; it outputs the selected items (the first one when none is selected, except in check lists).</summary>
    public class GH_ValueList : GH_Param<IGH_Goo>
    {
        public GH_ValueList()
            : base(new GH_InstanceDescription("Value List", "List", "Provides a list of preset values to choose from", "Params", "Input"))
        {
        }

        public override Guid ComponentGuid => new Guid("8c0b3b5e-64a6-4a3c-9d2e-61f0a9b2c4d7");
        public List<GH_ValueListItem> ListItems { get; } = new List<GH_ValueListItem>();
        public GH_ValueListMode ListMode { get; set; } = GH_ValueListMode.DropDown;
        public List<GH_ValueListItem> SelectedItems => ListItems.Where(i => i.Selected).ToList();

        /// <summary>Selects this item only; call ExpireSolution(true) to pass the change on.</summary>
        public void SelectItem(int index)
        {
            for (int i = 0; i < ListItems.Count; i++)
            {
                ListItems[i].Selected = i == index;
            }
        }

        /// <summary>Flips one item's selection (check lists).</summary>
        public void ToggleItem(int index) => ListItems[index].Selected = !ListItems[index].Selected;

        protected override void CollectVolatileData_Custom()
        {
            var chosen = SelectedItems;
            if (chosen.Count == 0 && ListMode != GH_ValueListMode.CheckList && ListItems.Count > 0)
            {
                chosen.Add(ListItems[0]);
            }
            m_data.AppendRange(chosen.Select(i => i.Value));
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            foreach (GH_ValueListMode mode in Enum.GetValues(typeof(GH_ValueListMode)))
            {
                Menu_AppendItem(menu, mode.ToString(), (s, e) => { RecordUndoEvent("List mode"); ListMode = mode; ExpireSolution(true); }, true, ListMode == mode);
            }
            Menu_AppendSeparator(menu);
            for (int i = 0; i < ListItems.Count; i++)
            {
                int index = i;
                Menu_AppendItem(menu, ListItems[i].Name, (s, e) =>
                {
                    RecordUndoEvent("Select item");
                    if (ListMode == GH_ValueListMode.CheckList)
                    {
                        ToggleItem(index);
                    }
                    else
                    {
                        SelectItem(index);
                    }
                    ExpireSolution(true);
                }, true, ListItems[i].Selected);
            }
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetInt32("ListMode", (int)ListMode);
            for (int i = 0; i < ListItems.Count; i++)
            {
                var c = writer.CreateChunk("ListItem", i);
                c.SetString("Name", ListItems[i].Name);
                c.SetString("Expression", ListItems[i].Expression);
                c.SetBoolean("Selected", ListItems[i].Selected);
            }
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            int mode = 0;
            if (reader.TryGetInt32("ListMode", ref mode))
            {
                ListMode = (GH_ValueListMode)mode;
            }
            ListItems.Clear();
            foreach (var c in reader.Chunks.Where(c => c.Name == "ListItem"))
            {
                ListItems.Add(new GH_ValueListItem(c.GetString("Name"), c.GetString("Expression")) { Selected = c.GetBoolean("Selected") });
            }
            return base.Read(reader);
        }
    }
}

namespace Grasshopper.Kernel
{
    /// <summary>What a plug-in assembly says about itself; by default read from the assembly.</summary>
    public abstract class GH_AssemblyInfo
    {
        private AssemblyName AssemblyName => GetType().Assembly.GetName();
        public virtual string Name => AssemblyName.Name;
        public virtual string Version => AssemblyName.Version.ToString();
        public virtual string Description => "";
        public virtual Bitmap Icon => null;
        public virtual Bitmap AssemblyIcon => Icon;
        public virtual Guid Id => GetType().GUID;
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
    }

    /// <summary>Code a plug-in runs when it is loaded, before its components are made.</summary>
    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }
}

namespace Grasshopper.Instances
{
    /// <summary>The registry of component categories: category icons given by plug-ins.</summary>
    public static class ComponentServer
    {
        private static readonly Dictionary<string, Bitmap> s_icons = new Dictionary<string, Bitmap>();

        public static void AddCategoryIcon(string category, Bitmap icon) => s_icons[category] = icon;

        public static Bitmap GetCategoryIcon(string category) => s_icons.TryGetValue(category, out var icon) ? icon : null;
    }
}
