/*
 * Base for components that use AttReset attributes and leave OnDoubleClick for subclasses to
 * implement; the description gains a note about double-click resetting. AddValuList builds a
 * GH_ValueList from names and values, places it left of the component beside one input, adds it to
 * the document and wires it in. It does this only while that input has no sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;

using LegoPod.Attributes;

namespace LegoPod.Template_Components
{
    public abstract class GH_Component_With_Reset : LegoPod_Component
    {
        public GH_Component_With_Reset(string name, string nickname, string des, Kernel.Cats c)
            : base(name, nickname, des + "\n(+ double-click-resetting capability)", c)
        { }

        public override void CreateAttributes()
        {
            m_attributes = new AttReset(this);
        }

        public abstract void OnDoubleClick();

        protected GH_ValueList AddValuList(int index, IEnumerable<string> names)
        {
            // Each name also serves as its own value in double quotes, so the item Layer yields
            // the text expression "Layer".
            var values = from i in names select "\"" + i + "\"";
            return AddValuList(index, names, values);
        }

        protected GH_ValueList AddValuList(int index, IEnumerable<string> names, IEnumerable<string> values)
        {
            // A null return means the input was already wired, and the existing link is left as it
            // is.
            if (Params.Input[index].Sources.Count > 0) return null;

            var obj = new GH_ValueList();
            obj.CreateAttributes();
            var sourceCount = Params.Input[index].SourceCount;
            obj.Attributes.Pivot = new PointF(Attributes.DocObject.Attributes.Bounds.Left - obj.Attributes.Bounds.Width - 30, Params.Input[index].Attributes.Bounds.Y + sourceCount * 30);
            obj.ListItems.Clear();
            for (int i = 0; i < names.Count(); i++)
            {
                obj.ListItems.Add(new GH_ValueListItem((names.ElementAt(i)), (values.ElementAt(i))));
            }
            OnPingDocument().AddObject(obj, false, Int32.MaxValue);
            Params.Input[index].AddSource(obj);
            return obj;
        }
    }
}
