using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using LegoPod.Params;
using LegoPod.Tools;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace LegoPod.Tests
{
    public class ToolTests
    {
        static Point3d P(double x) => new Point3d(x, 0, 0);

        static List<Guid> Ids(IGH_Component c) => c.Out(0).Select(g => ((GH_Guid)g).Value).ToList();

        static int[] Groups(RhinoDoc rh, Guid id) => rh.Objects.FindId(id).Attributes.GetGroupList() ?? new int[0];

        static GH_Attribute Att(string lable = "", string tag = null)
        {
            var a = new GH_Attribute { Lable = lable };
            // The "_BakeTag_h" entry is the tag QuickBake uses to find and delete earlier bakes.
            if (tag != null) a.SetData("_BakeTag_h", tag);
            return a;
        }

        [Fact]
        public void QuickBakeBakesOnButtonOrLockAndOutputsTheNewIds()
        {
            var rh = Host.NewRhino();
            var qb = new Tools_QuickBake();
            var doc = Host.Place(qb);
            qb.Feed(0, P(1), P(2));
            doc.Solve();
            // Solving alone bakes nothing.
            Assert.Equal(0, rh.Objects.Count);

            Host.PressButton(qb);
            var ids = Ids(qb);
            Assert.Equal(2, ids.Count);
            Assert.Equal(ids, rh.Objects.Select(o => o.Id));
            Assert.Equal(new[] { 1.0, 2.0 }, rh.Objects.Select(o => ((Rhino.Geometry.Point)o.Geometry).Location.X));
            Assert.Contains(rh.UndoRecords, r => r.Description == "Bake!");

            Host.ClickMenu(qb, "Activation Lock");
            // Turning the lock on bakes at once, and each later solution bakes again.
            Assert.Equal(4, rh.Objects.Count);
            qb.ExpireSolution(true);
            Assert.Equal(6, rh.Objects.Count);

            // The lock is saved with the component and restored on reading.
            var archive = new GH_IO.Serialization.GH_Archive();
            archive.AppendObject(qb, "qb");
            var back = new GH_IO.Serialization.GH_Archive();
            back.Deserialize_Xml(archive.Serialize_Xml());
            var read = new Tools_QuickBake();
            Assert.True(back.ExtractObject(read, "qb"));
            // The lock is restored both as the IsLive flag and as the Live state.
            Assert.True(read.IsLive);
            Assert.True(read.Live);

            Host.ClickMenu(qb, "Activation Lock");
            qb.ExpireSolution(true);
            // With the lock off, a solution bakes nothing.
            Assert.Equal(6, rh.Objects.Count);
        }

        /// <summary>The output positions of each group's members, groups in index order.</summary>
        static string Partition(RhinoDoc rh, List<Guid> ids) =>
            string.Join("|", rh.Groups.Select(g => string.Join(",", ids.Select((id, i) => (id, i))
                .Where(x => rh.Objects.FindId(x.id)?.Attributes.GetGroupList()?.Contains(g.Index) == true).Select(x => x.i))));

        static string BakeTwice(string mode)
        {
            var rh = Host.NewRhino();
            var qb = new Tools_QuickBake();
            Host.Place(qb);
            var g = (Param_Geometry)qb.Params.Input[0];
            var a = (Param_Attribute)qb.Params.Input[1];
            for (int b = 0; b < 2; b++)
                for (int i = 0; i < 2; i++)
                {
                    g.PersistentData.Append(new GH_Point(new Point3d(b, i, 0)), new GH_Path(b));
                    // Only the first item of branch {0} is labelled "x"; the other three are "y".
                    a.PersistentData.Append(Att(b + i == 0 ? "x" : "y"), new GH_Path(b));
                }
            Host.ClickMenu(qb, mode);
            // A double-click must keep the chosen mode.
            Host.DoubleClick(qb);
            Host.PressButton(qb);
            var first = Ids(qb);
            Host.PressButton(qb);
            var second = Ids(qb);
            // The second bake's objects are always the last four in the document.
            Assert.Equal(second.OrderBy(i => i), rh.Objects.Skip(rh.Objects.Count - 4).Select(o => o.Id).OrderBy(i => i));
            return qb.Message + " " + rh.Objects.Count + " " + Partition(rh, first.Concat(second).ToList());
        }

        /// <summary>Two bakes of branches {0}: x, y and {1}: y, y (the lables).</summary>
        [Fact]
        public void QuickBakeModesGroupEachBakeAsTheirMenuSays()
        {
            // "No Group" shows no message and bakes 8 objects with no groups.
            Assert.Equal(" 8 ", BakeTwice("No Group"));
            // Replace deletes the first bake, so 4 objects remain and none are grouped.
            Assert.Equal("Replace 4 ", BakeTwice("Replace Previous"));
            Assert.Equal("[Branch] 8 0,1|2,3|4,5|6,7", BakeTwice("Group Each Branch"));
            // Per bake, "x" stands alone and the three "y" items share a group.
            Assert.Equal("[Lable] 8 0|1,2,3|4|5,6,7", BakeTwice("Group By Lable"));
            // Tracking puts the same output position of every bake into one group: even items in
            // one, odd items in the other.
            Assert.Equal("[Tracking] 8 0,2,4,6|1,3,5,7", BakeTwice("Group Tracking"));
            // Order groups items with the same index across branches, per bake: 0 with 2 and 1
            // with 3.
            Assert.Equal("[Order] 8 0,2|1,3|4,6|5,7", BakeTwice("Group By Order"));
            Assert.Equal("[All] 8 0,1,2,3|4,5,6,7", BakeTwice("Group All"));
        }

        [Fact]
        public void QuickBakeDeletesThePreviousBakeOnlyInReplaceMode()
        {
            var rh = Host.NewRhino();
            var qb = new Tools_QuickBake();
            Host.Place(qb);
            qb.Feed(0, P(1));
            Host.ClickMenu(qb, "Replace Previous");
            Host.PressButton(qb);
            var replaced = Ids(qb);
            qb.ExpireSolution(true);
            Host.ClickMenu(qb, "No Group");
            Host.PressButton(qb);
            var kept = replaced.Concat(Ids(qb)).ToList();
            // Leaving Replace mode keeps the replaced bake and adds the new one.
            Assert.Equal(kept, rh.Objects.Select(o => o.Id));
            // Back in Replace mode, the next bake replaces nothing baked before the switch.
            Host.ClickMenu(qb, "Replace Previous");
            Host.PressButton(qb);
            Assert.Equal(kept.Concat(Ids(qb)), rh.Objects.Select(o => o.Id));
        }

        [Fact]
        public void QuickBakeDeletesObjectsCarryingTheBakeTagOfItsAttributes()
        {
            var rh = Host.NewRhino();
            var old = rh.Objects.AddPoint(P(9), Att(tag: "t").Value);
            var other = rh.Objects.AddPoint(P(8), Att(tag: "u").Value);
            var qb = new Tools_QuickBake();
            Host.Place(qb);
            qb.Feed(0, P(1));
            qb.Feed(1, Att(tag: "t"));
            Host.PressButton(qb);
            var first = Ids(qb)[0];
            // The first bake deletes the object that already had tag "t", while tag "u" stays.
            Assert.Null(rh.Objects.FindId(old));
            Host.PressButton(qb);
            // Each later bake deletes the previous one with the same tag.
            Assert.Null(rh.Objects.FindId(first));
            Assert.Equal(new[] { other, Ids(qb)[0] }, rh.Objects.Select(o => o.Id));
        }

        static Vector3d V(IGH_Component c) => ((GH_Vector)c.Out(0)[0]).Value;

        static System.Windows.Forms.NumericUpDown RowSize(IGH_Component c) =>
            (System.Windows.Forms.NumericUpDown)Host.Items(((GH_DocumentObject)c).BuildContextMenu().Items).OfType<GH_MenuCustomControl>().Single().Control;

        [Fact]
        public void OvulateBakesEachRunIntoTheNextGridCellWithItsFrame()
        {
            var rh = Host.NewRhino();
            var ov = new Tools_Ovulation();
            var doc = Host.Place(ov);
            ov.Feed(0, new Point3d(1, 1, 0));
            ov.Feed(2, new Rectangle3d(Plane.WorldXY, 10, 5));
            doc.Solve();
            Assert.Equal(0, rh.Objects.Count);

            Host.PressButton(ov);
            // Cell offsets are multiples of the boundary size, 10 by 5.
            Assert.Equal(new Vector3d(10, 0, 0), V(ov));
            Assert.Equal("1", ov.OutText(1)[0]);
            Assert.Equal(new Point3d(10, 0, 0), ((GH_Rectangle)ov.Out(2)[0]).Value.Corner(0));
            var objs = rh.Objects.ToList();
            // The point at (1, 1) moves by the cell offset of (10, 0).
            Assert.Equal(new Point3d(11, 1, 0), ((Rhino.Geometry.Point)objs[0].Geometry).Location);
            Assert.Equal(new Point3d(10, 0, 0), objs[1].Geometry.GetBoundingBox(true).Min);
            Assert.Equal(new Point3d(20, 5, 0), objs[1].Geometry.GetBoundingBox(true).Max);
            // The point joins group 0 and a named group 1; the boundary copy joins only group 0.
            Assert.Equal(new[] { 0, 1 }, Groups(rh, objs[0].Id));
            Assert.Equal(new[] { 0 }, Groups(rh, objs[1].Id));
            // Group names are "Ovulate " plus the iteration and the key; the layer index is 0
            // here.
            Assert.Equal("Ovulate 1-0", rh.Groups[1].Name);

            RowSize(ov).Value = 2;
            Host.ClickMenu(ov, "Activation Lock");
            // With row size 2, iteration 2 wraps to the second row.
            Assert.Equal(new Vector3d(0, 5, 0), V(ov));
            Host.DoubleClick(ov);
            // The double-click bakes again at the cell of iteration 1, adding two objects.
            Assert.Equal(new Vector3d(10, 0, 0), V(ov));
            Assert.Equal(6, rh.Objects.Count);
        }

        [Fact]
        public void OvulateCellsFollowIterationAndRowSizeAndItsMenusSetTheGroups()
        {
            var rh = Host.NewRhino();
            var ov = new Tools_Ovulation();
            Host.Place(ov);
            ov.Feed(0, P(0), P(1), P(2));
            ov.Feed(1, new GH_Attribute("a"), new GH_Attribute("b"), new GH_Attribute("a"));
            ov.Feed(2, new Rectangle3d(Plane.WorldXY, 10, 5));
            var menu = Host.Items(ov.BuildContextMenu().Items).OfType<System.Windows.Forms.ToolStripMenuItem>().ToList();
            Assert.True(menu.Single(i => i.Text == "Group All").Checked);
            Assert.True(menu.Single(i => i.Text == "By Layer").Checked);
            RowSize(ov).Value = 3;
            Host.ClickMenu(ov, "Activation Lock");
            var cells = new List<Vector3d>();
            foreach (var n in new[] { 0, 2, 4, 8 })
            {
                ov.Feed(3, n);
                ov.ExpireSolution(true);
                cells.Add(V(ov));
            }
            // The cell is (n mod row × 10, n div row × 5): with row size 3, n = 4 gives (10, 5)
            // and n = 8 gives (20, 10).
            Assert.Equal(new[] { new Vector3d(0, 0, 0), new Vector3d(20, 0, 0), new Vector3d(10, 5, 0), new Vector3d(20, 10, 0) }, cells);

            Host.ClickMenu(ov, "By Name");
            Assert.Equal("[ Group by Name ]", ov.Message);
            Assert.Equal(new[] { "Ovulate 8-a", "Ovulate 8-b" }, rh.Groups.Skip(rh.Groups.Count - 2).Select(g => g.Name));
            // By Name splits the three items into "a" with two members and "b" with one.
            Assert.Equal(2, rh.Groups.GroupMembers(rh.Groups.Count - 2).Length);
            Host.ClickMenu(ov, "Group All");
            Host.ClickMenu(ov, "None");
            Assert.Equal("None", ov.Message);
            var groups = rh.Groups.Count;
            ov.ExpireSolution(true);
            // With grouping set to None, a solution adds no group.
            Assert.Equal(groups, rh.Groups.Count);

            RowSize(ov).Value = 5;
            var escape = typeof(System.Windows.Forms.Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var box = RowSize(ov);
            box.Value = 4;
            // Escape drops the typed 4 and restores 5: n = 8 with row 5 gives (30, 5).
            escape.Invoke(box, new object[] { new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.Escape) });
            Assert.Equal(new Vector3d(30, 5, 0), V(ov));
            // The menu opens again on the restored size.
            Assert.Equal(5, RowSize(ov).Value);
        }

        [Fact]
        public void OvulateWithoutBoundaryErrsAndEndsItsUndoRecord()
        {
            var rh = Host.NewRhino();
            var ov = new Tools_Ovulation();
            Host.Place(ov);
            ov.Feed(0, P(1));
            ov.Feed(2, (object)null);
            Host.PressButton(ov);
            Assert.Equal("Use a Rectangle as boundary", ov.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());
            // The error path must still end every undo record it began.
            Assert.All(rh.UndoRecords, r => Assert.True(r.Ended));
        }

        [Fact]
        public void ReplaceObjectsReplacesAtTheNextSolutionAndDoubleClickSelects()
        {
            var rh = Host.NewRhino();
            var a = rh.Objects.AddPoint(P(0));
            var b = rh.Objects.AddPoint(P(1));
            var c = rh.Objects.AddPoint(P(2));
            var rp = new ToolsReplacer();
            var doc = Host.Place(rp);
            rp.Feed(0, a, b, c);
            rp.Feed(1, new Point3d(5, 5, 5), new Line(P(0), P(3)), new Circle(P(2), 1));
            Host.PressButton(rp);
            // The button only schedules the replacement; it runs at the next solution.
            Assert.IsType<Rhino.Geometry.Point>(rh.Objects.FindId(b).Geometry);
            doc.Solve();
            Assert.Equal(new Point3d(5, 5, 5), ((Rhino.Geometry.Point)rh.Objects.FindId(a).Geometry).Location);
            // The line from x = 0 to x = 3 has length 3.
            Assert.Equal(3, ((Curve)rh.Objects.FindId(b).Geometry).GetLength(), 6);
            var circle = Assert.IsType<ArcCurve>(rh.Objects.FindId(c).Geometry);
            Assert.Equal(2 * Math.PI, circle.GetLength(), 1);
            Assert.Contains(rh.UndoRecords, r => r.Description == "Heteroptera Replace");
            Host.DoubleClick(rp);
            Assert.Equal(new[] { a, b, c }, rh.Objects.GetSelectedObjects(false, false).Select(o => o.Id));
        }

        [Fact]
        public void TransformMovesTheObjectsOnceAtTheNextSolution()
        {
            var rh = Host.NewRhino();
            var a = rh.Objects.AddPoint(P(1));
            var xf = new ToolsTransformation();
            var doc = Host.Place(xf);
            xf.Feed(0, a);
            xf.Feed(1, Transform.Translation(0, 2, 0));
            Host.PressButton(xf);
            Assert.Equal(P(1), ((Rhino.Geometry.Point)rh.Objects.FindId(a).Geometry).Location);
            doc.Solve();
            // A second solve must not move the object again.
            doc.Solve();
            Assert.Equal(new Point3d(1, 2, 0), ((Rhino.Geometry.Point)rh.Objects.FindId(a).Geometry).Location);
        }

        [Fact]
        public void ReplaceAndTransformSkipAnObjectGivenNoGeometryOrTransform()
        {
            var rh = Host.NewRhino();
            var a = rh.Objects.AddPoint(P(0));
            var b = rh.Objects.AddPoint(P(1));
            var rp = new ToolsReplacer();
            var doc = Host.Place(rp);
            rp.Feed(0, a, b);
            // A null geometry leaves its object untouched.
            rp.Feed(1, null, new Point3d(5, 5, 5));
            Host.PressButton(rp);
            doc.Solve();
            var xf = new ToolsTransformation();
            doc = Host.Place(xf);
            xf.Feed(0, a, b);
            // A null transform leaves its object untouched; b keeps the point from the
            // replacement.
            xf.Feed(1, Transform.Translation(0, 2, 0), null);
            Host.PressButton(xf);
            doc.Solve();
            Assert.Equal(new Point3d(0, 2, 0), ((Rhino.Geometry.Point)rh.Objects.FindId(a).Geometry).Location);
            Assert.Equal(new Point3d(5, 5, 5), ((Rhino.Geometry.Point)rh.Objects.FindId(b).Geometry).Location);
        }

        [Fact]
        public void GroupReusesANamedGroupAndAddsAnUnnamedOneThenSelects()
        {
            var rh = Host.NewRhino();
            var ids = new[] { P(0), P(1), P(2) }.Select(p => rh.Objects.AddPoint(p)).ToArray();
            var bg = new BindInGroup();
            var doc = Host.Place(bg);
            bg.Feed(0, ids[0], ids[1]);
            bg.Feed(1, "Set");
            doc.Solve();
            // Solving alone makes no group.
            Assert.Equal(0, rh.Groups.Count);
            Host.PressButton(bg);
            bg.Feed(0, ids[2]);
            bg.Feed(2, true);
            bg.ExpireSolution(true);
            Assert.Equal(new[] { "Set" }, rh.Groups.Select(g => g.Name));
            // With input 2 on, the third point joins the existing "Set" group.
            Assert.Equal(3, rh.Groups.GroupMembers(0).Length);
            bg.Feed(0, ids[0]);
            // An empty name adds a new group instead of reusing one.
            bg.Feed(1);
            bg.ExpireSolution(true);
            Assert.Equal(2, rh.Groups.Count);
            Assert.Equal(new[] { 0, 1 }, Groups(rh, ids[0]));
            Host.DoubleClick(bg);
            Assert.Equal(new[] { ids[0] }, rh.Objects.GetSelectedObjects(false, false).Select(o => o.Id));
        }

        [Fact]
        public void FileInfoAndDirectoryReadRealFilesAndAMissingFileErrsOnTheFileReaders()
        {
            var dir = Path.Combine(Path.GetTempPath(), "legopod-" + Guid.NewGuid().ToString("n"));
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            try
            {
                var a = Path.Combine(dir, "a.3dm");
                // 1234 zero bytes make a file size that the component reports as "1234".
                File.WriteAllBytes(a, new byte[1234]);
                File.WriteAllText(Path.Combine(dir, "sub", "b.3dm"), "b");
                File.WriteAllText(Path.Combine(dir, "c.txt"), "c");
                Host.NewRhino();
                var fi = new FilePathDecompose();
                var pd = new PathDirectory();
                var fs = new Block_FileStatus();
                var doc = Host.Place(fi, pd, fs);
                fi.Feed(0, a);
                pd.Feed(0, dir);
                doc.Solve();
                Assert.Equal(new[] { "a", ".3dm", "a.3dm", dir, "1234" }, Enumerable.Range(0, 5).Select(i => fi.OutText(i).Single()));
                Assert.Equal(new[] { a, Path.Combine(dir, "sub", "b.3dm") }, pd.OutText(0).OrderBy(f => f));
                // Turning off input 2 leaves out the subfolder's file.
                pd.Feed(2, false);
                pd.ExpireSolution(true);
                Assert.Equal(new[] { a }, pd.OutText(0));
                pd.Feed(1, "*.txt");
                pd.ExpireSolution(true);
                Assert.Equal(new[] { Path.Combine(dir, "c.txt") }, pd.OutText(0));

                fi.Feed(0, Path.Combine(dir, "missing.3dm"));
                fs.Feed(0, Path.Combine(dir, "missing.3dm"));
                pd.Feed(1, "*.3dm");
                doc.NewSolution(true);
                Assert.Equal("Couldn't read the file " + Path.Combine(dir, "missing.3dm"), fs.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());
                Assert.Contains("missing.3dm", fi.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());
                // A missing file still gives its name; it has no size, so that output is empty.
                Assert.Equal(new[] { "missing" }, fi.OutText(0));
                Assert.Empty(fi.Out(4));
                // The folder listing is not disturbed by the missing file.
                Assert.Equal(new[] { a }, pd.OutText(0));
            }
            finally
            {
                // Recursive delete removes the temporary folder even if an assertion fails.
                Directory.Delete(dir, true);
            }
        }
    }
}
