/*
 * Exercises the text components and Param_Text against a live Rhino document: creating, styling,
 * editing, grouping and exploding texts and dots, computing fields, revising enhanced Unicode,
 * baking, previews and archive round trips. Texts are added to Rhino through AddText and picked
 * into inputs by selecting them and clicking the parameter's "Set multiple" menu item, as a user
 * does. Some menu captions are resource strings, read by reflection through Res. Tests that open
 * the enhanced-Unicode gate close it in a finally block, since the gate is static and would carry
 * over into later tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using LegoPod.Params;
using LegoPod.Text;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace LegoPod.Tests
{
    public class TextTests
    {
        /// <summary>
        /// Resources is not visible to the tests, so its static non-public string property is read
        /// by reflection; an unknown name makes GetProperty return null and the call throw.
        /// </summary>
        static string Res(string name) => (string)typeof(LegoPodInfo).Assembly.GetType("LegoPod.Properties.Resources")
            .GetProperty(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        static Guid AddText(RhinoDoc rhino, string text, double height, Point3d at, ObjectAttributes att = null, int style = 0, Vector3d? x = null)
        {
            // The plane's y axis is Z × x, so for x = X it is Y and for x = Y it is −X, giving a
            // right-handed plane in the world XY plane.
            var t = TextEntity.Create(text, new Plane(at, x ?? Vector3d.XAxis, Vector3d.CrossProduct(Vector3d.ZAxis, x ?? Vector3d.XAxis)), rhino.DimStyles[style], false, 0, 0);
            // The height is set after creation, so it replaces the style's text height.
            t.TextHeight = height;
            return rhino.Objects.AddText(t, att);
        }

        /// <summary>Selects the objects in Rhino and picks them with the param's "Set multiple" item.</summary>
        static void Pick(IGH_Param p, params Guid[] ids)
        {
            // Clearing the selection first keeps objects picked by an earlier call out of this
            // pick.
            RhinoDoc.ActiveDoc.Objects.UnselectAll();
            RhinoDoc.ActiveDoc.Objects.Select(ids);
            // The caption is built from the parameter's Name, so a renamed parameter changes which
            // item is looked up.
            Host.ClickMenu(p, "Set multiple " + p.Name + "s");
        }

        [Fact]
        public void CreateTextPlacesJustifiedMaskedTextInTheTypedFontAndBakesTextOrDot()
        {
            var rhino = Host.NewRhino();
            var c = new Text_Create();
            var doc = Host.Place(c);
            c.Feed(0, new Plane(new Point3d(1, 2, 0), Vector3d.ZAxis));
            c.Feed(1, "Hello");
            c.Feed(2, 2.0);
            c.Feed(3, new GH_Colour(System.Drawing.Color.Green));
            c.Feed(4, 10);
            // Enable Mask is a toggle, and this first click turns it on, as MaskEnabled shows
            // below.
            Host.ClickMenu(c, "Enable Mask");
            var box = Host.Items(c.BuildContextMenu().Items).OfType<GH_MenuTextBox>().Single();
            // The font is typed into the menu's only text box and committed with Return, as a user
            // would.
            box.Text = "Arial";
            box.PerformKeyDown(Keys.Return);
            var t = (GH_Text)c.Out(0).Single();
            Assert.Equal("TopCenter", c.Message);
            Assert.Equal(new Point3d(1, 2, 0), t.Value.Plane.Origin);
            Assert.Equal(("Hello", 2.0, TextJustification.TopCenter, "Arial"), (t.Text, t.Value.TextHeight, t.Value.Justification, t.Value.Font.FamilyName));
            Assert.Equal(System.Drawing.Color.Green, t.TextColor);
            Assert.True(t.Value.MaskEnabled);
            Assert.Equal(1.0, t.Value.MaskOffset);

            var ids = new List<Guid>();
            ((Param_Text)c.Params.Output[0]).BakeGeometry(rhino, ids);
            // BakeGeometry appends each new object's id to ids, so the first bake's text is
            // ids[0].
            Assert.Equal("Hello", ((TextObject)rhino.Objects.FindId(ids[0])).TextGeometry.PlainText);
            // After the dot-text item, the next bake appends a TextDot at the plane origin as
            // ids[1].
            Host.ClickMenu(c, Res("t_DotText"));
            ((Param_Text)c.Params.Output[0]).BakeGeometry(rhino, ids);
            var dot = (TextDot)rhino.Objects.FindId(ids[1]).Geometry;
            Assert.Equal(("Hello", new Point3d(1, 2, 0)), (dot.Text, dot.Point));
        }

        [Fact]
        public void CreateTextWithEnhancedUnicodeRevisesTheTextAndKeepsTheTypedOne()
        {
            var rhino = Host.NewRhino();
            var c = new Text_Create();
            var doc = Host.Place(c);
            c.Feed(0, Plane.WorldXY);
            var typed = "{\"Str\":\"\\u0041$1$2\",\"Int\":96}-{\"Str\":\"\\ud835\\udc00\"}";
            c.Feed(1, typed);
            // The finally block closes the static gate even when an assertion fails.
            try
            {
                Host.ClickMenu(c, Res("t_Enhanced_Unicode"));
                var t = (GH_Text)c.Out(0).Single();
                Assert.Equal("Aab\U0001D400", t.Text);
                // ToString shows the typed text after the ▫ mark, not the revised one.
                Assert.Equal("▫ " + typed, t.ToString());
                // The typed text is also kept on the entity as its Content user string.
                Assert.Equal(typed, t.Value.GetUserString("Content"));
                // Text that is not made of whole sections passes through unchanged while the gate
                // is still open.
                c.Feed(1, "plain - {text}");
                c.ExpireSolution(true);
                Assert.Equal("plain - {text}", ((GH_Text)c.Out(0).Single()).Text);
            }
            finally { GH_Text.ActivateUTFGate(false); }
        }

        [Fact]
        public void CreateTextWithStyleMakesTheMissingStyleAndOffersStyleNames()
        {
            var rhino = Host.NewRhino();
            var c = new Text_Create_WithStyle();
            var doc = Host.Place(c);
            c.Feed(0, new Plane(new Point3d(0, 5, 0), Vector3d.ZAxis));
            c.Feed(1, "abc");
            // Big is named before any such style exists, and solving must add it to the document.
            c.Feed(2, "Big");
            doc.Solve();
            var t = (GH_Text)c.Out(0).Single();
            Assert.NotNull(rhino.DimStyles.FindName("Big"));
            Assert.Equal(("abc", "Big", new Point3d(0, 5, 0)), (t.Text, t.StyleName, t.Value.Plane.Origin));
            // Double-click wires a value list into input 2, listing the document's styles, Default
            // first.
            Host.DoubleClick(c);
            var list = (GH_ValueList)c.Params.Input[2].Sources.Single();
            Assert.Equal(new[] { "Default", "Big" }, list.ListItems.Select(i => i.Name));
        }

        [Fact]
        public void EditTextCommitsContentHeightAndStyleOfTextsAndDotsAtTheNextSolutionEachOfOneTextAndSkipsNoText()
        {
            var rhino = Host.NewRhino();
            var text = AddText(rhino, "old", 1, Point3d.Origin);
            var dot = rhino.Objects.AddTextDot("dot", new Point3d(3, 0, 0));
            var c = new Text_EditStyle();
            var doc = Host.Place(c);
            Pick(c.Params.Input[0], text, dot);
            // One content per picked object, in pick order: new for the text, DOT for the dot.
            c.Feed(1, "new", "DOT");
            c.Feed(2, 4.0);
            // A solution alone leaves the objects as they were; edits wait for the button.
            doc.Solve();
            Assert.Equal("old", ((TextObject)rhino.Objects.FindId(text)).TextGeometry.PlainText);
            // The press commits on the next solution: the text takes new at height 4, and the dot
            // DOT at font height 4.
            Host.PressButton(c);
            doc.Solve();
            var edited = ((TextObject)rhino.Objects.FindId(text)).TextGeometry;
            Assert.Equal(("new", 4.0), (edited.PlainText, edited.TextHeight));
            var d = (TextDot)rhino.Objects.FindId(dot).Geometry;
            Assert.Equal(("DOT", 4), (d.Text, d.FontHeight));
            // Both objects' edits land in a single undo record.
            Assert.Single(rhino.UndoRecords);

            c.Feed(1, "styled");
            // The text takes the style Named, and its content changes in the same commit.
            c.Feed(3, "Named");
            Host.PressButton(c);
            doc.Solve();
            edited = ((TextObject)rhino.Objects.FindId(text)).TextGeometry;
            Assert.Equal(("styled", "Named"), (edited.PlainText, edited.DimensionStyle.Name));

            // One text with two style names writes both; an object that is no text is skipped.
            Pick(c.Params.Input[0], text);
            // Two style names for one picked text; the check below looks only for S1.
            c.Feed(3, "S1", "S2");
            Host.PressButton(c);
            doc.Solve();
            Assert.NotNull(rhino.DimStyles.FindName("S1"));
            // A line id replaces the input, and pressing and solving must finish without throwing,
            // which is all this step checks.
            c.Feed(0, rhino.Objects.AddLine(new Line(Point3d.Origin, new Point3d(1, 0, 0))));
            Host.PressButton(c);
            doc.Solve();
        }

        [Fact]
        public void StyleFromTextWritesTheTextsStyleIntoTheNamedStyleAndAppliesIt()
        {
            var rhino = Host.NewRhino();
            var text = AddText(rhino, "big", 3, Point3d.Origin);
            var dot = rhino.Objects.AddTextDot("dot", Point3d.Origin);
            var c = new Text_To_Style();
            var doc = Host.Place(c);
            c.Feed(1, "FromText");
            Pick(c.Params.Input[0], text, dot);
            // Picking a text and a dot and solving does not yet create the style.
            doc.Solve();
            Assert.Null(rhino.DimStyles.FindName("FromText"));
            // The press writes the text's height 3 into a new FromText style and restyles the text
            // to it; the dot adds no style, leaving two in the document.
            Host.PressButton(c);
            doc.Solve();
            var style = rhino.DimStyles.FindName("FromText");
            Assert.Equal(3.0, style.TextHeight);
            var t = ((TextObject)rhino.Objects.FindId(text)).TextGeometry;
            Assert.Equal((style.Id, 3.0), (t.DimensionStyleId, t.TextHeight));
            Assert.Equal(2, rhino.DimStyles.Count);
        }
    
        [Fact]
        public void StyleFromTextWritesEachNameOfOneTextSkipsItemsThatAreNoTextAndTakesUnbakedTexts()
        {
            var rhino = Host.NewRhino();
            var text = AddText(rhino, "big", 3, Point3d.Origin);
            var make = new Text_Create();
            var c = new Text_To_Style();
            var doc = Host.Place(make, c);
            Pick(c.Params.Input[0], text);
            // Two names for one picked text: each style gets the text's height, 3.
            c.Feed(1, "A", "B");
            Host.PressButton(c);
            doc.Solve();
            Assert.Equal(new double?[] { 3, 3 }, new[] { "A", "B" }.Select(n => rhino.DimStyles.FindName(n)?.TextHeight));

            // A line is no text; solving with it must raise no error message.
            c.Feed(0, rhino.Objects.AddLine(new Line(Point3d.Origin, new Point3d(1, 0, 0))));
            c.ExpireSolution(true);
            Assert.Empty(c.RuntimeMessages(GH_RuntimeMessageLevel.Error));

            // An unbaked text writes its style and restyles nothing.
            make.Feed(0, Plane.WorldXY);
            make.Feed(1, "t");
            make.Feed(2, 2.0);
            // Once wired, input 0 reads the created text instead of the line fed before.
            c.Params.Input[0].AddSource(make.Params.Output[0]);
            c.Feed(1, "Inline");
            // Expiring the create component passes its unbaked text on; the press then writes an
            // Inline style with that text's height 2.
            make.ExpireSolution(true);
            Host.PressButton(c);
            doc.Solve();
            Assert.Equal(2.0, rhino.DimStyles.FindName("Inline").TextHeight);
        }

        [Fact]
        public void GroupByPatternSplitsMatchedByKeyFromUnmatched()
        {
            Host.NewRhino();
            var c = new Text_Group_Pattern();
            var doc = Host.Place(c);
            c.Feed(0, "A1", "b2", "a3", "xx");
            c.Feed(1, "[ab]");
            // The pattern [ab] matches b2 and a3 but not A1, so A1 and xx go to the unmatched
            // output 1.
            doc.Solve();
            // The keys are the matched text, in input order: b then a.
            Assert.Equal(new[] { "b", "a" }, c.OutText(2));
            Assert.Equal(new[] { "A1", "xx" }, c.Out(1).Select(t => ((GH_Text)t).Text));
            c.Feed(2, true);
            c.ExpireSolution(true);
            // With true on input 2, A1 matches too, but A and a stay separate keys, so there are
            // three.
            Assert.Equal(new[] { "A", "b", "a" }, c.OutText(2));
            // Output 0 has one branch per key, {0;0} to {0;2}.
            Assert.Equal(new[] { "{0;0}", "{0;1}", "{0;2}" }, c.Params.Output[0].VolatileData.Paths.Select(p => p.ToString()));
            Assert.Equal(new[] { "xx" }, c.Out(1).Select(t => ((GH_Text)t).Text));
        }

        [Fact]
        public void GroupByPropertyGroupsByEachOfTheEightModes()
        {
            var rhino = Host.NewRhino();
            var l2 = rhino.Layers.Add("L2", System.Drawing.Color.Blue);
            rhino.DimStyles.Add("S2");
            // The colour is taken from the object, so each text carries its own red or blue apart
            // from its layer's colour.
            ObjectAttributes Att(int layer, System.Drawing.Color col) => new ObjectAttributes { LayerIndex = layer, ColorSource = ObjectColorSource.ColorFromObject, ObjectColor = col };
            var t1 = AddText(rhino, "a", 1, Point3d.Origin, Att(0, System.Drawing.Color.Red));
            // This text uses style index 1 (S2) and points its x axis along Y, so its direction
            // differs from the others.
            var t2 = AddText(rhino, "a", 2, Point3d.Origin, Att(l2, System.Drawing.Color.Red), 1, Vector3d.YAxis);
            var t3 = AddText(rhino, "b", 1, Point3d.Origin, Att(l2, System.Drawing.Color.Blue));
            var c = new Text__Group();
            var doc = Host.Place(c);
            Pick(c.Params.Input[0], t1, t2, t3);
            var keys = new List<string>();
            for (int mode = 0; mode < 8; mode++)
            {
                // Mode is fed to input 1; the message names the mode, and the line records each
                // branch's key, then its texts as content plus height.
                c.Feed(1, mode);
                c.ExpireSolution(true);
                keys.Add(c.Message + ": " + string.Join(" | ", c.Params.Output[0].VolatileData.Paths.Select(p =>
                    c.Params.Output[1].VolatileData.get_Branch(p)[0] + " = " + string.Join(",", c.Params.Output[0].VolatileData.get_Branch(p).Cast<GH_Text>().Select(t => t.Text + t.Value.TextHeight)))));
            }
            // Groups keep first-seen order, so a1's key comes first; font face and font family
            // give one group, since all three share Regular and Arial.
            Assert.Equal(new[] {
                "Style: Default = a1,b1 | S2 = a2",
                "Font-Size: 1 = a1,b1 | 2 = a2",
                "Content: a = a1,a2 | b = b1",
                "Direction: 1,0,0 = a1,b1 | 0,1,0 = a2",
                "Font-Face: Regular = a1,a2,b1",
                "Font-Family: Arial = a1,a2,b1",
                "Color: Color [Red] = a1,a2 | Color [Blue] = b1",
                "Layer: Default = a1 | L2 = a2,b1" }, keys);
        }

        [Fact]
        public void GroupByLayerTakesTheAttributesOfAnUnbakedText()
        {
            var rhino = Host.NewRhino();
            rhino.Layers.Add("L2", System.Drawing.Color.Blue);
            var make = new Text_Create();
            var c = new Text__Group();
            var doc = Host.Place(make, c);
            c.Params.Input[0].AddSource(make.Params.Output[0]);
            make.Feed(0, Plane.WorldXY);
            make.Feed(1, "a");
            // The attribute puts the unbaked text on layer index 1, which is L2 because Default
            // holds index 0.
            make.Feed(3, new GH_Attribute(new ObjectAttributes { LayerIndex = 1 }));
            // Mode 7 is Layer, as the mode loop above shows.
            c.Feed(1, 7);
            doc.Solve();
            Assert.Equal(new[] { "L2" }, c.OutText(1));
        }

        [Fact]
        public void ExplodeTextGivesPlaneTypedTextSizeAndStyleOfAWiredText()
        {
            Host.NewRhino();
            var make = new Text_Create();
            var c = new Tools_ExplodText();
            var doc = Host.Place(make, c);
            c.Params.Input[0].AddSource(make.Params.Output[0]);
            make.Feed(0, new Plane(new Point3d(4, 0, 0), Vector3d.ZAxis));
            // Section $1 with Int 64 revises to A, 64+1, which the last assertion checks on make's
            // output.
            make.Feed(1, "{\"Str\":\"$1\",\"Int\":64}");
            make.Feed(2, 3.0);
            try
            {
                // Opening the gate re-solves make, yet the explode's output 1 still gives the
                // typed text, not the revised A.
                Host.ClickMenu(make, Res("t_Enhanced_Unicode"));
                Assert.Equal(new Point3d(4, 0, 0), ((GH_Plane)c.Out(0).Single()).Value.Origin);
                Assert.Equal(new[] { "{\"Str\":\"$1\",\"Int\":64}" }, c.OutText(1));
                Assert.Equal(3.0, ((GH_Number)c.Out(2).Single()).Value);
                // Output 4 gives the style name, Default here.
                Assert.Equal(new[] { "Default" }, c.OutText(4));
                Assert.Equal("A", ((GH_Text)make.Out(0).Single()).Text);
            }
            finally { GH_Text.ActivateUTFGate(false); }
        }

        [Fact]
        public void ComputeFormulaOnCreateTextsOutputGivesTheComputedTextDownstream()
        {
            var rhino = Host.NewRhino();
            var rect = rhino.Objects.AddRectangle(new Rectangle3d(Plane.WorldXY, 2, 3));
            var make = new Text_Create();
            var text = new Grasshopper.Kernel.Parameters.Param_String();
            Host.Place(make, text);
            text.AddSource(make.Params.Output[0]);
            make.Feed(0, Plane.WorldXY);
            // The field names the rectangle by its id; Area of a 2 by 3 rectangle is 6, shown with
            // two decimals.
            make.Feed(1, $"A=%<Area(\"{rect}\")>%");
            // The menu item sits on make's output parameter, not on the component.
            Host.ClickMenu(make.Params.Output[0], "Compute Formula");
            Assert.Equal(new[] { "▫ A=6.00" }, make.OutText(0));
            // The Param_String downstream gets the same computed text, so the computed value is
            // what the wire carries.
            Assert.Equal(new[] { "▫ A=6.00" }, text.VolatileData.AllData(false).Select(t => t.ToString()));
        }

        [Fact]
        public void TextParamPicksPreviewsComputesFieldsShowsRoughTextCastsAndRoundTrips()
        {
            var rhino = Host.NewRhino();
            var rect = rhino.Objects.AddRectangle(new Rectangle3d(Plane.WorldXY, 2, 3));
            var att = new ObjectAttributes();
            att.SetUserString("Key", "v");
            rhino.Objects.ModifyAttributes(rect, att, true);
            // Four fields on one rectangle: Area 6, Length 10, the Key user string v, and Volume,
            // which the computed text shows as _.
            var field = $"%<Area(\"{rect}\")>% / %<Length(\"{rect}\")>% / %<UserText(\"{rect}\",\"Key\")>% / %<Volume(\"{rect}\")>%";
            var text = AddText(rhino, field, 2, Point3d.Origin);
            var shown = TextEntity.Create("shown", Plane.WorldXY, rhino.DimStyles[0], false, 0, 0);
            // The entity shows one text and keeps another under Content; Param_Text shows the
            // Content one until Rough UTF is on.
            shown.SetUserString("Content", "typed");
            var rough = rhino.Objects.AddText(shown);
            var dot = rhino.Objects.AddTextDot("dot", new Point3d(5, 0, 0));
            var p = new Param_Text();
            var number = new Grasshopper.Kernel.Parameters.Param_Number();
            var guid = new Grasshopper.Kernel.Parameters.Param_Guid();
            var doc = Host.Place(p, number, guid);
            number.AddSource(p);
            guid.AddSource(p);
            Pick(p, text, rough, dot);
            // Picked items carry the ▪ mark, where component outputs carry ▫, and the fields stay
            // raw before Compute Formula.
            Assert.Equal(new[] { "▪ " + field, "▪ typed", "▪ dot" }, p.VolatileData.AllData(false).Select(t => t.ToString()));
            Host.ClickMenu(p, "Compute Formula");
            Host.ClickMenu(p, "Rough UTF");
            Assert.Equal(new[] { "▪ 6.00 / 10.00 / v / _", "▪ shown", "▪ dot" }, p.VolatileData.AllData(false).Select(t => t.ToString()));
            // Cast to numbers, each item gives its height: 2 for the field text, 1 for the text at
            // style 0's height, and 14 for the dot's font height.
            Assert.Equal(new[] { 2.0, 1.0, 14.0 }, number.VolatileData.AllData(false).Select(n => ((GH_Number)n).Value));
            // Cast to ids, each item gives its Rhino object id, in pick order.
            Assert.Equal(new[] { text, rough, dot }, guid.VolatileData.AllData(false).Select(n => ((GH_Guid)n).Value));

            var pipeline = new DisplayPipeline();
            // The pipeline's Calls list is read back: the two texts are drawn as 3D text and the
            // dot as a dot, in item order.
            p.DrawViewportMeshes(new GH_PreviewArgs(new RhinoViewport(), pipeline));
            Assert.Equal(new[] { "Draw3dText", "Draw3dText", "DrawDot" }, pipeline.Calls.Select(k => k.Method));

            var loose = new GH_Text(TextEntity.Create("loose", new Plane(new Point3d(7, 0, 0), Vector3d.ZAxis), rhino.DimStyles[0], false, 0, 0));
            // A text built in memory and the dot picked from Rhino each go through an XML archive.
            foreach (var goo in new[] { loose, (GH_Text)p.VolatileData.AllData(false).Last() })
            {
                var archive = new GH_Archive();
                archive.AppendObject(goo, "t");
                var read = new GH_Archive();
                read.Deserialize_Xml(archive.Serialize_Xml());
                var back = new GH_Text();
                Assert.True(read.ExtractObject(back, "t"));
                // A referenced item is reloaded from the Rhino document before the comparison.
                if (back.IsReferencedGeometry) back.LoadGeometry(rhino);
                Assert.Equal((goo.ReferenceID, goo.IsDot, goo.Text, goo.Value.Plane.Origin), (back.ReferenceID, back.IsDot, back.Text, back.Value.Plane.Origin));
            }
        }

        [Fact]
        public void TextParamBakesItsTextsPastAnItemThatIsNoText()
        {
            var rhino = Host.NewRhino();
            var line = rhino.Objects.AddLine(new Line(Point3d.Origin, new Point3d(1, 0, 0)));
            var p = new Param_Text();
            var doc = Host.Place(p);
            // The line comes before the text, so the bake has to pass an item that is no text.
            Host.SetData(p, line, AddText(rhino, "t", 1, Point3d.Origin));
            doc.Solve();
            var ids = new List<Guid>();
            p.BakeGeometry(rhino, ids);
            // Only the text is baked, so ids holds exactly one id.
            Assert.Equal("t", ((TextObject)rhino.Objects.FindId(ids.Single())).TextGeometry.PlainText);
        }

        [Fact]
        public void TextParamReopensWithItsComputeFormulaAndRoughUtfOptions()
        {
            Host.NewRhino();
            var p = new Param_Text();
            Host.Place(p);
            // Compute Formula is turned on and Rough UTF left off; both states must survive
            // writing and reading the archive.
            Host.ClickMenu(p, "Compute Formula");
            var archive = new GH_Archive();
            archive.AppendObject(p, "p");
            var read = new GH_Archive();
            read.Deserialize_Xml(archive.Serialize_Xml());
            var back = new Param_Text();
            Assert.True(read.ExtractObject(back, "p"));
            var menu = Host.Items(back.BuildContextMenu().Items).OfType<ToolStripMenuItem>().ToList();
            Assert.Equal((true, false), (menu.Single(i => i.Text == "Compute Formula").Checked, menu.Single(i => i.Text == "Rough UTF").Checked));
        }

        [Fact]
        public void ReviseTurnsOnlyWholeSectionListsIntoTheirTextAndFieldsComputeEachField()
        {
            Host.NewRhino();
            // Revise changes a string only when all of it is sections joined by a bare -; the
            // third case, joined by " - ", plain text and the empty string come back as typed.
            foreach (var (typed, revised) in new[] {
                ("{\"Str\":\"\\u0048i, \\\"x\\\"\"}", "Hi, \"x\""),
                ("{\"Str\":\"$1$3\",\"Int\":64}-{\"Str\":\"-\\ud835\\udc01\",\"Int\":2}", "AC-\U0001D401"),
                ("{\"Str\":\"$1\",\"Int\":64} - {\"Str\":\"x\"}", "{\"Str\":\"$1\",\"Int\":64} - {\"Str\":\"x\"}"),
                ("a-b $1 \\u0041", "a-b $1 \\u0041"),
                ("", "") })
                Assert.Equal(revised, LegoPod.Misc.UTF_Gate.Revise(typed));

            var rhino = RhinoDoc.ActiveDoc;
            var line = rhino.Objects.AddLine(new Line(Point3d.Origin, new Point3d(3, 4, 0)));
            var goo = new GH_Text();
            // Casting a string computes each field: both Lengths of the 3-4-5 line give 5, Area
            // gives 0.00, an unknown id gives 0.00, and an unquoted argument stays as typed.
            Assert.True(goo.CastFrom(new GH_String($"L=%<Length(\"{line}\")>% L=%<Length(\"{line}\")>% A=%<Area(\"{line}\")>% %<Length(\"{Guid.NewGuid()}\")>% %<Length(x)>%")));
            Assert.Equal("L=5.00 L=5.00 A=0.00 0.00 %<Length(x)>%", goo.Text);

            var dot = new GH_Text();
            // Casting a dot's id gives a text marked as a dot, holding the dot's text.
            Assert.True(dot.CastFrom(rhino.Objects.AddTextDot("d", Point3d.Origin)));
            Assert.Equal(("d", true), (dot.Text, dot.IsDot));
        }
    }
}
