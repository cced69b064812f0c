/*
 * Grasshopper parameter for text and text-dot objects with two options, Compute Formula and Rough
 * UTF, offered only on parameters that are not inputs. Each property setter mirrors its option's
 * field into the value table under CF or RA, and Read restores the fields from there. After data
 * is collected, the tree is duplicated and each item receives the current option values through
 * SetComputing and SetRough. Picked objects that are neither text nor text dots become null
 * entries, which baking and the option pass skip.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Getters;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using LegoPod.Properties;
using Rhino;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;

namespace LegoPod.Params
{
    public class Param_Text : LegoGeometricParam<GH_Text>
    {
        private bool _computing;
        private bool _rough;

        public Param_Text() : base("Text-Object (Text or TextDot)") { }

        public override Guid ComponentGuid => Guid.Parse("{5AD33B3B-33E6-4281-8D6E-103A0D4E10FA}");

        protected override Bitmap Icon => Resources.TextParam;

        public bool Computing
        {
            get => _computing;
            // The assignment inside the call updates the field first and then passes the new value
            // on to the table.
            set => SetValue("CF", _computing = value);
        }

        public bool Rough
        {
            get => _rough;
            set => SetValue("RA", _rough = value);
        }

        public override void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            // An item that is no text (a null entry) is left out.
            m_data.FlattenData().ForEach(i => {
                if (i == null) return;
                Guid id;
                i.BakeGeometry(doc, GH_Attribute.BaseAtt, out id);
                obj_ids.Add(id);
            });
        }

        public override void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            m_data.FlattenData().ForEach(i => {
                if (i == null) return;
                Guid id;
                i.BakeGeometry(doc, att, out id);
                obj_ids.Add(id);
            });
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_Text value)
        {
            RhinoGet.GetOneObject("Select a Text object:", true, ObjectType.Annotation | ObjectType.TextDot, out var objRef);
            // A cancelled pick leaves objRef null.
            if (objRef == null) return GH_GetterResult.cancel;
            switch (objRef.Object()) {
                case TextObject t:
                    value = new GH_Text(t);
                    return GH_GetterResult.success;
                case TextDotObject t:
                    value = new GH_Text(t);
                    return GH_GetterResult.success;
                default:
                    // Any other annotation object cancels the pick.
                    return GH_GetterResult.cancel;
            }
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_Text> values)
        {
            RhinoGet.GetMultipleObjects("Select some RhinoBlock objects", true, ObjectType.Annotation | ObjectType.TextDot, out var objRefs);
            if (objRefs == null) return GH_GetterResult.cancel;
            // Objects of another type map to null, so the list keeps one entry per picked object.
            values = objRefs.Select(i => {
                switch (i.Object()) {
                    case TextObject t: return new GH_Text(t);
                    case TextDotObject t: return new GH_Text(t);
                    default: return null;
                }
            }).ToList();
            return GH_GetterResult.success;
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            // Parameters of input kind show only the base menu.
            if (Kind == GH_ParamKind.input) return;
            GH_DocumentObject.Menu_AppendSeparator(menu);
            GH_DocumentObject.Menu_AppendItem(menu, "Compute Formula", handler, true, Computing);
            GH_DocumentObject.Menu_AppendItem(menu, "Rough UTF", handler, true, Rough);
        }

        private void handler(object sender, EventArgs e)
        {
            RecordUndoEvent("Change Menu");
            // Dispatch is on the first letter of the item text: "Compute Formula" starts with C
            // and "Rough UTF" does not.
            if (sender.ToString()[0] == 'C')
            {
                Computing = !Computing;
            }
            else
            {
                Rough = !Rough;
            }
            // A full expire reruns collection, so OnVolatileDataCollected applies the new flag.
            ExpireSolution(true);
        }

        protected override void OnVolatileDataCollected()
        {
            base.OnVolatileDataCollected();
            // The data is duplicated before the items are changed, so the items coming from
            // upstream are not modified, whether the options are on or off.
            m_data = m_data.Duplicate();

            // Both flags are pushed on every collection, so turning an option off also resets the
            // items.
            m_data.FlattenData().ForEach(i => i?.SetComputing(_computing));
            m_data.FlattenData().ForEach(i => i?.SetRough(_rough));
        }

        public override bool Read(GH_IReader reader)
        {
            // The fields are restored once base.Read has restored the value table; the property
            // setters are not used here, so nothing is written back.
            var read = base.Read(reader);
            _computing = GetValue("CF", false);
            _rough = GetValue("RA", false);
            return read;
        }
    }
}
