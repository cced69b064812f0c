/*
 * Tests for the components and parameters that build, explode and paint object attributes, build
 * and read user dictionaries and metadata, and cast attributes, materials and special colours.
 * Each test starts from a fresh Rhino document made by Host.NewRhino and places components with
 * Host.Place. It feeds inputs by index, solves, then checks outputs through Out and OutText or
 * checks the document's layers, materials and objects. Outputs are read straight after
 * Host.PressButton, Host.ClickMenu and Host.DoubleClick, so the tests expect each of those helpers
 * to leave the component solved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using LegoPod.Attributes;
using LegoPod.Blocks;
using LegoPod.Kernel;
using LegoPod.MetaData;
using LegoPod.Params;
using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace LegoPod.Tests
{
    public class AttributeTests
    {
        /// <summary>
        /// Reads item i of output 0 as a GH_Attribute; the cast throws if that output holds another
        /// type, so a wrong output type fails the test.
        /// </summary>
        static GH_Attribute Att(IGH_Component c, int i = 0) => (GH_Attribute)c.Out(0)[i];

        /// <summary>
        /// Single() throws unless exactly one source is wired, so a double-click that added a
        /// second value list would fail here.
        /// </summary>
        static GH_ValueList ListOn(IGH_Component c, int input) => (GH_ValueList)c.Params.Input[input].Sources.Single();

        /// <summary>A point object in the active document with the given name, user strings a=1 (and b=2) and dictionary u=w.</summary>
        static Guid Thing(RhinoDoc rhino, string name, bool b = false)
        {
            var att = new ObjectAttributes { Name = name };
            att.SetUserString("a", "1");
            if (b) att.SetUserString("b", "2");
            // "u" goes into the UserDictionary while "a" and "b" are user strings, which lets the
            // dictionary tests tell the two stores apart.
            att.UserDictionary.Set("u", "w");
            return rhino.Objects.AddPoint(new Point3d(1, 2, 3), att);
        }

        /// <summary>
        /// Adds a one-point definition named blk and indexes the table with the index that Add
        /// returns.
        /// </summary>
        static InstanceDefinition Def(RhinoDoc rhino) =>
            rhino.InstanceDefinitions[rhino.InstanceDefinitions.Add("blk", "", Point3d.Origin, new GeometryBase[] { new Rhino.Geometry.Point(Point3d.Origin) })];

        [Fact]
        public void BuildAttributeSetsEveryFieldAndMakesTheLayerPath()
        {
            var rhino = Host.NewRhino();
            var dic = new UserDic_Build();
            var c = new BlockAttBuild();
            // Both components go into the same Grasshopper document so that the dictionary output
            // can be wired into input 6.
            Host.Place(dic, c);
            dic.Feed(0, "k");
            dic.Feed(1, "v");
            dic.Feed(2, 0);
            c.Params.Input[6].AddSource(dic.Params.Output[0]);
            c.Feed(0, "door");
            // The path "A::B" makes layer B with parent A; ToString below shows the same path with
            // single colons.
            c.Feed(1, "A::B");
            c.Feed(2, Color.Red);
            c.Feed(3, new GH_Colour(Color.Blue));
            c.Feed(4, 0.5);
            // Decoration index 3 gives BothArrowhead; the next test shows 0, 1, 2 and 4.
            c.Feed(5, 3);
            c.Feed(8, "grp");
            c.OnPingDocument().Solve();

            var a = Att(c);
            var v = a.Value;
            var b = rhino.Layers[v.LayerIndex];
            Assert.Equal("B", b.Name);
            Assert.Equal("A", rhino.Layers.First(l => l.Id == b.ParentLayerId).Name);
            Assert.Equal("door", v.Name);
            Assert.Equal(Color.Red.ToArgb(), v.ObjectColor.ToArgb());
            Assert.Equal(ObjectColorSource.ColorFromObject, v.ColorSource);
            Assert.Equal("GH-Mat:FF0000FF", rhino.Materials[v.MaterialIndex].Name);
            Assert.Equal(ObjectMaterialSource.MaterialFromObject, v.MaterialSource);
            Assert.Equal(0.5, v.PlotWeight);
            Assert.Equal(ObjectDecoration.BothArrowhead, v.ObjectDecoration);
            Assert.Equal("v", v.GetUserString("k"));
            Assert.Equal("grp", a.Lable);
            // The message stays empty because the layer name differs from the object name; the
            // next-but-one test sets them equal.
            Assert.Equal("", c.Message);
            // Only the set fields appear, in a fixed order (layer, weight, colour, …, name, user
            // data), and the weight is printed with two decimals, so 0.5 shows as 0.50.
            Assert.StartsWith("Layer→A:B; Weight→0.50; Color#", a.ToString());
            Assert.EndsWith("Name→door; UserData", a.ToString());
        }

        [Fact]
        public void BuildAttributeTagColoursWeightSourcesArrowsAndBaseMerge()
        {
            var rhino = Host.NewRhino();
            var id = Thing(rhino, "old");
            var c = new BlockAttBuild();
            var dic = new UserDic_Build();
            Host.Place(dic, c);
            dic.Feed(0, "a", "b");
            dic.Feed(1, "9", "2");
            dic.Feed(2, 2);
            c.Params.Input[6].AddSource(dic.Params.Output[0]);
            // The three reserved tag colours become layer, parent and material colour sources; any
            // other colour is the object's own, alpha included.
            c.Feed(2, new GH_Colour(SColors.ByLayer), new GH_Colour(SColors.ByParent), new GH_Colour(SColors.ByMat), Color.FromArgb(1, 1, 0, 2));
            c.Feed(3, "by layer", "By Parent", "by layer");
            // Weight -1 and also -1.5 give by-layer, -2 gives by-parent, and 0 is kept as the
            // object's own weight.
            c.Feed(4, -1, -2, 0, -1.5);
            // Decoration 4 lies outside the arrowhead cases and gives None.
            c.Feed(5, 0, 1, 2, 4);
            // Input 7 is the base attribute: the object's attributes are copied and the other
            // inputs are applied on top.
            c.Feed(7, new GH_Guid(id));
            c.OnPingDocument().Solve();

            var v = Enumerable.Range(0, 4).Select(i => Att(c, i).Value).ToList();
            Assert.Equal(new[] { ObjectColorSource.ColorFromLayer, ObjectColorSource.ColorFromParent, ObjectColorSource.ColorFromMaterial, ObjectColorSource.ColorFromObject }, v.Select(i => i.ColorSource).ToArray());
            Assert.Equal(Color.FromArgb(1, 1, 0, 2), v[3].ObjectColor);
            Assert.Equal(new[] { ObjectMaterialSource.MaterialFromLayer, ObjectMaterialSource.MaterialFromParent }, v.Take(2).Select(i => i.MaterialSource).ToArray());
            Assert.Equal(new[] { ObjectPlotWeightSource.PlotWeightFromLayer, ObjectPlotWeightSource.PlotWeightFromParent, ObjectPlotWeightSource.PlotWeightFromObject, ObjectPlotWeightSource.PlotWeightFromLayer }, v.Select(i => i.PlotWeightSource).ToArray());
            Assert.Equal(new[] { ObjectDecoration.None, ObjectDecoration.EndArrowhead, ObjectDecoration.StartArrowhead, ObjectDecoration.None }, v.Select(i => i.ObjectDecoration).ToArray());
            // base attribute: its name and data are kept, "a" is only appended when missing, the object is untouched
            Assert.All(v, i => Assert.Equal("old", i.Name));
            Assert.All(v, i => Assert.Equal("1", i.GetUserString("a")));
            Assert.All(v, i => Assert.Equal("2", i.GetUserString("b")));
            Assert.Null(rhino.Objects.FindId(id).Attributes.GetUserString("b"));
        }

        [Fact]
        public void BuildAttributeEditsTheLayerWhenLayerEqualsName()
        {
            var rhino = Host.NewRhino();
            // The layer starts red, so the green asserted below can only come from the component
            // rewriting it.
            rhino.Layers.Add("Walls", Color.Red);
            var c = new BlockAttBuild();
            Host.Place(c);
            c.Feed(0, "Walls");
            c.Feed(1, "Walls");
            c.Feed(2, Color.Green);
            c.Feed(4, 0.7);
            c.OnPingDocument().Solve();

            // When Name and Layer are the same, the component edits that layer's colour and plot
            // weight instead of making a new attribute.
            Assert.Equal("Layer Edit Mode", c.Message);
            var layer = rhino.Layers[rhino.Layers.Find("Walls", true)];
            Assert.Equal(Color.Green.ToArgb(), layer.Color.ToArgb());
            Assert.Equal(0.7, layer.PlotWeight);
        }

        [Fact]
        public void BuildAttributeDoubleClickWiresLayerAndMaterialLists()
        {
            var rhino = Host.NewRhino();
            rhino.Layers.Add("Walls", Color.Red);
            rhino.Materials.Add(new Material { Name = "Brick" });
            var c = new BlockAttBuild();
            Host.Place(c);
            c.OnPingDocument().Solve();
            Host.DoubleClick(c);

            // A new document's Default layer is listed with the added one, and the material list
            // holds only the document's materials.
            Assert.Equal(new[] { "Default", "Walls" }, ListOn(c, 1).ListItems.Select(i => i.Name));
            Assert.Equal(new[] { "Brick" }, ListOn(c, 3).ListItems.Select(i => i.Name));
            // Selecting item 1 and expiring the list re-solves the component downstream, which
            // then uses Walls.
            ListOn(c, 1).SelectItem(1);
            ListOn(c, 1).ExpireSolution(true);
            Assert.Equal("Walls", rhino.Layers[Att(c).Value.LayerIndex].Name);
            Assert.Equal(rhino.Materials.Find("Brick", true), Att(c).Value.MaterialIndex);

            // A material chosen from the input's "Set single material" menu is the object's own.
            rhino.Materials.Add(new Material { Name = "Tile" });
            // Sources are removed first so that the value chosen from the menu is used instead of
            // the wired list.
            c.Params.Input[3].RemoveAllSources();
            Host.ClickMenu(c.Params.Input[3], "Tile");
            Assert.Equal(rhino.Materials.Find("Tile", true), Att(c).Value.MaterialIndex);
            Assert.Equal(ObjectMaterialSource.MaterialFromObject, Att(c).Value.MaterialSource);
            // So is a material made from its name.
            c.Feed(3, new MatGoo("Brick"));
            c.ExpireSolution(true);
            Assert.Equal(rhino.Materials.Find("Brick", true), Att(c).Value.MaterialIndex);
            Assert.Equal(ObjectMaterialSource.MaterialFromObject, Att(c).Value.MaterialSource);
        }

        [Fact]
        public void ExplodeAttributeGivesItsFieldsAndThePedigreeLayerOnRequest()
        {
            var rhino = Host.NewRhino();
            var build = new BlockAttBuild();
            var c = new Block_AttExplode();
            Host.Place(build, c);
            build.Feed(0, "door");
            build.Feed(1, "A::B");
            build.Feed(2, Color.Red);
            build.Feed(3, new GH_Colour(Color.Blue));
            build.Feed(4, 0.25);
            c.Params.Input[0].AddSource(build.Params.Output[0]);
            c.OnPingDocument().Solve();

            Assert.Equal("door", c.OutText(0).Single());
            Assert.Equal("B", c.OutText(1).Single());
            Assert.Equal(Color.Red.ToArgb(), ((GH_Colour)c.Out(2).Single()).Value.ToArgb());
            // The material output gives the material's name as text.
            Assert.Equal("GH-Mat:FF0000FF", c.OutText(3).Single());
            Assert.Equal(0.25, ((GH_Number)c.Out(4).Single()).Value);
            // The Pedigree Layer menu item switches the layer output from the leaf name to the
            // full path.
            Host.ClickMenu(c, "Pedigree Layer");
            Assert.Equal("A:B", c.OutText(1).Single());
            // An attribute with no material of its own explodes to the default material.
            build.Feed(3);
            build.ExpireSolution(true);
            Assert.Single(c.Out(3));
        }

        [Fact]
        public void PaintAttributeAppliesOnlyTheSetFieldsOnButtonOrLock()
        {
            var rhino = Host.NewRhino();
            var id = Thing(rhino, "keep");
            var build = new BlockAttBuild();
            var c = new Att_Paint();
            Host.Place(build, c);
            build.Feed(2, Color.Red);
            c.Feed(0, id);
            c.Params.Input[1].AddSource(build.Params.Output[0]);
            c.OnPingDocument().Solve();
            // Solving alone does not paint: the point keeps its default black colour until the
            // button is pressed.
            Assert.Equal(Color.Black.ToArgb(), rhino.Objects.FindId(id).Attributes.ObjectColor.ToArgb());

            Host.PressButton(c);
            var att = rhino.Objects.FindId(id).Attributes;
            Assert.Equal(Color.Red.ToArgb(), att.ObjectColor.ToArgb());
            Assert.Equal("keep", att.Name);
            // No layer was fed, so the object stays on layer 0; only set fields are written.
            Assert.Equal(0, att.LayerIndex);
            // Output text is the object type, an arrow, then the attribute's own text.
            Assert.StartsWith("Point -> Color#", c.OutText(0).Single());

            // With the Activation Lock on, re-solving the upstream build repaints without a button
            // press.
            Host.ClickMenu(c, "Activation Lock");
            build.Feed(4, -2);
            build.ExpireSolution(true);
            Assert.Equal(ObjectPlotWeightSource.PlotWeightFromParent, rhino.Objects.FindId(id).Attributes.PlotWeightSource);
            Assert.StartsWith("Point -> Weight→ByParent; Color#", c.OutText(0).Single());

            // A base attribute with a dictionary: the pairs reach the object too.
            var dic = new UserDic_Build();
            // The dictionary component must join the same document before it can be wired into the
            // build.
            c.OnPingDocument().AddObject(dic, false);
            dic.Feed(0, "n");
            dic.Feed(1, "2");
            dic.Feed(2, 2);
            build.Params.Input[6].AddSource(dic.Params.Output[0]);
            // The base attribute comes from a second object; the painted object still receives the
            // dictionary pair.
            build.Feed(7, new GH_Guid(Thing(rhino, "base")));
            build.ExpireSolution(true);
            Assert.Equal("2", rhino.Objects.FindId(id).Attributes.GetUserString("n"));
            Assert.EndsWith("UserData", c.OutText(0).Single());
        }

        [Fact]
        public void PaintAttributeGivesAGhMaterialsColourAndWarnsOnAnIdNotInTheDocument()
        {
            var rhino = Host.NewRhino();
            var id = Thing(rhino, "keep");
            var c = new Att_Paint();
            Host.Place(c);
            c.Feed(0, id);
            // A GH_Material input yields its diffuse colour as the object's own colour.
            c.Feed(1, new GH_Material(new DisplayMaterial(Color.Blue, 0)));
            c.OnPingDocument().Solve();
            Host.PressButton(c);
            var att = rhino.Objects.FindId(id).Attributes;
            Assert.Equal(Color.Blue.ToArgb(), att.ObjectColor.ToArgb());
            Assert.Equal(ObjectColorSource.ColorFromObject, att.ColorSource);

            // After deletion the stored id no longer exists: pressing gives one warning and no
            // error.
            rhino.Objects.Delete(id, true);
            Host.PressButton(c);
            Assert.Empty(c.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Single(c.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
        }

        [Fact]
        public void UserDictionaryBuildsPairsWithTheWrappedMergeMode()
        {
            Host.NewRhino();
            var c = new UserDic_Build();
            Host.Place(c);
            c.Feed(0, "a", "b", "c");
            // Keys and values are taken as whole lists: the first dictionary holds both pairs, and
            // the third key "c" has no value and does not appear in its text.
            c.Feed(1, "1", "2");
            // The merge mode is taken per item, giving four dictionaries: 0, 4, 9 and -1 map to
            // Override, Intersect, Append and Exclude.
            c.Feed(2, 0, 4, 9, -1);
            c.OnPingDocument().Solve();

            var d = c.Out(0).Cast<GH_Dictionary>().ToList();
            Assert.Equal(new[] { DataMergeMethod.Override, DataMergeMethod.Intersect, DataMergeMethod.Append, DataMergeMethod.Exclude }, d.Select(i => i.MergingMethod).ToArray());
            Assert.Equal("Mapping Data:\na: 1\nb: 2", d[0].ToString());
            // The message shows the mode of the last item.
            Assert.Equal("Exclude", c.Message);
        }

        [Fact]
        public void GetUserDictionaryGivesAllOrTheAskedKeysAndOffersThemOnDoubleClick()
        {
            var rhino = Host.NewRhino();
            var id = Thing(rhino, "x", true);
            var c = new UserDict_Get();
            Host.Place(c);
            c.Feed(0, new GH_Guid(id));
            c.OnPingDocument().Solve();
            // With no key input, every user string is returned; the dictionary entry "u" is not
            // among them.
            Assert.Equal(new[] { "a", "b" }, c.OutText(0));
            Assert.Equal(new[] { "1", "2" }, c.OutText(1));

            // A double-click wires a check list of the object's keys onto input 1.
            Host.DoubleClick(c);
            var list = ListOn(c, 1);
            Assert.Equal(GH_ValueListMode.CheckList, list.ListMode);
            Assert.Equal(new[] { "a", "b" }, list.ListItems.Select(i => i.Name));
            // Toggling item 1 checks "b", so only that key and its value are output.
            list.ToggleItem(1);
            list.ExpireSolution(true);
            Assert.Equal(new[] { "b" }, c.OutText(0));
            Assert.Equal(new[] { "2" }, c.OutText(1));
            // A second double-click reuses the wired list instead of adding another.
            Host.DoubleClick(c);
            Assert.Same(list, ListOn(c, 1));
        }

        [Fact]
        public void BlockMetaDataIsCommittedByButtonAndReadBack()
        {
            var rhino = Host.NewRhino();
            var def = Def(rhino);
            var set = new Block_MetaData_Set();
            var get = new Get_MetaData_From_Block();
            Host.Place(set, get);
            set.Feed(0, new BlockDefGoo(def));
            // Four keys against three values: solving gives one warning and nothing is written to
            // the definition.
            set.Feed(1, "n", "s", "p", "w");
            set.Feed(2, 2.5, "t", new GH_Point(new Point3d(1, 2, 3)));
            get.Feed(0, new BlockDefGoo(def));
            get.OnPingDocument().Solve();
            Assert.Single(set.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Equal(0, def.UserDictionary.Count);

            // The fourth value is a colour, which is stored as "NA".
            set.Feed(2, 2.5, "t", new GH_Point(new Point3d(1, 2, 3)), new GH_Colour(Color.Red));
            // Only the button commits the pairs to the definition's UserDictionary.
            Host.PressButton(set);
            Assert.Empty(set.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Equal(2.5, def.UserDictionary["n"]);
            Assert.Equal("t", def.UserDictionary["s"]);
            Assert.Equal(new Point3d(1, 2, 3), def.UserDictionary["p"]);
            Assert.Equal("NA", def.UserDictionary["w"]);

            get.ExpireSolution(true);
            Assert.Equal(new[] { "n", "s", "p", "w" }, get.OutText(0));
            // Stored values are read back as text, so 2.5 comes out as "2.5".
            Assert.Equal("2.5", get.OutText(1)[0]);
            Host.DoubleClick(get);
            var list = ListOn(get, 1);
            Assert.Equal(GH_ValueListMode.CheckList, list.ListMode);
            // Checking item 1 selects key "s", so only its value "t" is output.
            list.ToggleItem(1);
            list.ExpireSolution(true);
            Assert.Equal(new[] { "t" }, get.OutText(1));
            Host.DoubleClick(get);
            Assert.Same(list, ListOn(get, 1));
        }

        [Fact]
        public void VertexMetaDataInjectsPerVertexListsRemovesByNullWordAndReads()
        {
            Host.NewRhino();
            var mesh = new Mesh();
            mesh.Vertices.Add(0, 0, 0);
            mesh.Vertices.Add(1, 0, 0);
            mesh.Vertices.Add(0, 1, 0);
            var c = new mesh_meta_data();
            Host.Place(c);
            c.Feed(0, new GH_Mesh(mesh));
            c.Feed(1, "h");
            // Values are given per vertex, one branch per vertex index: {0} holds two numbers, {1}
            // a text and {2} an integer.
            var values = ((GH_PersistentParam<IGH_Goo>)c.Params.Input[2]).PersistentData;
            values.AppendRange(new IGH_Goo[] { new GH_Number(1.5), new GH_Number(2.5) }, new GH_Path(0));
            values.AppendRange(new IGH_Goo[] { new GH_String("x") }, new GH_Path(1));
            values.AppendRange(new IGH_Goo[] { new GH_Integer(7) }, new GH_Path(2));
            c.OnPingDocument().Solve();
            // Solving without a press outputs nothing.
            Assert.Empty(c.Out(0));

            Host.PressButton(c);
            var tree = c.Params.Output[0].VolatileData;
            // Output 0 keeps one branch per vertex of the three-vertex mesh.
            Assert.Equal(3, tree.Paths.Count);
            Assert.Equal(new[] { "1.5", "2.5", "x", "7" }, c.OutText(0));

            values.Clear();
            // The word "Delete" in branch {0} removes vertex 0's values on the next press.
            values.Append(new GH_String("Delete"), new GH_Path(0));
            Host.PressButton(c);
            Assert.Equal(new[] { "x", "7" }, c.OutText(0));
            // Vertex 0 has no value left: its branch stays, empty.
            Assert.Equal(new[] { 0, 1, 1 }, tree.Paths.Select(p => tree.get_Branch(p).Count));

            // A double-click lists the keys already stored on the mesh, here only "h".
            Host.DoubleClick(c);
            Assert.Equal(new[] { "h" }, ListOn(c, 1).ListItems.Select(i => i.Name));
            Host.DoubleClick(c);
            Assert.Single(c.Params.Input[1].Sources);
        }

        [Fact]
        public void AttributeParamCastsAndPicksFromRhino()
        {
            var rhino = Host.NewRhino();
            var id = Thing(rhino, "picked");
            rhino.Materials.Add(new Material { Name = "Brick", DiffuseColor = Color.Olive });
            var p = new Param_Attribute();
            Host.Place(p);
            // Eight inputs, each cast by type: a plain string is a name, a string led by % is a
            // layer path with spaces trimmed, a tag colour is a colour source, a number a plot
            // weight, a material sets the material, a dictionary the user strings, and a guid or
            // referenced point copies that object's attributes.
            p.SetPersistentData(new GH_String("door"), new GH_String("%P :: Q"), new GH_Colour(SColors.ByMat), new GH_Number(2.7),
                new MatGoo("Brick"), new GH_Dictionary(new List<string> { "k" }, new List<string> { "v" }, DataMergeMethod.Append),
                new GH_Guid(id), new GH_Point(new Point3d()) { ReferenceID = id });
            p.OnPingDocument().Solve();

            var a = p.VolatileData.AllData(true).Cast<GH_Attribute>().ToList();
            Assert.Equal(8, a.Count);
            Assert.Equal("Name→door", a[0].ToString());
            Assert.Equal("Q", rhino.Layers[a[1].Value.LayerIndex].Name);
            Assert.Equal("Layer→P:Q", a[1].ToString());
            Assert.Equal(ObjectColorSource.ColorFromMaterial, a[2].Value.ColorSource);
            Assert.Equal(2.7, a[3].Value.PlotWeight);
            Assert.Equal(rhino.Materials.Find("Brick", true), a[4].Value.MaterialIndex);
            // Casting a material also takes the material's diffuse colour (Olive) as the object
            // colour.
            Assert.Equal(Color.Olive.ToArgb(), a[4].Value.ObjectColor.ToArgb());
            Assert.Equal("v", a[5].Value.GetUserString("k"));
            Assert.Equal("+UserData", a[5].ToString());
            Assert.Equal("picked", a[6].Value.Name);
            Assert.Equal("Reference Attribute", a[7].ToString());
            Assert.Equal("picked", a[7].Value.Name);
            // Casting the attributes to a guid gives the referenced object's id for the item made
            // from a guid.
            var g = new Param_Guid();
            p.OnPingDocument().AddObject(g, false);
            g.AddSource(p);
            g.ExpireSolution(true);
            Assert.Equal(id, ((GH_Guid)g.VolatileData.AllData(true).ElementAt(6)).Value);
            // Every one of the eight attributes casts to a true boolean.
            var visible = new Param_Boolean();
            p.OnPingDocument().AddObject(visible, false);
            visible.AddSource(p);
            visible.ExpireSolution(true);
            Assert.All(visible.VolatileData.AllData(true), i => Assert.True(((GH_Boolean)i).Value));

            // With the object selected, the menu replaces the data with that one object's
            // attributes.
            rhino.Objects.Select(id);
            Host.ClickMenu(p, "Set one Attribute");
            Assert.Equal("picked", ((GH_Attribute)p.VolatileData.AllData(true).Single()).Value.Name);
        }

        [Fact]
        public void DictionaryParamReadsTheUserDictionaryOfAnObject()
        {
            var rhino = Host.NewRhino();
            var id = Thing(rhino, "x");
            var g = new Param_Guid();
            var c = new BlockAttBuild();
            Host.Place(g, c);
            g.SetPersistentData(id);
            c.Params.Input[6].AddSource(g);
            c.OnPingDocument().Solve();

            // A guid wired into input 6 yields the object's UserDictionary ("u"), not its user
            // strings ("a").
            Assert.Equal("w", Att(c).Value.GetUserString("u"));
            Assert.Null(Att(c).Value.GetUserString("a"));
            // Referenced geometry whose object was deleted gives no dictionary.
            var pt = new Param_Point();
            c.OnPingDocument().AddObject(pt, false);
            rhino.Objects.Delete(id, true);
            pt.SetPersistentData(new GH_Point(new Point3d()) { ReferenceID = id });
            c.Params.Input[6].RemoveAllSources();
            c.Params.Input[6].AddSource(pt);
            c.ExpireSolution(true);
            Assert.Null(Att(c).Value.GetUserString("u"));
        }

        [Fact]
        public void MaterialParamCastsAndSetsASingleMaterialFromTheMenu()
        {
            var rhino = Host.NewRhino();
            rhino.Materials.Add(new Material { Name = "Brick" });
            var p = new Param_Material();
            Host.Place(p);
            // Both red colours, and both identical display materials, must each share one document
            // material; " brick" matches nothing and gives null.
            p.SetPersistentData(new GH_Colour(Color.Red), new GH_Colour(Color.Red), new GH_Colour(SColors.ByParent), "ByLayer", " brick",
                new GH_Material(new DisplayMaterial(Color.Blue, 0.5)), new GH_Material { RdkMaterialId = rhino.Materials.FindName("Brick").Id }, new GH_Material(new DisplayMaterial(Color.Blue, 0.5)));
            p.OnPingDocument().Solve();

            var m = p.VolatileData.AllData(false).Cast<MatGoo>().ToList();
            Assert.Equal(new[] { "GH-Mat:FFFF0000", "GH-Mat:FFFF0000", "By Parent", "", null, "0000FF:7F:0:FFFFFF:00", "Brick", "0000FF:7F:0:FFFFFF:00" }, m.Select(i => i?.ToString()));
            Assert.Equal(m[0].index, m[1].index);
            Assert.Equal(m[5].index, m[7].index);
            Assert.Equal(MatGoo.MSource.ByParrent, m[2].MatSource);
            Assert.Equal(MatGoo.MSource.ByLayer, m[3].MatSource);
            // Only three materials exist afterwards: Brick, one made for red, and one for the
            // display material.
            Assert.Equal(3, rhino.Materials.Count());
            // A by-parent material has no colour to give.
            var colour = new Param_Colour();
            p.OnPingDocument().AddObject(colour, false);
            colour.AddSource(p);
            colour.ExpireSolution(true);
            // The red colour item casts back to red.
            Assert.Equal(Color.Red.ToArgb(), ((GH_Colour)colour.VolatileData.AllData(false).First()).Value.ToArgb());
            Assert.Null(colour.VolatileData.AllData(false).ElementAt(2));

            // Choosing Brick from the menu replaces all data with one reference to that material.
            Host.ClickMenu(p, "Brick");
            var single = (MatGoo)p.VolatileData.AllData(false).Single();
            Assert.Equal("Brick", single.ToString());
            Assert.Equal(MatGoo.MSource.Reference, single.MatSource);
        }

        [Fact]
        public void SpecialColorsRadioSetsTheTagColourAndIsSaved()
        {
            var rhino = Host.NewRhino();
            var p = new Param_SpecialColors();
            var c = new BlockAttBuild();
            Host.Place(p, c);
            c.Params.Input[2].AddSource(p);
            // Setting the pivot and running layout gives the bounds used to aim the click.
            p.Attributes.Pivot = new PointF(0, 0);
            p.Attributes.PerformLayout();
            var cell = p.Attributes.Bounds;
            // second radio cell: border 7, row height (70 - 14) / 3
            var at = new PointF(cell.Left + 7 + 9, cell.Top + 7 + 56f / 3 + 9);
            p.OnPingDocument().Solve();
            Assert.Empty(p.OnPingDocument().UndoRecords);
            p.Attributes.RespondToMouseDown(new GH_Canvas { Document = p.OnPingDocument() }, new GH_CanvasMouseEvent(MouseButtons.Left, at));
            // Only the click is an undo step, not each solution.
            Assert.Equal(new[] { "SPC: Color.S" }, p.OnPingDocument().UndoRecords);

            // mod is the selected radio index; the second cell is index 1, which outputs the
            // by-parent tag colour.
            Assert.Equal(1, p.mod);
            Assert.Equal(SColors.ByParent, ((GH_Colour)p.VolatileData.AllData(true).Single()).Value);
            Assert.Equal(ObjectColorSource.ColorFromParent, Att(c).Value.ColorSource);

            // An XML round trip into a new parameter keeps mod.
            var archive = new GH_Archive();
            archive.AppendObject(p, "p");
            var back = new GH_Archive();
            back.Deserialize_Xml(archive.Serialize_Xml());
            var q = new Param_SpecialColors();
            back.ExtractObject(q, "p");
            Assert.Equal(1, q.mod);
        }

        [Fact]
        public void MergeUserDataFollowsItsSevenRules()
        {
            var expected = new Dictionary<DataMergeMethod, string>
            {
                [DataMergeMethod.Override] = "a:1,b:2,c:3",
                [DataMergeMethod.Append] = "a:1,b:9,c:3",
                [DataMergeMethod.Exclude] = "a:1,b:,c:3",
                [DataMergeMethod.Intersect] = "b:2,c:",
                [DataMergeMethod.Match] = "b:2,c:3",
                [DataMergeMethod.Subtract] = "b:,c:3",
                [DataMergeMethod.Rebuild] = "a:1,b:2,c:",
            };
            // Target b:9, c:3 and source a:1, b:2 trace as follows. Override writes every source
            // key. Append adds only a. Exclude adds a and empties the shared b. Intersect writes
            // b, empties c and skips a. Match writes b and keeps c. Subtract empties b and keeps
            // c. Rebuild writes a and b and empties c.
            foreach (var rule in expected)
            {
                var target = new ObjectAttributes();
                target.SetUserString("b", "9");
                target.SetUserString("c", "3");
                GH_Attribute.MergeUserData(new Dictionary<string, string> { ["a"] = "1", ["b"] = "2" }, target, rule.Key);
                var s = target.GetUserStrings();
                // An emptied key stays with an empty value ("b:") instead of being removed.
                Assert.Equal(rule.Value, string.Join(",", s.AllKeys.OrderBy(k => k).Select(k => k + ":" + s[k])));
            }
        }

        [Fact]
        public void ColourTagsAreOnlyTheThreeReservedColours()
        {
            Assert.Equal(SColors.ColorTags.Layer, SColors.GetTag(SColors.ByLayer));
            Assert.Equal(SColors.ColorTags.Parent, SColors.GetTag(SColors.ByParent));
            Assert.Equal(SColors.ColorTags.Material, SColors.GetTag(SColors.ByMat));
            // Colours one channel or alpha away from a tag, and plain black, are all Normal: only
            // exact matches are tags.
            foreach (var c in new[] { Color.Black, Color.FromArgb(0, 1, 0, 0), Color.FromArgb(1, 1, 1, 0), Color.FromArgb(255, 1, 0, 0), Color.FromArgb(1, 0, 0, 0) })
                Assert.Equal(SColors.ColorTags.Normal, SColors.GetTag(c));
        }

        [Fact]
        public void LayerPathsSplitOnColonsNestAndReuseLayers()
        {
            var rhino = Host.NewRhino();
            // Spaces are trimmed and runs of two or three colons split alike, giving A, B, C with
            // C innermost.
            var c = GH_Attribute.DiscoverLayer(" A ::B:::C ");
            Assert.Equal("C", c.Name);
            var a = new GH_Attribute();
            a.SetLayer("A::B::C");
            // Setting the same path again reuses C instead of making a new layer.
            Assert.Equal(c.Index, a.Value.LayerIndex);
            Assert.Equal("A:B:C", a.LayerName());
            // Four layers: the default one plus A, B and C.
            Assert.Equal(4, rhino.Layers.Count());
            // A bare name resolves to the existing B under A instead of a new top-level layer.
            a.SetLayer("B");
            Assert.Equal("A:B", a.LayerName());

            // A name met again in the path, or a parent that already sits below, is never made its own ancestor.
            var p = new Param_Attribute();
            Host.Place(p);
            p.SetPersistentData(new GH_String("%D::D"), new GH_String("%B::A"));
            p.OnPingDocument().Solve();
            Assert.Equal(new[] { "Layer→D", "Layer→A" }, p.VolatileData.AllData(true).Select(i => i.ToString()));
        }
    }
}
