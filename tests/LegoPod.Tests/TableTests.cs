/*
 * Drives the table components Create Table, TSV-Data and GapFiller through their inputs, solutions
 * and context-menu clicks. It checks text anchors, texts, bounds, grid lines, clipboard text and
 * output trees as flat strings. Small helpers turn outputs into points rounded to two places or
 * into path-prefixed branches, so a failed assertion shows the whole layout at once. Wired builds
 * the usual chain: a TSV component reading lines as CSV feeds input 2 of a table at the world XY
 * plane. Each test then overwrites inputs, solves or expires, and reads the outputs back.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using LegoPod.Params;
using LegoPod.Text;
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

        /// <summary>
        /// Invariant culture keeps the decimal point a dot on any locale, so the expected strings
        /// match on every machine.
        /// </summary>
        static string P(Point3d p) => FormattableString.Invariant($"{Math.Round(p.X, 2)},{Math.Round(p.Y, 2)}");

        static string Lines(IGH_Component c, int output) =>
            string.Join(" ", c.Out(output).Select(g => { var l = ((GH_Line)g).Value; return P(l.From) + ">" + P(l.To); }));

        static string Texts(IGH_Component c, int output) => string.Join(",", c.Out(output).Select(g => ((GH_Text)g).Value.PlainText));

        /// <summary>An output tree as "{path}a,b {path}c", null items shown as "null".</summary>
        static string Tree(IGH_Component c, int output)
        {
            var d = c.Params.Output[output].VolatileData;
            // Each branch is written as its path followed at once by its comma-joined items, e.g.
            // {0;1}b,e; a null item prints as null instead of being dropped.
            return string.Join(" ", d.Paths.Select(p => p + string.Join(",", d.get_Branch(p).Cast<object>().Select(i => i?.ToString() ?? "null"))));
        }

        /// <summary>A TSV-Data component fed lines on branch {1} as well as {0} when given.</summary>
        static Table_TSV Tsv(int format, string[] lines, params string[] second)
        {
            var tsv = new Table_TSV();
            tsv.Feed(0, lines);
            tsv.Feed(1, format);
            // Extra lines go straight into input 0's persistent data under path {1}, beside the
            // lines Feed set, so one component sees two input branches.
            foreach (var l in second) ((Param_String)tsv.Params.Input[0]).PersistentData.Append(new GH_String(l), new GH_Path(1));
            return tsv;
        }

        /// <summary>A Create Table fed by a TSV-Data component reading the lines as CSV.</summary>
        static (GH_Document, Table, Table_TSV) Wired(params string[] csv)
        {
            // Format 1 is CSV, and the TSV component is left unflipped, so each comma-separated
            // column becomes one branch and then one table column.
            var tsv = Tsv(1, csv);
            var t = new Table();
            var doc = Host.Place(tsv, t);
            t.Feed(0, Plane.WorldXY);
            // Input 2 takes the TSV output through a wire, so any change upstream reaches the
            // table on the next solution.
            t.Params.Input[2].AddSource(tsv.Params.Output[0]);
            return (doc, t, tsv);
        }

        [Fact]
        public void CreateTableLaysOutHeadingsValuesBoundAndLinesFromThePlaneAndBakesThem()
        {
            var rhino = Host.NewRhino();
            // Unflipped, the lines give branch {0;0} a,cc and branch {0;1} bbb,d, the table's two
            // columns.
            var (doc, t, _) = Wired("a,bbb", "cc,d");
            t.Feed(0, new Plane(new Point3d(10, 20, 0), Vector3d.XAxis, Vector3d.YAxis));
            t.Feed(1, "H1", "H2");
            doc.Solve();

            // Default style: height 1 (a character 0.6 wide), left and top aligned; margins 1.
            // Columns 1.2 + 2 and 1.8 + 2 wide; heading band 3, two rows of 3.
            Assert.Equal("H1,H2", Texts(t, 0));
            // H1 sits one margin in from the plane origin, (10+1, 20−1); H2 starts after the
            // 3.2-wide first column, at 10+3.2+1 = 14.2.
            Assert.Equal("11,19 14.2,19", Anchors(t, 0));
            Assert.Equal("a,cc,bbb,d", Texts(t, 1));
            // Values run down each column: the first row is below the 3-high heading band plus the
            // margin, 20−3−1 = 16, and the second is one row lower, at 13.
            Assert.Equal("11,16 11,13 14.2,16 14.2,13", Anchors(t, 1));
            var bound = ((GH_Rectangle)t.Out(2).Single()).Value;
            // Corner 0 is the plane origin and corner 2 is the opposite corner: 10+3.2+3.8 = 17
            // across and 20−3−3−3 = 11 down.
            Assert.Equal("10,20 17,11", P(bound.Corner(0)) + " " + P(bound.Corner(2)));
            // Row lines span the full width below the heading band (y 17) and below the first row
            // (y 14); the bottom edge gets no line.
            Assert.Equal("10,17>17,17 10,14>17,14", Lines(t, 3));
            // Only the inner column boundary is drawn, at 10+3.2; the outer edges belong to the
            // bound.
            Assert.Equal("13.2,20>13.2,11", Lines(t, 4));

            Host.ClickMenu(t, "Bake…");
            // Bake… adds six texts and four curves: the bound, two row lines and one column line.
            Assert.Equal(10, t.Baked.Count);
            Assert.Equal(10, rhino.Objects.Count);
            Assert.Equal("H1,H2,a,cc,bbb,d", string.Join(",", rhino.Objects.OfType<TextObject>().Select(o => o.TextGeometry.PlainText)));
            Assert.Equal(4, rhino.Objects.Count(o => o.Geometry is Curve));
        }

        [Fact]
        public void CreateTableMenuLeftToRightReversesTheColumnsAndFlipTableTurnsBranchesIntoRows()
        {
            Host.NewRhino();
            var (doc, t, _) = Wired("a,bbb", "cc,d");
            t.Feed(1, "H1", "H2");
            doc.Solve();

            // Left-To-Right reverses the column order, so the 3.8-wide column of H2 comes first
            // and H1 starts at 3.8+1 = 4.8.
            Host.ClickMenu(t, "Left-To-Right");
            Assert.Equal("H2,H1", Texts(t, 0));
            Assert.Equal("1,-1 4.8,-1", Anchors(t, 0));
            Assert.Equal("bbb,d,a,cc", Texts(t, 1));
            Assert.Equal("1,-4 1,-7 4.8,-4 4.8,-7", Anchors(t, 1));
            Assert.Equal("3.8,0>3.8,-9", Lines(t, 4));

            // The second click turns Left-To-Right off again, so the flip starts from the normal
            // column order.
            Host.ClickMenu(t, "Left-To-Right");
            Host.ClickMenu(t, "Flip Table");
            // Headings in the first column (3.2 wide), branch i is row i: columns 3.8 and 3.2 wide.
            Assert.Equal("1,-1 1,-4", Anchors(t, 0));
            Assert.Equal("a,cc,bbb,d", Texts(t, 1));
            // Each value sits one margin into its cell, at 3.2+1 = 4.2 and 3.2+3.8+1 = 8, and the
            // rows are 3 high, hence −1 and −4.
            Assert.Equal("4.2,-1 8,-1 4.2,-4 8,-4", Anchors(t, 1));
            var bound = ((GH_Rectangle)t.Out(2).Single()).Value;
            // Without a heading band the table is two 3-high rows deep (−6) and 3.2+3.8+3.2 = 10.2
            // wide.
            Assert.Equal("0,0 10.2,-6", P(bound.Corner(0)) + " " + P(bound.Corner(2)));
            Assert.Equal("0,-3>10.2,-3", Lines(t, 3));
            Assert.Equal("3.2,0>3.2,-6 7,0>7,-6", Lines(t, 4));
        }

        [Fact]
        public void CreateTableGivesABranchBeyondTheHeadingsAColumnAsWideAsItsValues()
        {
            Host.NewRhino();
            var (doc, t, _) = Wired("a,bbb,c", "cc,d,eeee");
            t.Feed(1, "H1", "H2");
            doc.Solve();
            Assert.Equal("1,-1 4.2,-1", Anchors(t, 0));
            Assert.Equal("a,cc,bbb,d,c,eeee", Texts(t, 1));
            // The third branch has no heading but still gets a column; it starts at 3.2+3.8 = 7,
            // so its anchor is at 8.
            Assert.Equal("1,-4 1,-7 4.2,-4 4.2,-7 8,-4 8,-7", Anchors(t, 1));
            // The line at 7 shows the second column keeps its 3.8 width although a third one
            // follows.
            Assert.Equal("3.2,0>3.2,-9 7,0>7,-9", Lines(t, 4));
        }

        [Fact]
        public void CreateTableLeavesTheMissingCellsOfShortBranchesEmptyAndExtraHeadingsOutOfTheColumns()
        {
            Host.NewRhino();
            var (doc, t, tsv) = Wired("a,bbb,c", "d,e");
            // True on the TSV component's input 2 makes each line one branch, so the table gets
            // branches a,bbb,c and d,e of unequal length.
            tsv.Feed(2, true);
            t.Feed(1, "H1", "H2", "H3");
            doc.Solve();
            // Only as many headings as there are branches are laid out, so H3 gets no column.
            Assert.Equal("H1,H2", Texts(t, 0));
            Assert.Equal("a,bbb,c,d,e", Texts(t, 1));
            // The first column is bbb's 1.8+2 = 3.8 wide, hence 4.8; d,e stop after two rows, so
            // the second column has no anchor at −10.
            Assert.Equal("1,-4 1,-7 1,-10 4.8,-4 4.8,-7", Anchors(t, 1));
            Host.ClickMenu(t, "Include Headers");
            Host.ClickMenu(t, "Copy Data To Clipboard");
            // Rows are written across the branches, tab-separated, with the header row first; the
            // short branch leaves the last row ending in an empty cell after the tab.
            Assert.Equal("H1\tH2\na\td\nbbb\te\nc\t", Clipboard.GetText());

            // Flipped: the row of H3 has no branch, the row of d,e no third cell.
            Host.ClickMenu(t, "Flip Table");
            Assert.Equal("H1,H2,H3", Texts(t, 0));
            // The heading column is 3.2 wide; the cells then start at 3.2+1 = 4.2, 3.2+2.6+1 = 6.8
            // (a,d column 0.6+2 wide) and 3.2+2.6+3.8+1 = 10.6.
            Assert.Equal("4.2,-1 6.8,-1 10.6,-1 4.2,-4 6.8,-4", Anchors(t, 1));
        }

        [Fact]
        public void CreateTableCopiesItsDataToTheClipboardAsRowsWithOrWithoutHeaders()
        {
            Host.NewRhino();
            var (doc, t, tsv) = Wired("a,bbb", "cc,d");
            t.Feed(1, "H1", "H2");
            doc.Solve();

            // A marker is put on the clipboard first, so the next assertion passes only if the
            // menu item wrote it.
            Clipboard.SetText("-");
            Host.ClickMenu(t, "Copy Data To Clipboard");
            Assert.Equal("a\tbbb\ncc\td", Clipboard.GetText());

            // Include Headers is a toggle; once it is on, the headings come first as their own
            // row.
            Host.ClickMenu(t, "Include Headers");
            Host.ClickMenu(t, "Copy Data To Clipboard");
            Assert.Equal("H1\tH2\na\tbbb\ncc\td", Clipboard.GetText());

            // Auto-Copy copies after every solution; the manual item is then disabled.
            Host.ClickMenu(t, "Auto-Copy");
            // With Auto-Copy on, the solution after the flip already copies, and each branch now
            // becomes a row that starts with its heading.
            Host.ClickMenu(t, "Flip Table");
            Assert.Equal("H1\ta\tcc\nH2\tbbb\td", Clipboard.GetText());
            tsv.Feed(0, "e,f", "g,h");
            // Expiring the TSV component re-solves the table downstream, and that solution alone
            // puts the new values on the clipboard.
            tsv.ExpireSolution(true);
            Assert.Equal("H1\te\tg\nH2\tf\th", Clipboard.GetText());
            Assert.False(Host.Items(t.BuildContextMenu().Items).First(i => i.Text == "Copy Data To Clipboard").Enabled);
        }

        [Fact]
        public void CreateTableReviseAnsiCodeTurnsEnhancedUnicodeIntoItsText()
        {
            Host.NewRhino();
            var (doc, t, _) = Wired("x,{\"Str\":\"\\u0041\"}");
            t.Feed(1, "H1", "H2");
            doc.Solve();
            Assert.Equal("x,{\"Str\":\"\\u0041\"}", Texts(t, 1));

            // Revise Ansi-Code sets the static GH_Text.UtfActivation flag shared by every GH_Text,
            // and the table's cell with the escaped section now shows A.
            Host.ClickMenu(t, "Revise Ansi-Code");
            Assert.True(GH_Text.UtfActivation);
            Assert.Equal("x,A", Texts(t, 1));
            // A second click clears the flag, leaving it off for the tests that follow.
            Host.ClickMenu(t, "Revise Ansi-Code");
            Assert.False(GH_Text.UtfActivation);
            Assert.Equal("x,{\"Str\":\"\\u0041\"}", Texts(t, 1));
        }

        [Fact]
        public void CreateTableDoubleClickOffersTheDocumentStylesForBothStyleInputs()
        {
            var rhino = Host.NewRhino();
            rhino.DimStyles.Add("Big");
            // Style index 1 is the Big style just added, behind Default at index 0.
            rhino.DimStyles[1].TextHeight = 2;
            var (doc, t, _) = Wired("a", "b");
            doc.Solve();

            // Double-clicking wires a value list into each of inputs 3 and 4, listing the
            // document's styles in table order.
            Host.DoubleClick(t);
            var lists = new[] { 3, 4 }.Select(i => (GH_ValueList)t.Params.Input[i].Sources.Single()).ToList();
            Assert.All(lists, l => Assert.Equal("Default,Big", string.Join(",", l.ListItems.Select(i => i.Name))));
            // Input 4 styles the values, so choosing Big there restyles every value text, and the
            // text height follows the style's 2.
            lists[1].SelectItem(1);
            lists[1].ExpireSolution(true);
            Assert.Equal("Big,Big", string.Join(",", t.Out(1).Select(g => ((GH_Text)g).Value.DimensionStyle.Name)));
            Assert.Equal(2, ((GH_Text)t.Out(1)[0]).Value.TextHeight);
        }

        [Fact]
        public void TableTsvDataSplitsLinesByEachSeparatorIntoColumnsOrFlippedIntoRows()
        {
            Host.NewRhino();
            var tsv = Tsv(0, new string[0]);
            Host.Place(tsv);
            var seps = new[] { "\t", ",", ";", "." };
            // Format index f picks the separator seps[f] and names it in the message; the same
            // lines are rewritten with each separator.
            for (int f = 0; f < 4; f++)
            {
                tsv.Feed(0, $"a{seps[f]}b{seps[f]}c", $"d{seps[f]}e{seps[f]}f");
                tsv.Feed(1, f);
                // False on input 2: branch {0;i} collects the i-th field of every line, so columns
                // become branches.
                tsv.Feed(2, false);
                tsv.ExpireSolution(true);
                Assert.Equal(new[] { "TSV", "CSV", "SSV", "DSV" }[f], tsv.Message);
                Assert.Equal("{0;0}a,d {0;1}b,e {0;2}c,f", Tree(tsv, 0));
                // True on input 2: each line becomes its own branch {0;i}.
                tsv.Feed(2, true);
                tsv.ExpireSolution(true);
                Assert.Equal("{0;0}a,b,c {0;1}d,e,f", Tree(tsv, 0));
            }
        }

        /// <summary>A GapFiller wired to two flipped TSV components (fields, values), solved.</summary>
        static (Table_GapFiller, Table_TSV) GapFiller(string[] fieldLines, string[] valueLines, params object[] filler)
        {
            // Each call starts its own Rhino document, so the callers do not make one.
            Host.NewRhino();
            var fields = Tsv(1, fieldLines);
            var values = Tsv(1, valueLines);
            // Both TSV components are flipped, so each line is one branch: a record's field names
            // in one and its values in the other, matched by path.
            fields.Feed(2, true);
            values.Feed(2, true);
            var g = new Table_GapFiller();
            var doc = Host.Place(fields, values, g);
            g.Params.Input[0].AddSource(fields.Params.Output[0]);
            g.Params.Input[1].AddSource(values.Params.Output[0]);
            // The filler reaches input 2 only when given; without it, the gaps stay null.
            if (filler.Length > 0) g.Feed(2, filler);
            doc.Solve();
            return (g, values);
        }

        [Fact]
        public void TableGapFillerMakesARecordByFieldMatrixWithTheGapsFilled()
        {
            // The records are b=1,a=2 and c=3,a=4, and "-" fills the gaps.
            var (g, _) = GapFiller(new[] { "b,a", "c,a" }, new[] { "1,2", "3,4" }, "-");

            // Fields come out as a,b,c, not in their first-seen order b,a,c.
            Assert.Equal("a,b,c", string.Join(",", g.OutText(0)));
            // Output 1 has one branch per field across the records: a gives 2 and 4, b only 1, c
            // only 3, and the gaps take the filler.
            Assert.Equal("{0}2,4 {1}1,- {2}-,3", Tree(g, 1));
            // Output 2 has one branch per record, led by a branch holding the field names, so each
            // row reads in a,b,c order.
            Assert.Equal("{0}a,b,c {1}2,1,- {2}4,-,3", Tree(g, 2));
        }

        [Fact]
        public void TableLayoutAnchorsTextsByEachStyleAlignmentHeightAndTheMargins()
        {
            var rhino = Host.NewRhino();
            var r = rhino.DimStyles[rhino.DimStyles.Add("R")];
            r.TextHeight = 2;
            r.TextHorizontalAlignment = TextHorizontalAlignment.Right;
            r.TextVerticalAlignment = TextVerticalAlignment.Middle;
            var c = rhino.DimStyles[rhino.DimStyles.Add("C")];
            c.TextHorizontalAlignment = TextHorizontalAlignment.Center;
            c.TextVerticalAlignment = TextVerticalAlignment.Bottom;
            var (doc, t, _) = Wired("ab", "c");
            t.Feed(1, "H");
            t.Feed(3, "R");
            t.Feed(4, "C");
            // Input 5 is the horizontal margin on each side and input 6 the vertical one: 2×0.5
            // widens the column by 1, and 2×0.25 adds 0.5 to each band.
            t.Feed(5, 0.5);
            t.Feed(6, 0.25);
            doc.Solve();

            // Heading band 2 + 0.5, rows 1 + 0.5, one column 1.2 + 1 wide.
            Assert.Equal("1.7,-1.25", Anchors(t, 0));
            // Right and middle put H at 2.2−0.5 = 1.7 and halfway down the 2.5 band; centre and
            // bottom put the values at 2.2/2 = 1.1, 0.25 above the row bottoms −4 and −5.5.
            Assert.Equal("1.1,-3.75 1.1,-5.25", Anchors(t, 1));
            Assert.Equal("0,-2.5>2.2,-2.5 0,-4>2.2,-4", Lines(t, 3));
            // A single column leaves no inner column line.
            Assert.Empty(t.Out(4));

            // Flipped: one row 2.5 high, the heading column, then columns 2.2 and 1.6 wide.
            Host.ClickMenu(t, "Flip Table");
            Assert.Equal("1.7,-1.25", Anchors(t, 0));
            // Values are centred in their columns, at 2.2+2.2/2 = 3.3 and 4.4+1.6/2 = 5.2, and sit
            // 0.25 above the row's bottom at −2.5.
            Assert.Equal("3.3,-2.25 5.2,-2.25", Anchors(t, 1));
            Assert.Equal("2.2,0>2.2,-2.5 4.4,0>4.4,-2.5", Lines(t, 4));
            // Flipping back returns the table to columns for the rest of the test.
            Host.ClickMenu(t, "Flip Table");

            // With one style given, headings and values both take it.
            t.Feed(4);
            // Input 4 now holds nothing, and expiring re-solves the table with that.
            t.ExpireSolution(true);
            Assert.Equal("R,R", string.Join(",", t.Out(1).Select(g => ((GH_Text)g).Value.DimensionStyle.Name)));
            // The column now holds ab at height 2, 2.4+1 = 3.4 wide, so right alignment gives
            // 3.4−0.5 = 2.9; rows are 2.5 high, with middles at −3.75 and −6.25.
            Assert.Equal("2.9,-3.75 2.9,-6.25", Anchors(t, 1));
        }

        [Fact]
        public void TableMakesOneTablePerParentBranchAndPlaneAndColumnsOnlyWithoutHeadings()
        {
            var rhino = Host.NewRhino();
            // The lines are a,b on {0} and c,d on {1}; read as columns they become {0;0}a {0;1}b
            // {1;0}c {1;1}d, two groups under the parents {0} and {1}.
            var tsv = Tsv(1, new[] { "a,b" }, "c,d");
            var t = new Table();
            var doc = Host.Place(tsv, t);
            t.Params.Input[2].AddSource(tsv.Params.Output[0]);
            // A third plane has no group of branches left, so it makes no table.
            t.Feed(0, Plane.WorldXY, new Plane(new Point3d(0, -10, 0), Vector3d.XAxis, Vector3d.YAxis), new Plane(new Point3d(0, -20, 0), Vector3d.XAxis, Vector3d.YAxis));
            t.Feed(1, "H1", "H2");
            doc.Solve();

            // One bound per table: the two groups pair with the first two planes in order.
            Assert.Equal(2, t.Out(2).Count);
            // The second table repeats the first, shifted down by its plane's −10.
            Assert.Equal("1,-1 4.2,-1 1,-11 4.2,-11", Anchors(t, 0));
            Assert.Equal("a,b,c,d", Texts(t, 1));
            Assert.Equal("1,-4 4.2,-4 1,-14 4.2,-14", Anchors(t, 1));
            Host.ClickMenu(t, "Bake…");
            // Each table bakes two headings, two values, its bound, one row line and one column
            // line: 2×7 = 14.
            Assert.Equal(14, rhino.Objects.Count);

            // Without headings (even flipped) branches stay columns and the first row line is the top edge.
            t.Feed(0, Plane.WorldXY);
            t.Feed(1);
            // The new lines give one group, {0;0} ab,d and {0;1} c,e, and the planes drop to
            // WorldXY alone.
            tsv.Feed(0, "ab,c", "d,e");
            Host.ClickMenu(t, "Flip Table");
            tsv.ExpireSolution(true);
            Assert.Empty(t.Out(0));
            // With no heading band, rows start at the top (−1, −4), and the columns are 1.2+2 =
            // 3.2 and 0.6+2 = 2.6 wide.
            Assert.Equal("1,-1 1,-4 4.2,-1 4.2,-4", Anchors(t, 1));
            // The row lines span 3.2+2.6 = 5.8.
            Assert.Equal("0,0>5.8,0 0,-3>5.8,-3", Lines(t, 3));
        }

        [Fact]
        public void TableGapFillerKeepsGapsWithoutFillerThatATableShowsEmptyTakesTheLaterRepeatedFieldAndRefusesUnpairedBranches()
        {
            // No filler is given, and field b appears twice in the first record, with values 1 and
            // then 5.
            var (g, values) = GapFiller(new[] { "b,a,b", "c,a" }, new[] { "1,2,5", "3,4" });
            // The later b wins, 5 over 1, and the missing cells stay null.
            Assert.Equal("{0}2,4 {1}5,null {2}null,3", Tree(g, 1));
            var t = new Table();
            // The table is added to the GapFiller's own document, so the wire and the expire below
            // work within one document.
            g.OnPingDocument().AddObject(t, false);
            t.Feed(0, Plane.WorldXY);
            t.Params.Input[2].AddSource(g.Params.Output[1]);
            t.ExpireSolution(true);
            // Null cells come through as empty texts: a's column 2,4, b's 5 and an empty cell, c's
            // empty cell and 3.
            Assert.Equal("2,4,5,,,3", Texts(t, 1));

            // Equal counts and paths, but a field without its value in one branch.
            values.Feed(0, "1,2,5,3", "4");
            // There are five fields and five values in all, but the first record gets four values
            // for three fields and the second one value for two; outputs 0, 1 and 2 are then
            // empty.
            values.ExpireSolution(true);
            Assert.All(new[] { 0, 1, 2 }, i => Assert.Empty(g.Out(i)));
        }

        [Fact]
        public void TableTsvDataWrapsTheFormatKeepsInputPathsAndTakesColumnsFromTheFirstLineLeavingShortLinesEmpty()
        {
            Host.NewRhino();
            var tsv = Tsv(5, new[] { "a,b", "c,d,x" }, "e,f");
            Host.Place(tsv).Solve();
            // Format 5 lies outside the four formats yet reads as CSV, as format 1 does.
            Assert.Equal("CSV", tsv.Message);
            // Input path {0} becomes the parent of columns {0;i}, and {1} of {1;i}; the first line
            // has two fields, so the x on the second line is dropped.
            Assert.Equal("{0;0}a,c {0;1}b,d {1;0}e {1;1}f", Tree(tsv, 0));
            tsv.Feed(0, "a,b,c", "d");
            tsv.ExpireSolution(true);
            // The first line now has three fields; d's line fills only the first column and leaves
            // empty items, not nulls, in the other two.
            Assert.Equal("{0;0}a,d {0;1}b, {0;2}c,", Tree(tsv, 0));
        }
    }
}
