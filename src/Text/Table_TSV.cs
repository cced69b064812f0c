/*
 * Turns lines of delimited text into a Grasshopper string tree. SolveInstance wraps the Format
 * input onto a separator, shows its short name as the component message, splits every line on it,
 * and writes either one branch per line (Flip true) or one branch per column (Flip false), each
 * branch path being the input branch path with the line or column index appended.
 */
using System.Data;
using System.Linq;

namespace LegoPod.Text
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    using Grasshopper;
    using Grasshopper.GUI;
    using Grasshopper.Kernel;
    using Grasshopper.Kernel.Data;
    using Grasshopper.Kernel.Parameters;
    using Grasshopper.Kernel.Types;

    using LegoPod.Kernel;
    using LegoPod.Properties;
    using LegoPod.Template_Components;

    public class Table_TSV : GH_Component_With_Reset
    {
        /// <summary>
        /// Separators are index-aligned with SEPARATOESMessages and with the named values 0 to 3 of
        /// the Format input: tab, comma, semicolon, dot.
        /// </summary>
        private const string SEPARATOES = "\t,;.";
        private static readonly string[]SEPARATOESMessages={"TSV","CSV","SSV","DSV"}; 

        public Table_TSV()
            : base(
                "Table TSV-Data",
                "TSV",
                "Convert TSV (Tab Separated Data) to GH Data-Structure",
                Cats.Text)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {

            // Input
            pManager.AddTextParameter("Data", "D", "data in format of TSV or CSV", GH_ParamAccess.list);
            // The cast gives access to AddNamedValue so the input offers a pick list; the default
            // 0 selects TSV.
            var dlist = pManager[pManager.AddIntegerParameter("Format", "F", "Input Data Format (Separator options)", GH_ParamAccess.item, 0)] as Param_Integer;
            dlist.AddNamedValue("TSV (Tab)",0);
            dlist.AddNamedValue("CSV (Comma)",1);
            dlist.AddNamedValue("SSV (Semicolon)",2);
            dlist.AddNamedValue("DSV (Dot)",3);
            pManager.AddBooleanParameter("Flip", "S", "Flip Matrix", GH_ParamAccess.item, false);
        }

        public override GH_Exposure Exposure
        {
            get { return Exposurium.Table; }
        }



        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Data", "D", "Structured Data", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int format = 0;
            // If Format has no data, format stays 0 and tab is used.
            DA.GetData(1, ref format);
            // Format values wrap around, so 5 selects CSV, 4 selects TSV and -1 selects DSV.
            format = (format % SEPARATOES.Length + SEPARATOES.Length) % SEPARATOES.Length;
            Message = SEPARATOESMessages[format];
            var separator = SEPARATOES[format];
            var array = new List<string>();
            DA.GetDataList(0, array);

            // Example: input branch {2} gives output branches {2;0}, {2;1} and so on.
            GH_Path p = DA.ParameterTargetPath(0);

            var data = new DataTree<string>();
            bool flip = false;
            DA.GetData(2, ref flip);


            if (flip)
            {
                // Example with CSV format and lines "a,b" and "c,d": Flip true gives {p;0} = a, b
                // and {p;1} = c, d.
                for (var i = 0; i < array.Count; i++)
                {
                    data.AddRange(array[i].Split(separator), p.AppendElement(i));
                }
            }
            else
            {
                var splitted = array.Select(i => i.Split(separator).ToList());
                // The column count comes from the first line, so extra fields in longer lines are
                // not output and the missing fields of shorter lines are empty.
                var length = splitted.FirstOrDefault()?.Count ?? 0;
                // The same lines unflipped give {p;0} = a, c and {p;1} = b, d; an empty Data list
                // gives length 0 and an empty tree.
                for (var i = 0; i < length; i++)
                {
                    data.AddRange(splitted.Select(u => i < u.Count ? u[i] : ""), p.AppendElement(i));
                }
            }

            DA.SetDataTree(0, data);
        }

        #region Uninteresting

        /// <summary>
        ///     Gets the custom component icon
        /// </summary>
        protected override Bitmap Icon
        {
            get { return Resources.TSV_Import; }
        }

        /// <summary>
        ///     Gets the GUID for the specified component
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("1fe49c7b-0aa8-469f-87aa-7ee7ff9a60a9"); }
        }

        #endregion ### Uninteresting ###
        /// <summary>
        /// Overrides the double-click hook with no action of its own.
        /// </summary>
        public override void OnDoubleClick()
        {
        }
    }
}
