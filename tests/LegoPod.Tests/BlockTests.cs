/*
 * Tests for the components that define, link, list, explode, rename, replace, insert and inspect
 * block definitions and instances, and for the block definition and instance parameters. Most
 * tests start from Furnished, which adds Chair and Table, and Nest, which stacks them into Pair
 * and Room, then place a component, feed inputs by index and solve. The components that change the
 * Rhino document (define, xref, list refresh, instance scan, rename, replace, metadata) act only
 * on Host.PressButton; a plain solve outputs cached or empty results. Placements are checked by
 * mapping definition points through the resulting transforms with AssertNear.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using LegoPod.Blocks;
using LegoPod.Params;
using LegoPod.Tools;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace LegoPod.Tests
{
    public class BlockTests
    {
        /// <summary>
        /// The file sits under Data next to the test binaries. The xref and statistics tests rely
        /// on its content: five objects, four of them instances (three Chair, one Table),
        /// definitions Chair, Table and Unused, spanning (0,0,0)-(11,11,1).
        /// </summary>
        static string File3dm => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "blocks.3dm");

        static LineCurve L(double x0, double y0, double z0, double x1, double y1, double z1) => new LineCurve(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1));

        /// <summary>A new Rhino document with Chair (two lines) and Table (a point and a closed 2×2 square).</summary>
        static RhinoDoc Furnished()
        {
            var d = Host.NewRhino();
            d.InstanceDefinitions.Add("Chair", "", Point3d.Origin, new GeometryBase[] { L(0, 0, 0, 1, 0, 0), L(0, 0, 0, 0, 0, 1) });
            var square = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(2, 0, 0), new Point3d(2, 2, 0), new Point3d(0, 2, 0), new Point3d(0, 0, 0) });
            d.InstanceDefinitions.Add("Table", "", Point3d.Origin, new GeometryBase[] { new Point(new Point3d(1, 1, 0)), square });
            return d;
        }

        static Guid Id(RhinoDoc d, string name) => d.InstanceDefinitions.Find(name).Id;
        static InstanceReferenceGeometry Ref(RhinoDoc d, string name, Transform x) => new InstanceReferenceGeometry(Id(d, name), x);
        /// <summary>
        /// Adds an instance by definition index with null attributes and returns its object id.
        /// </summary>
        static Guid Put(RhinoDoc d, string name, Transform x) => d.Objects.AddInstanceObject(d.InstanceDefinitions.Find(name).Index, x, null);
        static InstanceObject[] Instances(RhinoDoc d) => d.Objects.FindByObjectType(ObjectType.InstanceReference).Cast<InstanceObject>().ToArray();
        /// <summary>
        /// Only valid for objects whose geometry is a curve.
        /// </summary>
        static Point3d Start(RhinoObject o) => ((Curve)o.Geometry).PointAtStart;

        /// <summary>A nested set: Room holds a Chair at (1,0,0) and a Pair at (0,10,0); Pair holds a Chair at (0,0,5) and a Table.</summary>
        static void Nest(RhinoDoc d)
        {
            // Pair must be added before Room, since Room's reference looks up Pair's id.
            d.InstanceDefinitions.Add("Pair", "", Point3d.Origin, new GeometryBase[] { Ref(d, "Chair", Transform.Translation(0, 0, 5)), Ref(d, "Table", Transform.Identity) });
            d.InstanceDefinitions.Add("Room", "", Point3d.Origin, new GeometryBase[] { Ref(d, "Chair", Transform.Translation(1, 0, 0)), Ref(d, "Pair", Transform.Translation(0, 10, 0)) });
        }

        /// <summary>
        /// Points within 1e-9 count as equal, which absorbs rounding from rotations.
        /// </summary>
        static void AssertNear(Point3d expected, Point3d actual) => Assert.True(expected.DistanceTo(actual) < 1e-9, $"expected {expected}, got {actual}");

        [Fact]
        public void DefineBlockAddsThenModifiesTheDefinitionMappedFromRefPlaneAndReplaysItsCache()
        {
            var d = Host.NewRhino();
            var c = new def_BlockInstanceDefine();
            var doc = Host.Place(c);
            c.Feed(0, L(5, 0, 0, 6, 0, 0), L(5, 0, 0, 5, 1, 0));
            c.Feed(1, new GH_Attribute("leg"));
            // The name is trimmed, so the definition is found as "Stool".
            c.Feed(2, " Stool ");
            var plane = Plane.WorldXY;
            plane.Origin = new Point3d(5, 0, 0);
            // The plane's origin (5,0,0) becomes the definition origin, so the curve start (5,0,0)
            // is stored at the world origin.
            c.Feed(3, plane);
            Host.PressButton(c);

            var def = d.InstanceDefinitions.Find("Stool");
            Assert.Equal(new[] { "Stool" }, c.OutText(0));
            Assert.Equal(2, def.ObjectCount);
            AssertNear(Point3d.Origin, Start(def.Object(0)));
            Assert.All(def.GetObjects(), o => Assert.Equal("leg", o.Attributes.Name));

            // A second press with the same name modifies the existing definition, so one
            // definition with one object remains and the end (5,0,3) maps to (0,0,3).
            c.Feed(0, L(5, 0, 0, 5, 0, 3));
            // Attributes are cleared for the second press.
            c.Feed(1);
            Host.PressButton(c);
            def = d.InstanceDefinitions.Find("Stool");
            Assert.Single(d.InstanceDefinitions);
            Assert.Equal(1, def.ObjectCount);
            AssertNear(new Point3d(0, 0, 3), ((Curve)def.Object(0).Geometry).PointAtEnd);

            // Not pressed: the cached definition is output again and nothing is defined.
            c.Feed(2, "Other");
            doc.NewSolution(true);
            Assert.Equal(new[] { "Stool" }, c.OutText(0));
            Assert.Null(d.InstanceDefinitions.Find("Other"));
        }

        [Fact]
        public void XrefBlockLinksFilesByNameAndSwitchesModeThroughTheMenuAndBlockManager()
        {
            var d = Host.NewRhino();
            var c = new DefBlockXref();
            Host.Place(c);
            c.Feed(0, File3dm);
            // RhinoApp.Scripts records run scripts; clearing it leaves only what this press runs.
            RhinoApp.Scripts.Clear();
            Host.PressButton(c);

            var def = d.InstanceDefinitions.Find("blocks");
            Assert.Equal(new[] { "blocks" }, c.OutText(0));
            Assert.Equal(File3dm, def.SourceArchive);
            Assert.Equal(5, def.ObjectCount);
            Assert.Equal(4, def.GetObjects().Count(o => o is InstanceObject));
            // The file's definitions come along, so its instances find theirs.
            Assert.Equal(new[] { "Chair", "Chair", "Chair", "Table" }, def.GetObjects().OfType<InstanceObject>().Select(o => o.InstanceDefinition.Name).OrderBy(n => n));
            Assert.Equal("Link", c.Message);
            // The press runs one Block Manager script naming the new definition.
            Assert.Equal(new[] { "-Blockmanager  _P \"blocks\" _P I _enter  _enter" }, RhinoApp.Scripts);

            // The Define toggle and a name; the menu's Embed matches the embedded definition: no script.
            c.Feed(1, "Lounge");
            c.Feed(2, true);
            RhinoApp.Scripts.Clear();
            Host.ClickMenu(c, "Embed");
            Assert.Equal("Embed", c.Message);
            Assert.NotNull(d.InstanceDefinitions.Find("Lounge"));
            Assert.Equal(new[] { "Lounge" }, c.OutText(0));
            Assert.Empty(RhinoApp.Scripts);

            Host.ClickMenu(c, "Embed and Link");
            Assert.Equal("Embed and Link", c.Message);
            Assert.Equal(new[] { "-Blockmanager  _P \"Lounge\" _P L _enter  _enter" }, RhinoApp.Scripts);
            // The chosen mode is also shown as the checked menu item.
            Assert.True(c.BuildContextMenu().Items.OfType<System.Windows.Forms.ToolStripMenuItem>().Single(i => i.Text == "Embed and Link").Checked);
        }

        [Fact]
        public void XrefBlockWiredIntoInsertByBoxFitsTheLinkedFilesBox()
        {
            var d = Host.NewRhino();
            var c = new DefBlockXref();
            var box = new InsertBlockRefBox();
            Host.Place(c, box);
            box.Params.Input[0].AddSource(c.Params.Output[0]);
            // The file spans (0,0,0)-(11,11,1): twice its size.
            box.Feed(2, new Box(new BoundingBox(Point3d.Origin, new Point3d(22, 22, 2))));
            c.Feed(0, File3dm);
            Host.PressButton(c);
            AssertNear(new Point3d(22, 22, 2), ((InstanceObject)d.Objects.FindId(Bake(box))).InstanceXform * new Point3d(11, 11, 1));
        }

        [Fact]
        public void BlockListRefreshesOnTheButtonAndFiltersByPattern()
        {
            var d = Furnished();
            var c = new Block_DefinitionList();
            var doc = Host.Place(c);
            Host.PressButton(c);
            // The press reads the definition names in table order.
            Assert.Equal(new[] { "Chair", "Table" }, c.OutText(0));

            d.InstanceDefinitions.Add("Cabinet", "", Point3d.Origin, new GeometryBase[] { new Point(Point3d.Origin) });
            // The pattern "^c" filters the list cached at the last press, so Cabinet, added
            // afterwards, is not yet in it; matching ignores case, since "Chair" passes.
            c.Feed(0, "^c");
            doc.NewSolution(true);
            Assert.Equal(new[] { "Chair" }, c.OutText(0));
            // Pressing rescans and Cabinet appears.
            Host.PressButton(c);
            Assert.Equal(new[] { "Chair", "Cabinet" }, c.OutText(0));
        }

        [Fact]
        public void BlockExplodeGivesTheObjectsAttributesIdBoxAndInstances()
        {
            var d = Furnished();
            Nest(d);
            var placed = Put(d, "Pair", Transform.Translation(4, 0, 0));
            Put(d, "Room", Transform.Identity);
            var c = new Block_DefinitionDecompose();
            var doc = Host.Place(c);
            c.Feed(0, "Pair");
            doc.Solve();

            var objects = c.Out(0);
            // Pair holds only two nested references, so both objects come out as block instances
            // and no attributes are output.
            Assert.Equal(2, objects.Count);
            Assert.All(objects, o => Assert.IsType<GH_Block_Instance>(o));
            Assert.Empty(c.Out(1));
            Assert.Equal(Id(d, "Pair"), ((GH_Guid)c.Out(2)[0]).Value);
            // Output 4 gives the document's own instances of the definition: the Pair placed at
            // (4,0,0), not the one nested in Room.
            Assert.Equal(placed, ((GH_Block_Instance)c.Out(4).Single()).ReferenceID);

            c.Feed(0, "Table");
            doc.NewSolution(true);
            Assert.Equal(new[] { typeof(GH_Point), typeof(GH_Curve) }, c.Out(0).Select(o => o.GetType()));
            Assert.Equal(2, c.Out(1).Count);
            var box = ((GH_Box)c.Out(3)[0]).Value.BoundingBox;
            // The box spans the point and the 2×2 square, so its max is (2,2,0).
            AssertNear(new Point3d(2, 2, 0), box.Max);
            Assert.Empty(c.Out(4));

            // Texts and dots inside a definition come out as texts.
            d.InstanceDefinitions.Add("Sign", "", Point3d.Origin, new GeometryBase[] { new TextDot("EXIT", Point3d.Origin) });
            c.Feed(0, "Sign");
            doc.NewSolution(true);
            // A text dot comes out as text prefixed with "▪ ".
            Assert.Equal("▪ EXIT", c.OutText(0).Single());

            // Two definitions in one branch: each run's objects get their own branch, the ids stay on {0}.
            c.Feed(0, "Chair", "Table");
            doc.NewSolution(true);
            var objects2 = c.Params.Output[0].VolatileData;
            Assert.Equal(new[] { "{0;0}2", "{0;1}2" }, objects2.Paths.Select(p => p.ToString() + objects2.get_Branch(p).Count));
            Assert.Equal(new[] { "{0}" }, c.Params.Output[2].VolatileData.Paths.Select(p => p.ToString()));
            Assert.Equal(new[] { Id(d, "Chair"), Id(d, "Table") }, c.Out(2).Select(g => ((GH_Guid)g).Value));
        }

        [Fact]
        public void BlockExplodeMenuLeavesOutThePlainGeometryOrTheNestedInstances()
        {
            var d = Furnished();
            d.InstanceDefinitions.Add("Mixed", "", Point3d.Origin, new GeometryBase[] { L(0, 0, 0, 1, 0, 0), Ref(d, "Chair", Transform.Identity), new TextDot("A", Point3d.Origin) });
            var c = new Block_DefinitionDecompose();
            Host.Place(c);
            c.Feed(0, "Mixed");
            // The Geometry item leaves out plain geometry (the line) but keeps the text and the
            // nested instance.
            Host.ClickMenu(c, "Geometry");
            Assert.Equal(new[] { typeof(GH_Block_Instance), typeof(GH_Text) }, c.Out(0).Select(o => o.GetType()));
            Assert.Empty(c.Out(1));
            // Clicking Geometry again brings the line back; Instances then leaves out the nested
            // Chair.
            Host.ClickMenu(c, "Geometry");
            Host.ClickMenu(c, "Instances");
            Assert.Equal(new[] { typeof(GH_Curve), typeof(GH_Text) }, c.Out(0).Select(o => o.GetType()));
            Assert.Single(c.Out(1));
        }

        [Fact]
        public void BlockExplodeTakesADefinitionIdAndBoxesOnlyItsGeometry()
        {
            var d = Furnished();
            d.InstanceDefinitions.Add("Shelf", "", Point3d.Origin, new GeometryBase[] { L(5, 5, 5, 6, 7, 8) });
            var c = new Block_DefinitionDecompose();
            var doc = Host.Place(c);
            // A definition id works like a name.
            c.Feed(0, new GH_Guid(Id(d, "Shelf")));
            doc.Solve();
            Assert.Equal(Id(d, "Shelf"), ((GH_Guid)c.Out(2)[0]).Value);
            // The box bounds only the definition's line, so its min is (5,5,5) and not the origin.
            AssertNear(new Point3d(5, 5, 5), ((GH_Box)c.Out(3)[0]).Value.BoundingBox.Min);

            // A definition that is not found gives nothing; the next one is still exploded.
            c.Feed(0, "Nope", "Shelf");
            doc.NewSolution(true);
            Assert.Equal(Id(d, "Shelf"), ((GH_Guid)c.Out(2).Single()).Value);
        }

        [Fact]
        public void InstanceListScansOnTheButtonAndDoubleClickListsTheNames()
        {
            var d = Furnished();
            Put(d, "Chair", Transform.Identity);
            Put(d, "Chair", Transform.Translation(3, 0, 0));
            Put(d, "Table", Transform.Identity);
            var c = new Block_Instance_List();
            var doc = Host.Place(c);
            c.Feed(0, "Chair");
            doc.Solve();
            // A plain solve finds nothing; instances are only scanned on the press.
            Assert.Empty(c.Out(0));
            Host.PressButton(c);
            Assert.Equal(2, c.Out(0).Count);
            // Both Chair placements are found and the Table one is not.
            Assert.All(c.Out(0), i => Assert.Equal(Id(d, "Chair"), ((GH_Block_Instance)i).DEF.ID));

            // Sources and data are cleared so the double-click can wire a definition list.
            c.Params.Input[0].RemoveAllSources();
            c.Feed(0);
            Host.DoubleClick(c);
            var list = (GH_ValueList)c.Params.Input[0].Sources.Single();
            Assert.Equal(new[] { "Chair", "Table" }, list.ListItems.Select(i => i.Name));
            list.SelectItem(1);
            list.ExpireSolution(true);
            Assert.Equal(Id(d, "Table"), ((GH_Block_Instance)c.Out(0).Single()).DEF.ID);
        }

        [Fact]
        public void NestedCountCountsANestedBlockInsideAWrapper()
        {
            var d = Furnished();
            Nest(d);
            var c = new Block_Instance_NestedCount();
            var doc = Host.Place(c);
            c.Feed(0, "Room");
            c.Feed(1, "Chair");
            doc.Solve();
            // Room holds one Chair directly and one inside its Pair, giving 2.
            Assert.Equal(new[] { "2" }, c.OutText(0));
        }

        [Fact]
        public void RenameBlockRenamesOnlyWhenPressed()
        {
            var d = Furnished();
            var c = new Block_Rename();
            var doc = Host.Place(c);
            c.Feed(0, "Chair");
            c.Feed(1, "Seat");
            c.Feed(2, "A seat");
            doc.Solve();
            Assert.NotNull(d.InstanceDefinitions.Find("Chair"));
            Host.PressButton(c);
            Assert.Null(d.InstanceDefinitions.Find("Chair"));
            Assert.Equal("A seat", d.InstanceDefinitions.Find("Seat").Description);

            // An input left empty keeps the definition's name or description.
            c.Feed(0, "Seat");
            c.Feed(1, "Stool");
            c.Feed(2);
            Host.PressButton(c);
            Assert.Equal("A seat", d.InstanceDefinitions.Find("Stool").Description);
            c.Feed(0, "Stool");
            c.Feed(1);
            c.Feed(2, "Low");
            Host.PressButton(c);
            Assert.Equal("Low", d.InstanceDefinitions.Find("Stool").Description);
        }

        [Fact]
        public void ReplaceBlockPointsTheInstanceAtTheOtherDefinitionKeepingItsPlace()
        {
            var d = Furnished();
            var x = Transform.Translation(7, 0, 0);
            var id = Put(d, "Chair", x);
            var other = Put(d, "Chair", Transform.Identity);
            var c = new Block_Replace();
            var doc = Host.Place(c);
            c.Feed(0, d.Objects.FindId(id));
            c.Feed(1, "Table");
            doc.Solve();
            // Nothing changes before the press.
            Assert.Equal(Id(d, "Chair"), ((InstanceObject)d.Objects.FindId(id)).InstanceDefinition.Id);
            Host.PressButton(c);
            var replaced = (InstanceObject)d.Objects.FindId(id);
            Assert.Equal(Id(d, "Table"), replaced.InstanceDefinition.Id);
            // The instance keeps its transform, so its insertion point stays at (7,0,0); the other
            // Chair is untouched.
            AssertNear(new Point3d(7, 0, 0), replaced.InsertionPoint);
            Assert.Equal(Id(d, "Chair"), ((InstanceObject)d.Objects.FindId(other)).InstanceDefinition.Id);

            c.Params.Input[1].RemoveAllSources();
            Host.DoubleClick(c);
            Assert.Equal(new[] { "Chair", "Table" }, ((GH_ValueList)c.Params.Input[1].Sources.Single()).ListItems.Select(i => i.Name));
        }

        [Fact]
        public void InstanceDecomposeGivesDefinitionPlaneTransformBoxAndScales()
        {
            var d = Furnished();
            // The scale applies first, then the move: Table's box (0,0,0)-(2,2,0) becomes
            // (10,0,0)-(14,6,0).
            var x = Transform.Translation(10, 0, 0) * Transform.Scale(Plane.WorldXY, 2, 3, 4);
            var c = new Decompose_Instance();
            var doc = Host.Place(c);
            c.Feed(0, d.Objects.FindId(Put(d, "Table", x)));
            doc.Solve();
            Assert.Equal(new[] { "Table" }, c.OutText(0));
            AssertNear(new Point3d(10, 0, 0), ((GH_Plane)c.Out(1)[0]).Value.Origin);
            Assert.Equal(x, ((GH_Transform)c.Out(2)[0]).Value);
            var box = ((GH_Box)c.Out(3)[0]).Value.BoundingBox;
            AssertNear(new Point3d(14, 6, 0), box.Max);
            // Outputs 4 to 6 are the x, y and z scale factors.
            Assert.Equal(new[] { 2.0, 3.0, 4.0 }, new[] { 4, 5, 6 }.Select(i => ((GH_Number)c.Out(i)[0]).Value));

            // An empty instance gives nothing and one "Invalid Instance" warning.
            c.Feed(0, new GH_Block_Instance());
            doc.NewSolution(true);
            Assert.Empty(c.Out(0));
            Assert.Equal("Invalid Instance", c.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());
        }

        [Fact]
        public void DiscoverNestedBlocksGivesWorldPlanesOfEveryMatch()
        {
            var d = Furnished();
            Nest(d);
            var c = new Extract_Nested_Location();
            var doc = Host.Place(c);
            // Room turned a quarter about Z, then moved: each nested placement applies before its parent's.
            var x = Transform.Translation(100, 0, 0) * Transform.Rotation(Math.PI / 2, Point3d.Origin);
            c.Feed(0, d.Objects.FindId(Put(d, "Room", x)));
            c.Feed(1, "Chair");
            doc.Solve();
            var planes = c.Out(0).Select(p => ((GH_Plane)p).Value).ToList();
            Assert.Equal(2, planes.Count);
            AssertNear(new Point3d(100, 1, 0), planes[0].Origin);
            AssertNear(new Point3d(90, 0, 5), planes[1].Origin);
            Assert.True((planes[1].XAxis - Vector3d.YAxis).Length < 1e-9);

            // A definition that is not found leaves its item empty; the next one is still searched.
            c.Feed(1, "Nope", "Chair");
            doc.NewSolution(true);
            Assert.Equal(2, c.Out(0).Count);
        }

        [Fact]
        public void NestedWalksReachEveryDepthAndCountEachPlacement()
        {
            var d = Furnished();
            Nest(d);
            // Hall holds Room (which holds a Pair) and a Pair of its own; every Pair holds a Table.
            d.InstanceDefinitions.Add("Hall", "", Point3d.Origin, new GeometryBase[] { Ref(d, "Room", Transform.Identity), Ref(d, "Pair", Transform.Translation(0, 0, 7)) });
            var count = new Block_Instance_NestedCount();
            var find = new Extract_Nested_Location();
            var doc = Host.Place(count, find);
            count.Feed(0, "Hall");
            find.Feed(0, d.Objects.FindId(Put(d, "Hall", Transform.Identity)));
            // Chair: in Room, in Room's Pair and in Hall's Pair.
            foreach (var (name, n) in new[] { ("Table", 2), ("Pair", 2), ("Chair", 3), ("Hall", 0) })
            {
                count.Feed(1, name);
                find.Feed(1, name);
                doc.NewSolution(true);
                Assert.Equal(new[] { n.ToString() }, count.OutText(0));
                Assert.Equal(n, find.Out(0).Count);
            }
        }

        [Fact]
        public void BoxFormFitsTheDefinitionBoxOntoATurnedBoxAlongItsAxes()
        {
            var d = Furnished();
            d.InstanceDefinitions.Add("Crate", "", Point3d.Origin, new GeometryBase[] { L(0, 0, 0, 2, 1, 1) });
            // The target box runs 6 along world Y, 4 along world -X and 3 up, from (10,0,0).
            var plane = new Plane(new Point3d(10, 0, 0), Vector3d.YAxis, -Vector3d.XAxis);
            // Crate's box (0,0,0)-(2,1,1) is stretched 3, 4 and 3 times along the target plane's
            // axes. X follows world Y, so (2,0,0) goes to (10,6,0); Y follows world -X, so (0,1,0)
            // goes to (6,0,0).
            var x = new BlockDefGoo("Crate").boxform(new Box(plane, new Interval(0, 6), new Interval(0, 4), new Interval(0, 3)));
            AssertNear(new Point3d(10, 0, 0), x * Point3d.Origin);
            AssertNear(new Point3d(10, 6, 0), x * new Point3d(2, 0, 0));
            AssertNear(new Point3d(6, 0, 0), x * new Point3d(0, 1, 0));
            AssertNear(new Point3d(6, 6, 3), x * new Point3d(2, 1, 1));
        }

        /// <summary>
        /// Bakes output 0 into the active document; Single() fails unless exactly one object is
        /// baked.
        /// </summary>
        static Guid Bake(IGH_Component c)
        {
            var ids = new List<Guid>();
            ((IGH_BakeAwareObject)c.Params.Output[0]).BakeGeometry(RhinoDoc.ActiveDoc, ids);
            return ids.Single();
        }

        [Fact]
        public void InsertBlockPlacesOnAPlaneWithScalesAndBakesTheInstance()
        {
            var d = Furnished();
            var c = new InsertBlockInsertInstance();
            var doc = Host.Place(c);
            c.Feed(0, "Chair");
            // The plane's X axis is world Y and its Y axis world -X.
            var plane = new Plane(new Point3d(1, 2, 3), Vector3d.YAxis, -Vector3d.XAxis);
            c.Feed(2, plane);
            // Input 3 is the x scale and input 5 the z scale: (1,0,0) goes 2 along Y to (1,4,3),
            // and (0,0,1) goes 3 up to (1,2,6).
            c.Feed(3, 2.0);
            c.Feed(5, 3.0);
            doc.Solve();
            var baked = (InstanceObject)d.Objects.FindId(Bake(c));
            Assert.Equal("Chair", baked.InstanceDefinition.Name);
            AssertNear(new Point3d(1, 4, 3), baked.InstanceXform * new Point3d(1, 0, 0));
            AssertNear(new Point3d(1, 2, 6), baked.InstanceXform * new Point3d(0, 0, 1));

            Host.DoubleClick(c);
            Assert.Equal(new[] { "Chair", "Table" }, ((GH_ValueList)c.Params.Input[0].Sources.Single()).ListItems.Select(i => i.Name));
        }

        [Fact]
        public void InsertBlockByBoxFitsTheDefinitionBoxIntoTheBox()
        {
            var d = Furnished();
            d.InstanceDefinitions.Add("Crate", "", Point3d.Origin, new GeometryBase[] { L(0, 0, 0, 2, 1, 1) });
            var c = new InsertBlockRefBox();
            var doc = Host.Place(c);
            c.Feed(0, "Crate");
            c.Feed(1, new GH_Attribute("fitted"));
            // Crate's box is fitted into a 6×4×1 box at (10,0,0): scales 3, 4 and 1, so (1,1,0)
            // maps to (13,4,0).
            c.Feed(2, new Box(new BoundingBox(new Point3d(10, 0, 0), new Point3d(16, 4, 1))));
            doc.Solve();
            var baked = (InstanceObject)d.Objects.FindId(Bake(c));
            AssertNear(new Point3d(13, 4, 0), baked.InstanceXform * new Point3d(1, 1, 0));
            AssertNear(new Point3d(16, 4, 1), baked.InstanceXform * new Point3d(2, 1, 1));
            // The instance takes its name from the attribute input.
            Assert.Equal("fitted", ((GH_Block_Instance)c.Out(0)[0]).Name);
        }

        [Fact]
        public void InsertBlockByTransformPlacesByTheTransform()
        {
            var d = Furnished();
            var c = new InsertBlockTransform();
            var doc = Host.Place(c);
            c.Feed(0, "Chair", "Table");
            c.Feed(2, Transform.Translation(0, 0, 9));
            doc.Solve();
            var ids = new List<Guid>();
            ((IGH_BakeAwareObject)c.Params.Output[0]).BakeGeometry(d, ids);
            // Each definition is placed and baked once, in input order.
            Assert.Equal(new[] { "Chair", "Table" }, ids.Select(i => ((InstanceObject)d.Objects.FindId(i)).InstanceDefinition.Name));
            Assert.All(ids, i => AssertNear(new Point3d(0, 0, 9), ((InstanceObject)d.Objects.FindId(i)).InsertionPoint));
        }

        [Fact]
        public void InsertBlockByBoxOrTransformWarnsOfAMissingBlockAndPlacesNothingForIt()
        {
            Furnished();
            foreach (var c in new GH_Component[] { new InsertBlockRefBox(), new InsertBlockTransform() })
            {
                var doc = Host.Place(c);
                c.Feed(0, "Chair", "Nope");
                // Input 2 takes a box for one component and a transform for the other.
                c.Feed(2, c is InsertBlockRefBox ? (object)new Box(new BoundingBox(Point3d.Origin, new Point3d(1, 1, 1))) : Transform.Identity);
                doc.Solve();
                // The missing block is skipped with one warning while Chair is still placed.
                Assert.Equal(new[] { "Chair" }, c.Out(0).Select(i => ((GH_Block_Instance)i).DEF.Name));
                Assert.Equal("Invalid Block", c.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());
                c.Feed(0, "Nope");
                doc.NewSolution(true);
                Assert.Empty(c.Out(0));
            }
        }

        [Fact]
        public void FileBlockStatisticsReadsDefinitionsAndUsesOfA3dmFile()
        {
            Host.NewRhino();
            var c = new Block_FileStatus();
            var doc = Host.Place(c);
            c.Feed(0, File3dm);
            doc.Solve();
            // All three definitions of the file are listed, but only the two that are used appear
            // in the second output.
            Assert.Equal(new[] { "Chair", "Table", "Unused" }, c.OutText(0));
            Assert.Equal(new[] { "Chair", "Table" }, c.OutText(1));
            // Use counts follow the second output: three Chairs, one Table.
            Assert.Equal(new[] { "3", "1" }, c.OutText(2));
        }

        [Fact]
        public void BlockDefinitionParamCastsNamesPicksInstancesAndIsSavedByName()
        {
            var d = Furnished();
            var p = new Param_Block_Definition();
            Host.Place(p);
            Host.SetData(p, "Table", "Nothing");
            // Host.SetData stores "Table" as the first item.
            Assert.Equal("Table", p.PersistentData.AllData(false).First().ToString());

            d.Objects.Select(Put(d, "Chair", Transform.Identity));
            d.Objects.Select(Put(d, "Chair", Transform.Translation(1, 0, 0)));
            d.Objects.Select(Put(d, "Table", Transform.Identity));
            // Three selected instances give only two distinct definitions.
            Host.ClickMenu(p, "Set multiple Block Definitions");
            Assert.Equal(new[] { "Chair", "Table" }, p.VolatileData.AllData(false).Select(g => g.ToString()));

            var archive = new GH_Archive();
            archive.AppendObject(p, "p");
            var xml = archive.Serialize_Xml();
            // Read in another document where the two are defined in the other order: found by name.
            d = Host.NewRhino();
            d.InstanceDefinitions.Add("Table", "", Point3d.Origin, new GeometryBase[] { new Point(Point3d.Origin) });
            d.InstanceDefinitions.Add("Chair", "", Point3d.Origin, new GeometryBase[] { new Point(Point3d.Origin) });
            var back = new Param_Block_Definition();
            archive = new GH_Archive();
            archive.Deserialize_Xml(xml);
            archive.ExtractObject(back, "p");
            // Definitions are saved by name, so in a document that defines them the other way
            // round Chair resolves to index 1 and Table to index 0.
            Assert.Equal(new[] { 1, 0 }, back.PersistentData.AllData(false).Cast<BlockDefGoo>().Select(g => g.Index));
        }

        [Fact]
        public void BlockInstanceParamCastsPreviewsBakesAndPersists()
        {
            var d = Furnished();
            // A quarter turn about Z, then a move to (1,2,3).
            var x = Transform.Translation(1, 2, 3) * Transform.Rotation(Math.PI / 2, Point3d.Origin);
            var id = Put(d, "Chair", x);
            d.Objects.Select(id);
            var p = new Param_Block_Instance();
            var plane = new Param_Plane();
            var point = new Param_Point();
            var xform = new Param_Transform();
            var def = new Param_Block_Definition();
            var doc = Host.Place(p, plane, point, xform, def);
            // Each parameter casts the instance: to its plane, point, transform and definition.
            foreach (var r in new IGH_Param[] { plane, point, xform, def }) r.AddSource(p);
            Host.ClickMenu(p, "Set one Block Instance");
            doc.Solve();
            var pl = ((GH_Plane)plane.VolatileData.AllData(false).Single()).Value;
            AssertNear(new Point3d(1, 2, 3), pl.Origin);
            Assert.True((pl.XAxis - Vector3d.YAxis).Length < 1e-9);
            AssertNear(new Point3d(1, 2, 3), ((GH_Point)point.VolatileData.AllData(false).Single()).Value);
            Assert.Equal(x, ((GH_Transform)xform.VolatileData.AllData(false).Single()).Value);
            Assert.Equal("Chair", def.VolatileData.AllData(false).Single().ToString());

            var pipeline = new DisplayPipeline();
            p.DrawViewportWires(new GH_PreviewArgs(new RhinoViewport(), pipeline));
            Assert.Equal(new[] { "DrawCurve", "DrawCurve", "DrawPoints" }, pipeline.Calls.Select(k => k.Method));
            // The preview draws the two Chair lines placed: the end (1,0,0) turns to (0,1,0) and
            // moves to (1,3,3).
            AssertNear(new Point3d(1, 3, 3), ((Curve)pipeline.Calls[0].Arguments[0]).PointAtEnd);
            // The corners of the (flat) definition box, placed.
            AssertNear(new Point3d(1, 3, 4), ((Point3d[])pipeline.Calls[2].Arguments[0])[6]);

            var baked = new List<Guid>();
            p.BakeGeometry(d, baked);
            // Baking adds a second instance at the same place.
            Assert.Equal(2, Instances(d).Length);
            AssertNear(new Point3d(1, 2, 3), ((InstanceObject)d.Objects.FindId(baked.Single())).InsertionPoint);

            var archive = new GH_Archive();
            archive.AppendObject(p, "p");
            var back = new Param_Block_Instance();
            archive.ExtractObject(back, "p");
            Host.Place(back).Solve();
            var item = (GH_Block_Instance)back.VolatileData.AllData(false).Single();
            // After an archive round trip the item keeps its id, reloads its geometry and keeps
            // its transform.
            Assert.Equal(id, item.ReferenceID);
            Assert.True(item.IsGeometryLoaded);
            Assert.Equal(x, item.Xform);

            // An id whose instance is gone loads nothing, and previews no box.
            var gone = new Param_Block_Instance();
            Host.SetData(gone, Guid.NewGuid());
            Host.Place(gone).Solve();
            Assert.False(gone.ClippingBox.IsValid);
        }
    }
}
