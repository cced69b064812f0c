using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using LegoPod.Params;
using LegoPod.Text;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace LegoPod.Tests
{
    public class TableTests
    {
        /// <summary>Anchor points (x,y rounded to 2 places) of the texts of an output.</summary>
        static string Anchors(IGH_Component c, int output) =>
            string.Join(" ", c.Out(output).Select(g => P(((GH_Text)g).Value.Plane.Origin)));

        static string P(Point3d p) => FormattableString.Invariant($"{Math.Round(p.X, 2)},{Math.Round(p.Y, 2)}");

        static string Lines(IGH_Component c, int output) =>
            string.Join(" ", c.Out(output).Select(g => { var l = ((GH_Line)g).Value; return P(l.From) + ">" + P(l.To); }));

        static string Texts(IGH_Component c, int output) => string.Join(",", c.Out(output).Select(g => ((GH_Text)g).Value.PlainText));

        /// <summary>A Create Table fed by a TSV-Data component reading the lines as CSV.</summary>
        static (GH_Document, Table, Table_TSV) Wired(params string[] csv)
        {
            var tsv = new Table_TSV();
            var t = new Table();
            var doc = Host.Place(tsv, t);
            tsv.Feed(0, csv);
            tsv.Feed(1, 1);
            t.Params.Input[2].AddSource(tsv.Params.Output[0]);
            return (doc, t, tsv);
        }

        [Fact]
        public void CreateTableLaysOutHeadingsValuesBoundAndLinesFromThePlaneAndBakesThem()
        {
            var rhino = Host.NewRhino();
            var (doc, t, _) = Wired("a,bbb", "cc,d");
            t.Feed(0, new Plane(new Point3d(10, 20, 0), Vector3d.XAxis, Vector3d.YAxis));
            t.Feed(1, "H1", "H2");
            doc.Solve();

            // Default style: height 1 (a character 0.6 wide), left and top aligned; margins 1.
            // Columns 1.2 + 2 and 1.8 + 2 wide; heading band 3, two rows of 3.
            Assert.Equal("H1,H2", Texts(t, 0));
            Assert.Equal("11,19 14.2,19", Anchors(t, 0));
            Assert.Equal("a,cc,bbb,d", Texts(t, 1));
            Assert.Equal("11,16 11,13 14.2,16 14.2,13", Anchors(t, 1));
            var bound = ((GH_Rectangle)t.Out(2).Single()).Value;
            Assert.Equal("10,20 17,11", P(bound.Corner(0)) + " " + P(bound.Corner(2)));
            Assert.Equal("10,17>17,17 10,14>17,14", Lines(t, 3));
            Assert.Equal("13.2,20>13.2,11", Lines(t, 4));

            Host.ClickMenu(t, "Bake…");
            Assert.Equal(10, t.Baked.Count);
            Assert.Equal(10, rhino.Objects.Count);
            Assert.Equal("H1,H2,a,cc,bbb,d", string.Join(",", rhino.Objects.OfType<TextObject>().Select(o => o.TextGeometry.PlainText)));
            Assert.Equal(4, rhino.Objects.Count(o => o.Geometry is Curve));
        }
    }
}
