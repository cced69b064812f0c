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
        static Curve Square(double x, double size) =>
            new PolylineCurve(new[] { new Point3d(x, x, 0), new Point3d(x + size, x, 0), new Point3d(x + size, x + size, 0), new Point3d(x, x + size, 0), new Point3d(x, x, 0) });

        /// <summary>A hatch in the active Rhino document.</summary>
        static Guid AddHatch(RhinoDoc rhino, int pattern, params Curve[] loops) =>
            rhino.Objects.AddHatch(Rhino.Geometry.Hatch.Create(loops, pattern, 0, 1, 0.001)[0]);

        static Rhino.Geometry.Hatch HatchIn(RhinoDoc rhino, Guid id) => ((HatchObject)rhino.Objects.FindId(id)).HatchGeometry;

        static List<DrawCall> Draw(Param_Hatch p)
        {
            var pipeline = new DisplayPipeline();
            var args = new GH_PreviewArgs(new RhinoViewport(), pipeline);
            p.DrawViewportWires(args);
            p.DrawViewportMeshes(args);
            return pipeline.Calls;
        }

        static T Cast<T>(IGH_Goo g)
        {
            Assert.True(g.CastTo(out T t), typeof(T).Name);
            return t;
        }

        static string Calls(List<DrawCall> calls) => string.Join(" ", calls.Select(c => c.Method));

        [Fact]
        public void CreateHatchBuildsHatchesFromClosedCurvesAndDoubleClickListsThePatterns()
        {
            var rhino = Host.NewRhino();
            var c = new CreateHatch();
            var doc = Host.Place(c);
            c.Feed(0, Square(0, 2), Square(5, 1), new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 1, 0)));
            c.Feed(1, "Grid");
            c.Feed(2, 0.5);
            c.Feed(3, 2.0);
            c.Feed(4, new Point3d(1, 1, 0));
            c.Feed(5, new GH_Colour(Color.Red));
            doc.Solve();
            var hs = c.Out(0).Cast<GH_Hatch>().ToList();
            Assert.Equal(2, hs.Count);
            Assert.All(hs, h =>
            {
                Assert.Equal(2, h.Value.PatternIndex);
                Assert.Equal(0.5, h.Rotation);
                Assert.Equal(2.0, h.Scale);
                Assert.Equal(new Point3d(1, 1, 0), h.Value.BasePoint);
                Assert.Equal(Color.Red.ToArgb(), h.Col.ToArgb());
            });
            Assert.Equal(new[] { 4.0, 1.0 }, hs.Select(h => Math.Round(h.Body.GetArea(), 9)));

            Host.DoubleClick(c);
            var list = (GH_ValueList)c.Params.Input[1].Sources.Single();
            Assert.Equal(new[] { "Solid", "Hatch1", "Grid" }, list.ListItems.Select(i => i.Name));
            Host.ClickMenu(list, "Hatch1");
            Assert.All(c.Out(0).Cast<GH_Hatch>(), h => Assert.Equal(1, h.Value.PatternIndex));

            var ids = new List<Guid>();
            ((Param_Hatch)c.Params.Output[0]).BakeGeometry(rhino, ids);
            Assert.Equal(2, ids.Count);
            Assert.All(ids, id => Assert.Equal(1, HatchIn(rhino, id).PatternIndex));
        }

        [Fact]
        public void CreateHatchSavesTheColoredAndDetailFlags()
        {
            Host.NewRhino();
            var c = new CreateHatch();
            GH_Hatch.ColoredView = false;
            GH_Hatch.DetaiedView = true;
            var archive = new GH_Archive();
            archive.AppendObject(c, "c");
            var xml = archive.Serialize_Xml();
            GH_Hatch.ColoredView = true;
            GH_Hatch.DetaiedView = false;
            var back = new GH_Archive();
            back.Deserialize_Xml(xml);
            Assert.True(back.ExtractObject(new CreateHatch(), "c"));
            Assert.False(GH_Hatch.ColoredView);
            Assert.True(GH_Hatch.DetaiedView);
            GH_Hatch.ColoredView = true;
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
            Assert.Equal(0, HatchIn(rhino, a).PatternIndex);

            Host.PressButton(c);
            doc.Solve();
            foreach (var id in new[] { a, b })
            {
                var h = HatchIn(rhino, id);
                Assert.Equal(1, h.PatternIndex);
                Assert.Equal(0.25, h.PatternRotation);
                Assert.Equal(1.0, h.PatternScale);
            }
            Assert.Equal(8.0, HatchIn(rhino, a).Get3dCurves(true)[0].GetLength());
            Console.WriteLine(string.Join("|", rhino.UndoRecords));
        }

        [Fact]
        public void HatchExplodeGivesBoundariesPatternAndLines()
        {
            var rhino = Host.NewRhino();
            var id = AddHatch(rhino, 2, Square(0, 4), Square(1, 2));
            var c = new Hatch_Explode();
            var doc = Host.Place(c);
            c.Feed(0, id);
            doc.Solve();
            Assert.Equal(2, c.Out(0).Count);
            Assert.Equal(new[] { "Grid" }, c.OutText(1));
            Assert.Equal(new[] { "1" }, c.OutText(2));
            Assert.Equal(new[] { "0" }, c.OutText(3));
            Assert.Equal(new[] { "12" }, c.OutText(4));
            var lines = c.Out(5).Cast<GH_Line>().Select(l => l.Value).ToList();
            Console.WriteLine(lines.Count + " " + string.Join(";", lines.Take(5)));
            Assert.NotEmpty(lines);
        }

        [Fact]
        public void HatchParamPreviewsInColouredAndDetailModesFromItsMenu()
        {
            var rhino = Host.NewRhino();
            var solid = AddHatch(rhino, 0, Square(0, 2));
            var grid = AddHatch(rhino, 2, Square(5, 1));
            var p = new Param_Hatch();
            var doc = Host.Place(p);
            Host.SetData(p, solid, grid);
            doc.Solve();
            Console.WriteLine(Calls(Draw(p)));
            Host.ClickMenu(p, Param_Hatch.Cl);
            Assert.False(GH_Hatch.ColoredView);
            Console.WriteLine(Calls(Draw(p)));
            Host.ClickMenu(p, Param_Hatch.DD);
            Console.WriteLine(Calls(Draw(p)));
            Host.ClickMenu(p, Param_Hatch.DD);
            Host.ClickMenu(p, Param_Hatch.Cl);
            Assert.True(GH_Hatch.ColoredView);
        }

        [Fact]
        public void HatchParamPicksRhinoHatches()
        {
            var rhino = Host.NewRhino();
            var a = AddHatch(rhino, 1, Square(0, 2));
            rhino.Objects.AddCurve(Square(5, 1));
            var p = new Param_Hatch();
            var doc = Host.Place(p);
            rhino.Objects.Select(a);
            Host.ClickMenu(p, "Set one Hatch");
            var h = p.VolatileData.AllData(true).Cast<GH_Hatch>().Single();
            Assert.Equal(a, h.ReferenceID);
            Console.WriteLine(Calls(Draw(p)));
        }

        [Fact]
        public void PatternParamMenuAndPrompt()
        {
            Host.NewRhino();
            var p = new Param_Hatch_Pattern();
            var doc = Host.Place(p);
            Host.ClickMenu(p, "02: Grid");
            Assert.Equal(new[] { "Grid" }, p.VolatileData.AllData(true).Select(i => i.ToString()));
            RhinoGet.NextInteger = 1;
            Host.ClickMenu(p, "Set one Hatch Pattern");
            Assert.Equal(new[] { "Hatch1" }, p.VolatileData.AllData(true).Select(i => i.ToString()));
            Host.ClickMenu(p, "Set one Hatch Pattern");
            Console.WriteLine(string.Join(",", p.VolatileData.AllData(true).Select(i => i.ToString())));
        }

        [Fact]
        public void HatchGooCastsAndRoundTripsReferencedAndUnreferencedHatches()
        {
            var rhino = Host.NewRhino();
            var id = AddHatch(rhino, 1, Square(0, 2));
            var p = new Param_Hatch();
            var doc = Host.Place(p);
            Host.SetData(p, id, new GH_Curve(Square(5, 1)), new GH_Curve(new LineCurve(Point3d.Origin, new Point3d(1, 0, 0))));
            doc.Solve();
            var items = p.VolatileData.AllData(false).ToList();
            Assert.Null(items[2]);
            var r = (GH_Hatch)items[0];
            var u = (GH_Hatch)items[1];
            Assert.Equal(1, Cast<GH_Integer>(r).Value);
            Assert.Equal(1.0, Cast<GH_Number>(r).Value);
            Assert.Equal(id, Cast<GH_Guid>(r).Value);
            Assert.Equal(id, Cast<GH_Attribute>(r).Value.ObjectId);
            Assert.False(((IGH_Goo)u).CastTo(out GH_Attribute _));
            Assert.Equal(4.0, Cast<GH_Curve>(u).Value.GetLength());
            Assert.Single(Cast<GH_GeometryGroup>(u).Objects);

            var archive = new GH_Archive();
            archive.AppendObject(p, "p");
            var xml = archive.Serialize_Xml();
            var back = new GH_Archive();
            back.Deserialize_Xml(xml);
            var q = new Param_Hatch();
            Host.Place(q);
            Assert.True(back.ExtractObject(q, "p"));
            q.OnPingDocument().Solve();
            var read = q.VolatileData.AllData(true).Cast<GH_Hatch>().ToList();
            Assert.Equal(id, read[0].ReferenceID);
            Assert.Equal(1, read[0].Value.PatternIndex);
            Assert.Equal(Guid.Empty, read[1].ReferenceID);
            Assert.Equal(4.0, read[1].GetBaundary(out var area)[0].GetLength());
            Assert.Equal(1.0, area, 9);
            Console.WriteLine(Calls(Draw(q)));
        }

        [Fact]
        public void PatternGooCastsFromIndexNameAndHatch()
        {
            var rhino = Host.NewRhino();
            var p = new Param_Hatch_Pattern();
            Host.Place(p);
            Host.SetData(p, 2, 1.4, "Hatch1", "Nope", new GH_Hatch(rhino.Objects.FindId(AddHatch(rhino, 2, Square(0, 1))) as HatchObject));
            p.OnPingDocument().Solve();
            Assert.Equal(new[] { "Grid", "Hatch1", "Hatch1", null, "Grid" }, p.VolatileData.AllData(false).Select(i => i?.ToString()));
            Assert.Equal(2, Cast<GH_Integer>(p.VolatileData.AllData(true).First()).Value);
        }
    }
}
