/*
 * xUnit tests drive the hatch components and params through the Host harness against a fresh Rhino
 * document each time. They cover building hatches from curves, editing and exploding Rhino
 * hatches, previews, picking from Rhino, pattern params and archive round trips. The helpers build
 * test squares, add hatches to the Rhino document, read the geometry back, gather a param's data
 * and record draw calls in order. GH_Hatch.ColoredView and DetaiedView are static, so a value one
 * test sets is still in place for the tests that run after it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using LegoPod.Hatch;
using LegoPod.Params;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Xunit;

namespace LegoPod.Tests
{
    public class HatchTests
    {
        /// <summary>
        /// Five points with the last equal to the first make a closed square from (x, x) with side
        /// size. Square(0, 2) has area 4 and perimeter 8, and Square(5, 1) has area 1 and perimeter
        /// 4.
        /// </summary>
        static Curve Square(double x, double size) =>
            new PolylineCurve(new[] { new Point3d(x, x, 0), new Point3d(x + size, x, 0), new Point3d(x + size, x + size, 0), new Point3d(x, x + size, 0), new Point3d(x, x, 0) });

        /// <summary>A hatch added to the Rhino document.</summary>
        static Guid AddHatch(RhinoDoc rhino, int pattern, params Curve[] loops) =>
            rhino.Objects.AddHatch(Rhino.Geometry.Hatch.Create(loops, pattern, 0, 1, 0.001)[0]);

        /// <summary>
        /// The direct cast throws if the id belongs to an object that is not a hatch.
        /// </summary>
        static Rhino.Geometry.Hatch HatchIn(RhinoDoc rhino, Guid id) => ((HatchObject)rhino.Objects.FindId(id)).HatchGeometry;

        /// <summary>
        /// AllData(true) skips null items, and Cast throws if any remaining item is not a GH_Hatch.
        /// </summary>
        static List<GH_Hatch> Hatches(IGH_Param p) => p.VolatileData.AllData(true).Cast<GH_Hatch>().ToList();

        /// <summary>
        /// The assertion message carries the target type's name, so a failure shows which
        /// conversion was refused.
        /// </summary>
        static T Cast<T>(IGH_Goo g)
        {
            Assert.True(g.CastTo(out T t), typeof(T).Name);
            return t;
        }

        /// <summary>The param's preview as Grasshopper draws it: wires, then meshes.</summary>
        static List<DrawCall> Draw(Param_Hatch p)
        {
            var pipeline = new DisplayPipeline();
            var args = new GH_PreviewArgs(new RhinoViewport(), pipeline);
            p.DrawViewportWires(args);
            p.DrawViewportMeshes(args);
            // Calls collects both passes, so the expected method strings list the wire calls
            // before the mesh calls.
            return pipeline.Calls;
        }

        /// <summary>
        /// Joining the names with spaces lets a test compare the whole draw order as one string.
        /// </summary>
        static string Methods(List<DrawCall> calls) => string.Join(" ", calls.Select(c => c.Method));

        [Fact]
        public void CreateHatchBuildsHatchesFromClosedCurvesAndDoubleClickListsThePatterns()
        {
            var rhino = Host.NewRhino();
            var c = new CreateHatch();
            var doc = Host.Place(c);
            // The open line cannot bound a hatch, so only the two squares give output, with areas
            // 4 and 1.
            c.Feed(0, Square(0, 2), Square(5, 1), new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 1, 0)));
            // The pattern is given by name. In the pattern table checked further down, "Grid" sits
            // third, which is why PatternIndex reads 2.
            c.Feed(1, "Grid");
            c.Feed(2, 0.5);
            c.Feed(3, 2.0);
            c.Feed(4, new Point3d(1, 1, 0));
            c.Feed(5, new GH_Colour(Color.Red));
            doc.Solve();
            var hs = Hatches(c.Params.Output[0]);
            // Rounding to nine places removes floating-point noise from the computed areas.
            Assert.Equal(new[] { 4.0, 1.0 }, hs.Select(h => Math.Round(h.Body.GetArea(), 9)));
            Assert.All(hs, h =>
            {
                Assert.Equal(2, h.Value.PatternIndex);
                Assert.Equal(0.5, h.Rotation);
                Assert.Equal(2.0, h.Scale);
                Assert.Equal(new Point3d(1, 1, 0), h.Value.BasePoint);
                Assert.Equal(Color.Red.ToArgb(), h.Col.ToArgb());
            });

            // A double click puts a value list on input 1 holding the document's pattern names in
            // table order.
            Host.DoubleClick(c);
            var list = (GH_ValueList)c.Params.Input[1].Sources.Single();
            Assert.Equal(new[] { "Solid", "Hatch1", "Grid" }, list.ListItems.Select(i => i.Name));
            // Picking Hatch1 in the list re-solves the component, so every output now has pattern
            // index 1.
            Host.ClickMenu(list, "Hatch1");
            Assert.All(Hatches(c.Params.Output[0]), h => Assert.Equal(1, h.Value.PatternIndex));

            var ids = new List<Guid>();
            ((Param_Hatch)c.Params.Output[0]).BakeGeometry(rhino, ids);
            Assert.Equal(2, rhino.Objects.Count);
            Assert.Equal(new[] { 8.0, 4.0 }, ids.Select(id => Math.Round(HatchIn(rhino, id).Get3dCurves(true)[0].GetLength(), 9)));
            Assert.All(ids, id => Assert.Equal(1, HatchIn(rhino, id).PatternIndex));
        }

        [Fact]
        public void CreateHatchSavesTheColoredAndDetailFlags()
        {
            Host.NewRhino();
            // These flags are set before saving and flipped again before loading. Reading them
            // back therefore proves the archive stores them with the component.
            GH_Hatch.ColoredView = false;
            GH_Hatch.DetaiedView = true;
            var archive = new GH_Archive();
            archive.AppendObject(new CreateHatch(), "c");
            var back = new GH_Archive();
            // Going through XML text checks the flags survive a real serialize and parse, not only
            // an in-memory archive.
            back.Deserialize_Xml(archive.Serialize_Xml());
            GH_Hatch.ColoredView = true;
            GH_Hatch.DetaiedView = false;
            Assert.True(back.ExtractObject(new CreateHatch(), "c"));
            Assert.False(GH_Hatch.ColoredView);
            Assert.True(GH_Hatch.DetaiedView);
            GH_Hatch.ColoredView = true;
        }

        [Fact]
        public void CreateHatchFallsBackToSolidAndTheHatchBasePointAndDropsOpenCurves()
        {
            Host.NewRhino();
            var c = new CreateHatch();
            var doc = Host.Place(c);
            // Square(1, 2) lies inside Square(0, 4) and becomes a hole, which gives area 16 - 4 =
            // 12 and two boundaries.
            c.Feed(0, Square(0, 4), Square(1, 2));
            doc.Solve();
            var h = Hatches(c.Params.Output[0]).Single();
            // With only curves fed, the defaults are pattern 0 (Solid), rotation 0, scale 1 and a
            // base point at the hatch plane's origin.
            Assert.Equal(0, h.Value.PatternIndex);
            Assert.Equal(0.0, h.Rotation);
            Assert.Equal(1.0, h.Scale);
            Assert.Equal(h.Value.Plane.Origin, h.Value.BasePoint);
            Assert.Equal(12.0, h.Body.GetArea(), 9);
            Assert.Equal(2, h.Boundaries.Length);

            // An open curve on its own gives no output and no error, so it is dropped silently.
            c.Feed(0, new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 1, 0)));
            c.ExpireSolution(true);
            Assert.Empty(c.Out(0));
            Assert.Empty(c.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        }

        [Fact]
        public void HatchModifyCommitsPatternRotationAndScaleAtTheNextSolution()
        {
            var rhino = Host.NewRhino();
            var a = AddHatch(rhino, 0, Square(0, 2));
            var b = AddHatch(rhino, 2, Square(5, 1));
            var c = new Hatch_Edit();
            var doc = Host.Place(c);
            c.Feed(0, a, b);
            c.Feed(1, "Hatch1");
            c.Feed(2, 0.25);
            doc.Solve();
            // Pressing the button changes nothing right away: hatch a keeps pattern 0 and there is
            // no undo record yet.
            Host.PressButton(c);
            Assert.Equal(0, HatchIn(rhino, a).PatternIndex);
            Assert.Empty(rhino.UndoRecords);

            // The edit is applied on the next solution, to both referenced hatches. Scale was not
            // fed and stays 1.0.
            doc.Solve();
            foreach (var id in new[] { a, b })
            {
                var h = HatchIn(rhino, id);
                Assert.Equal(1, h.PatternIndex);
                Assert.Equal(0.25, h.PatternRotation);
                Assert.Equal(1.0, h.PatternScale);
            }
            // The boundary still measures 8, so editing the pattern leaves the outline alone.
            Assert.Equal(8.0, HatchIn(rhino, a).Get3dCurves(true)[0].GetLength(), 9);
            // The whole edit is one finished undo record, not one per hatch.
            var undo = rhino.UndoRecords.Single();
            Assert.Equal("Heteroptera Hatch_Modify", undo.Description);
            Assert.True(undo.Ended);
        }

        [Fact]
        public void HatchExplodeGivesBoundariesPatternAreaAndLines()
        {
            var rhino = Host.NewRhino();
            var id = AddHatch(rhino, 2, Square(0, 4), Square(1, 2));
            var c = new Hatch_Explode();
            var doc = Host.Place(c);
            c.Feed(0, id);
            doc.Solve();
            // Output 0 lists the outer boundary (perimeter 16) before the hole (perimeter 8).
            Assert.Equal(new[] { 16.0, 8.0 }, c.Out(0).Cast<GH_Curve>().Select(b => Math.Round(b.Value.GetLength(), 9)));
            Assert.Equal(new[] { "Grid" }, c.OutText(1));
            Assert.Equal(new[] { "1" }, c.OutText(2));
            Assert.Equal(new[] { "0" }, c.OutText(3));
            // Outputs 1 to 4 give pattern name, scale, rotation and area as text. The area is 16 -
            // 4 = 12.
            Assert.Equal(new[] { "12" }, c.OutText(4));
            // 16 lines each way at spacing 0.25; the 8 that cross the hole are cut in two.
            var lines = c.Out(5).Cast<GH_Line>().Select(l => l.Value).ToList();
            Assert.Equal(48, lines.Count);
            // Each piece must be horizontal or vertical, with its midpoint inside the outer square
            // and outside the hole. This shows the lines are trimmed to the hatched region.
            Assert.All(lines, l =>
            {
                var m = l.PointAt(0.5);
                Assert.True(Math.Abs(l.From.X - l.To.X) < 1e-9 || Math.Abs(l.From.Y - l.To.Y) < 1e-9);
                Assert.InRange(m.X, 0, 4);
                Assert.InRange(m.Y, 0, 4);
                Assert.False(m.X > 1 && m.X < 3 && m.Y > 1 && m.Y < 3);
            });
        }

        [Fact]
        public void HatchParamPreviewsInColouredAndDetailModesFromItsMenu()
        {
            var rhino = Host.NewRhino();
            var p = new Param_Hatch();
            var doc = Host.Place(p);
            // Two referenced hatches: a Solid one on the 2-unit square and a Grid one on the
            // 1-unit square.
            Host.SetData(p, AddHatch(rhino, 0, Square(0, 2)), AddHatch(rhino, 2, Square(5, 1)));
            doc.Solve();

            // Coloured and detailed: black boundaries and pattern lines; only the solid hatch is shaded.
            var calls = Draw(p);
            // Each hatch draws its boundary, then its pattern lines. Only the Solid hatch gets a
            // shaded body.
            Assert.Equal("DrawCurve DrawLines DrawCurve DrawLines DrawBrepShaded", Methods(calls));
            Assert.Equal(Color.Black, calls[0].Arguments[1]);
            // The Solid hatch sends an empty line array, while the Grid hatch on its 1x1 square
            // sends 8 lines.
            Assert.Equal(new[] { 0, 8 }, calls.Where(d => d.Method == "DrawLines").Select(d => ((Line[])d.Arguments[0]).Length));

            // The Cl menu item toggles the coloured mode and stores the new state in the
            // document's value table under that key.
            Host.ClickMenu(p, Param_Hatch.Cl);
            Assert.False(doc.ValueTable.GetValue(Param_Hatch.Cl, true));
            calls = Draw(p);
            // With colour off, both hatches are shaded and the wire calls come in a different
            // order.
            Assert.Equal("DrawLines DrawCurve DrawLines DrawCurve DrawBrepShaded DrawBrepShaded", Methods(calls));
            // calls[1] is the first boundary curve, now drawn in the default wire colour instead
            // of black.
            Assert.Equal(new GH_PreviewArgs(null, null).WireColour, calls[1].Arguments[1]);

            Host.ClickMenu(p, Param_Hatch.DD);
            // With detail off as well, only the shaded bodies are drawn.
            Assert.Equal("DrawBrepShaded DrawBrepShaded", Methods(Draw(p)));
            Host.ClickMenu(p, Param_Hatch.Cl);
            // Turning colour back on alone does not bring back boundaries or lines while detail
            // stays off.
            Assert.Equal("DrawBrepShaded DrawBrepShaded", Methods(Draw(p)));
            Host.ClickMenu(p, Param_Hatch.DD);
            // After both toggles the static flags are back on, as later preview tests expect.
            Assert.True(GH_Hatch.ColoredView && GH_Hatch.DetaiedView);
        }

        [Fact]
        public void HatchParamPicksRhinoHatchesAndKeepsItsDataWhenThePickIsCancelled()
        {
            var rhino = Host.NewRhino();
            var a = AddHatch(rhino, 1, Square(0, 2));
            var b = AddHatch(rhino, 2, Square(5, 1));
            // The selection puts a plain curve between the two hatches, and the multiple pick
            // keeps only the hatches, in order.
            rhino.Objects.Select(new[] { a, rhino.Objects.AddCurve(Square(3, 1)), b });
            var p = new Param_Hatch();
            Host.Place(p);
            Host.ClickMenu(p, "Set multiple Hatchs");
            Assert.Equal(new[] { a, b }, Hatches(p).Select(h => h.ReferenceID));

            rhino.Objects.UnselectAll();
            // With nothing selected the pick is cancelled and the two existing items stay.
            Host.ClickMenu(p, "Set one Hatch");
            Assert.Equal(2, Hatches(p).Count);

            rhino.Objects.Select(b);
            Host.ClickMenu(p, "Set one Hatch");
            var h = Hatches(p).Single();
            Assert.Equal(b, h.ReferenceID);
            Assert.Equal(2, h.Value.PatternIndex);
            // The Grid hatch draws its boundary and lines but no shaded body.
            Assert.Equal("DrawCurve DrawLines", Methods(Draw(p)));
        }

        [Fact]
        public void PatternParamTakesThePatternFromItsMenuAndFromTheRhinoPrompt()
        {
            Host.NewRhino();
            var p = new Param_Hatch_Pattern();
            Host.Place(p);
            // Menu items are named by a two-digit table index followed by the pattern name.
            Host.ClickMenu(p, "02: Grid");
            Assert.Equal(new[] { "Grid" }, p.VolatileData.AllData(true).Select(i => i.ToString()));
            // The scripted prompt answer 1 picks Hatch1.
            RhinoGet.NextInteger = 1;
            Host.ClickMenu(p, "Set one Hatch Pattern");
            Assert.Equal(new[] { "Hatch1" }, p.VolatileData.AllData(true).Select(i => i.ToString()));
            // Escape on the prompt keeps the pattern.
            Host.ClickMenu(p, "Set one Hatch Pattern");
            Assert.Equal(new[] { "Hatch1" }, p.VolatileData.AllData(true).Select(i => i.ToString()));
        }

        [Fact]
        public void HatchCopyPreviewsItsBoundaryAndBody()
        {
            var rhino = Host.NewRhino();
            var p = new Param_Hatch();
            var doc = Host.Place(p);
            // The source hatch wraps a Rhino object, and the copy built from it must preview the
            // same way.
            var source = new GH_Hatch(rhino.Objects.FindId(AddHatch(rhino, 0, Square(0, 2))) as HatchObject);
            Host.SetData(p, new GH_Hatch(source));
            doc.Solve();
            Assert.Equal("DrawCurve DrawLines DrawBrepShaded", Methods(Draw(p)));
        }

        [Fact]
        public void InvalidHatchesAndPatternsSaveWithTheDefinition()
        {
            var rhino = Host.NewRhino();
            // The custom pattern exists only in this document. The next NewRhino call starts one
            // without it.
            rhino.HatchPatterns.Add(new HatchPattern { Name = "Custom" });
            var p = new Param_Hatch_Pattern();
            Host.SetData(p, "Custom");
            var archive = new GH_Archive();
            archive.AppendObject(p, "p");

            // Reopened where the pattern is missing, the pattern reads invalid and saves again as such.
            Host.NewRhino();
            var q = new Param_Hatch_Pattern();
            Assert.True(archive.ExtractObject(q, "p"));
            archive = new GH_Archive();
            archive.AppendObject(q, "q");
            var r = new Param_Hatch_Pattern();
            Assert.True(archive.ExtractObject(r, "q"));
            Assert.Equal(new[] { "Invalid Pattern" }, r.PersistentData.AllData(true).Select(i => i.ToString()));

            var h = new Param_Hatch();
            // A hatch built from a null reference must still write to an archive without throwing,
            // which is all this test checks.
            Host.SetData(h, new GH_Hatch((ObjRef)null));
            new GH_Archive().AppendObject(h, "h");
        }

        [Fact]
        public void HatchGooCastsAndRoundTripsReferencedAndUnreferencedHatches()
        {
            var rhino = Host.NewRhino();
            var id = AddHatch(rhino, 1, Square(0, 2));
            var p = new Param_Hatch();
            var doc = Host.Place(p);
            // The referenced id and the closed curve become hatches. The open line cannot, so it
            // stays a null item.
            Host.SetData(p, id, new GH_Curve(Square(5, 1)), new GH_Curve(new LineCurve(Point3d.Origin, new Point3d(1, 0, 0))));
            doc.Solve();
            var items = p.VolatileData.AllData(false).ToList();
            // AllData(false) keeps null items, so index 2 holds the failed open-line cast.
            Assert.Null(items[2]);
            var r = (GH_Hatch)items[0];
            var u = (GH_Hatch)items[1];
            Assert.Equal(1, Cast<GH_Integer>(r).Value);
            Assert.Equal(1.0, Cast<GH_Number>(r).Value);
            // A referenced hatch casts to its reference id both as a Guid and through an object
            // attribute.
            Assert.Equal(id, Cast<GH_Guid>(r).Value);
            Assert.Equal(id, Cast<GH_Attribute>(r).Value.ObjectId);
            // An unreferenced hatch has no Rhino object, so the attribute cast is refused.
            Assert.False(((IGH_Goo)u).CastTo(out GH_Attribute _));
            // The curve cast returns the boundary, whose perimeter is 4.
            Assert.Equal(4.0, Cast<GH_Curve>(u).Value.GetLength());
            Assert.Single(Cast<GH_GeometryGroup>(u).Objects);

            var archive = new GH_Archive();
            archive.AppendObject(p, "p");
            var back = new GH_Archive();
            back.Deserialize_Xml(archive.Serialize_Xml());
            var q = new Param_Hatch();
            Assert.True(back.ExtractObject(q, "p"));
            Host.Place(q).Solve();
            var read = Hatches(q);
            // After the round trip the reference id is kept, and the curve-built hatch reads
            // Guid.Empty.
            Assert.Equal(new[] { id, Guid.Empty }, read.Select(h => h.ReferenceID));
            Assert.Equal(1, read[0].Value.PatternIndex);
            // GetBaundary returns the boundary curves and also reports the enclosed area, here 1.
            Assert.Equal(4.0, read[1].GetBaundary(out var area)[0].GetLength());
            Assert.Equal(1.0, area, 9);
            // The referenced Hatch1 hatch draws lines only, while the curve-built hatch is shaded.
            Assert.Equal("DrawCurve DrawLines DrawCurve DrawLines DrawBrepShaded", Methods(Draw(q)));
        }

        [Fact]
        public void PatternGooCastsFromIndexNameAndHatch()
        {
            var rhino = Host.NewRhino();
            var p = new Param_Hatch_Pattern();
            Host.Place(p);
            Host.SetData(p, 2, 1.4, "Hatch1", "Nope", new GH_Hatch(rhino.Objects.FindId(AddHatch(rhino, 2, Square(0, 1))) as HatchObject));
            p.OnPingDocument().Solve();
            // Index 2 gives Grid and the number 1.4 gives Hatch1. The unknown name "Nope" becomes
            // null, and a hatch gives its own pattern, Grid.
            Assert.Equal(new[] { "Grid", "Hatch1", "Hatch1", null, "Grid" }, p.VolatileData.AllData(false).Select(i => i?.ToString()));
            // Pattern goo casts back to its table index.
            Assert.Equal(2, Cast<GH_Integer>(p.VolatileData.AllData(true).First()).Value);

            // Persistent data set here has to survive the archive round trip and reappear as
            // volatile data after solving.
            p.SetPersistentData(new Pattern_Goo(1));
            var archive = new GH_Archive();
            archive.AppendObject(p, "p");
            var q = new Param_Hatch_Pattern();
            Assert.True(archive.ExtractObject(q, "p"));
            Host.Place(q).Solve();
            Assert.Equal(new[] { "Hatch1" }, q.VolatileData.AllData(true).Select(i => i.ToString()));
        }
    }
}
