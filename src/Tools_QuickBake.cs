/*
 * Bakes Grasshopper geometry into Rhino with optional attributes and grouping, using a mode chosen
 * from the context menu. The mode index is stored under "mode", and BeforeSolveInstance resolves
 * it to a modes entry, resets per-solution state and picks how group names are built. When
 * Activate is set, each SolveInstance iteration pairs every geometry with an attribute and a group
 * name in a Cherry, queues it in CheryBox, and outputs placeholder GH_Guid values. Backeron then
 * deletes superseded objects, bakes the queue, fills those GH_Guid values and creates or extends
 * named groups.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

using LegoPod.Kernel;
using LegoPod.Params;
using LegoPod.Template_Components;

using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace LegoPod
{
    public class Tools_QuickBake : GH_Component_Baker
    {
        enum GroupingMode { Nan, Replace, Lable, Branch, All, Order, Trail }
        class GroupingTheoreom
        {
            public GroupingMode mode;
            public string menu;
            public string Message;
            public string desc;
            public GroupingTheoreom(GroupingMode mode, string menu, string message, string desc)
            {
                this.mode = mode;
                this.menu = menu;
                Message = message;
                this.desc = desc;
            }
        };
        /// <summary>
        /// A list position is both the stored mode value and the menu order, so reordering entries
        /// changes which mode a stored index selects.
        /// </summary>
        static readonly List<GroupingTheoreom> modes = new List<GroupingTheoreom>()
            {
                new GroupingTheoreom(GroupingMode.Nan,     "No Group",          "",              ""),
                new GroupingTheoreom(GroupingMode.Replace, "Replace Previous",  "Replace",       "This mode replace the previous baked object with new the new ones"),
                new GroupingTheoreom(GroupingMode.Branch,  "Group Each Branch",  "[Branch]",      "Groups all baked objects within a same branch" ),
                new GroupingTheoreom(GroupingMode.Lable,   "Group By Lable",     "[Lable]",       "Groups all baked objects based on the lable defined by attribute"),
                new GroupingTheoreom(GroupingMode.Trail,   "Group Tracking",     "[Tracking]",    "Groups a trailed sequence (History) of each object in consecutive baking"),
                new GroupingTheoreom(GroupingMode.Order,   "Group By Order",     "[Order]",       "Groups object by their their item index whithin their branch"),
                new GroupingTheoreom(GroupingMode.All,     "Group All",          "[All]",         "Group all backed object together"),

            };
        GroupingTheoreom G_State;
        /// <summary>
        /// Declared but never read.
        /// </summary>
        List<int> gseq = new List<int>();
        /// <summary>
        /// Ids from the last Replace-mode bake; Backeron clears the list in the other modes.
        /// </summary>
        List<Guid> guids = new List<Guid>();
        string UniquePrefix;
        /// <summary>
        /// A random hex value drawn per solution so that group names from different solutions
        /// differ, e.g. "1f3a" plus branch 10 gives "1f3aa".
        /// </summary>
        string ExpirePrefix = "";
        string GroupingName;
        /// <summary>
        /// The user-string key read from attributes; objects already in the document that carry the
        /// same value are deleted before baking.
        /// </summary>
        static string _HB_Lable = "_BakeTag_h";
        Random rnd = new Random();

        GH_Attribute DefautAttribute;
        Action<int, string> CorfirmGroup;
        List<Guid> forDeleteGuids = new List<Guid>();

        List<Cherry> CheryBox = new List<Cherry>();
        public Tools_QuickBake() :
            base ("Quick Baker", "QB", "Bakes the given geometries with attribute and grouping features", "Bake!", Kernel.Cats.Odds)
        {
            // The hash of the instance id in hex stays fixed for this component, so Trail group
            // names repeat across bakes and keep collecting into the same groups.
            UniquePrefix = InstanceGuid.GetHashCode().ToString("x");
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Bake;
        public override Guid ComponentGuid => new Guid("{6BEC70A6-9AF2-4D17-B712-C9D41C02BB70}");
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            int mode = GetValue("mode", 0);
            for (int i = 0; i < modes.Count; i++)
            {
                // The checked item is the one whose list position equals the stored index.
                Menu_AppendItem(menu, modes[i].menu, Menu_Clicked, true, mode == i );
            }

        }
        private void Menu_Clicked(object sender, EventArgs e)
        {
            RecordUndoEvent("change mode");
            // ToolStripItem.ToString returns the item text, so the clicked text is matched back to
            // its list position.
            SetValue("mode", modes.FindIndex(i => i.menu == sender.ToString()));
            ExpireSolution(true);
        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            //(-    Bake Geometry: Prepares the clean geometry for alternative baking methods.    -)
            pManager.AddGeometryParameter("Geometry", "G", "Geometry to bake", GH_ParamAccess.list);


            //(-    Adding A section for attribute features     -)
            var param = new Param_Attribute();
            pManager.AddParameter(param, "Attribute", "A", param.Description, GH_ParamAccess.list);
            pManager[1].Optional = true; //(-    Preventing null input    -)
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Guid(), "GUID", "G", "ID of baked geometry", GH_ParamAccess.list);
        }
        protected override void BeforeSolveInstance()
        {
            var ModeIndex = GetValue("mode", 0);
            G_State = modes[ModeIndex];

            if (G_State.mode == GroupingMode.Replace)
            {
                // for deleting the geometry from the doc when they gets replaced in the solution 
                forDeleteGuids = guids;
            }
            Message = G_State.Message;

            DefautAttribute = new GH_Attribute();
            CheryBox.Clear();
            // Each solution gets a new prefix, so Order, Lable, Branch and All groups start fresh
            // every solution.
            ExpirePrefix = rnd.Next().ToString("x");
            GroupingName = "";
            // Trail names use the stable UniquePrefix plus the item index, Order uses the
            // per-solution prefix plus the index, and Lable uses that prefix plus the attribute
            // label. The other modes keep the name set in SolveInstance.
            CorfirmGroup = G_State.mode switch
            {
                GroupingMode.Trail => (i, l) => GroupingName = UniquePrefix + i.ToString("x"),
                GroupingMode.Order => (i, l) => GroupingName = ExpirePrefix + i.ToString("x"),
                GroupingMode.Lable => (i, l) => GroupingName = ExpirePrefix + l,
                _ => (i, l) => { },
            };
            
        }
        public override void OnDoubleClick()
        {
            // Stores the current mode's index, as the menu does.
            SetValue("mode", modes.IndexOf(G_State));
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            
            GroupingName = "";

            List<GH_ObjectWrapper> objects = new List<GH_ObjectWrapper>();
            DA.GetDataList(0, objects);


            if (G_State.mode == GroupingMode.Trail)
            {
                GroupingName = UniquePrefix + DA.Iteration.ToString("x");
            }

            if (Activate)
            {
                //(-    Grab all inputs    -)
                List<GH_Attribute> data = new List<GH_Attribute>();
                // Short attribute lists are padded with their last item, so three geometries with
                // one attribute all bake with it. Extra attributes are ignored, and an empty list
                // falls back to DefautAttribute.
                bool Accepted = DA.GetDataList(1, data);


                //(-    prepares data when attribute are involved    -)
                if (data.Count > 0)
                {
                    // check if there any attribute is missing
                    while (data.Count < objects.Count)
                        data.Add(data.Last());
                } else
                {
                    Accepted = false;
                }

 
                // make grouping prefix

                GroupingName = G_State.mode switch
                {
                    GroupingMode.Branch => ExpirePrefix + DA.Iteration.ToString("x"),
                    GroupingMode.All => ExpirePrefix,
                    _ => ""
                };

                // IDS holds the same GH_Guid objects as the queued Cherry items, so the output is
                // filled in once Backeron bakes them.
                List<GH_Guid> IDS = new List<GH_Guid>();

                // Branch names use the prefix plus the iteration in hex, and All uses the bare
                // prefix; CorfirmGroup then overrides the name per item for Trail, Order and
                // Lable.
                for (int i = 0; i < objects.Count; i++)
                {
                    var obj = objects[i];
                    var att = Accepted ? data[i] : DefautAttribute;

                    CorfirmGroup(i, att?.Lable);
                    Cherry baker = new Cherry(obj, att, GroupingName);
                    CheryBox.Add(baker);
                    IDS.Add(baker.ID);
                }

                //outputs
                DA.SetDataList(0, IDS);
            }

        }

        protected override void Backeron(RhinoDoc doc)
        {
            if (!CheryBox.Any())
                return;

            // In Replace mode only, this removes the objects baked by the previous solution; a
            // bake in another mode keeps them, so a later Replace bake does not delete them.
            if (G_State.mode == GroupingMode.Replace && forDeleteGuids.Any())
                doc.Objects.Delete(forDeleteGuids, true);
            else if (G_State.mode != GroupingMode.Replace)
                guids.Clear();
            

            // For each distinct tag value among the queued attributes, every document object
            // carrying that value is deleted, so baking again with the same tag replaces the
            // earlier result.
            var lables = CheryBox.Select(i => i.CherryAtt?.GetUserString(_HB_Lable)).Where(i => i != null).Distinct().ToList();
            foreach (var lable in lables)
            {

                doc.Objects.Delete(doc.Objects.FindByUserString(_HB_Lable, lable, true).Select(i => i.Id), true);
            }

            switch (G_State.mode)
            {
                case GroupingMode.Nan: CheryBox.ForEach(i => i.Bake(doc)); break;
                // Only Replace keeps the new ids, so the next Replace bake can delete them.
                case GroupingMode.Replace: guids = CheryBox.Select(i => i.Bake(doc)).ToList(); break;
                default:
                    foreach (var x in CheryBox.GroupBy(i => i.GroupName))
                    {
                        // ids is lazy: the items bake when Groups.Add or AddToGroup enumerates it,
                        // so enumerating it twice would bake twice.
                        var ids = x.Select(i => i.Bake(doc));
                        // An existing group with the same name is extended, which is how Trail
                        // groups grow over consecutive bakes.
                        var group = doc.Groups.FindName(x.Key);
                        if (group == null)
                            doc.Groups.Add(x.Key, ids);
                        else
                            doc.Groups.AddToGroup(
                                group.Index,
                                ids
                            );
                    }
                    break;
            }
        }
        class Cherry
        {
            public string GroupName;
            public GH_ObjectWrapper Obj;
            public GH_Attribute CherryAtt;
            public Cherry(GH_ObjectWrapper obj, GH_Attribute cherryAtt, string groupName)
            {
                Obj = obj;
                CherryAtt = cherryAtt;
                GroupName = groupName;
                ID = new GH_Guid();
            }
            public GH_Guid ID { get; }
            /// <summary>
            /// BakeGeometry writes the new object's id into id, which then fills the GH_Guid
            /// already handed out as output.
            /// </summary>
            public Guid Bake(RhinoDoc doc)
            {
                Guid id = new Guid(); // make sure that guid is empty
                Obj.BakeGeometry(doc, CherryAtt.Value, ref id);
                ID.Value = id;
                return id;
            }
        }
        /// <summary>
        /// An empty box keeps this component out of the viewport bounds.
        /// </summary>
        public override BoundingBox ClippingBox => BoundingBox.Empty;

        /// <summary>
        /// Returns the index of the named layer, adding a new layer with that name when none is
        /// found.
        /// </summary>
        public static int GetLayerindex(string layerName, RhinoDoc d)
        {
            var x = d.Layers.FindName(layerName);
            return (x == null) ? d.Layers.Add(new Layer() { Name = layerName }) : x.Index;
        }

    }
}
