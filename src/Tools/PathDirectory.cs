/*
 * Lists the files in a folder that match a wildcard pattern, optionally including every subfolder
 * beneath it. SolveInstance turns the T input into a SearchOption and passes it, with the folder
 * and the pattern, to Files. Files walks the tree itself one folder at a time instead of asking
 * for the whole tree at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using Grasshopper.Kernel;
using LegoPod.Kernel;
using LegoPod.Text;
using LegoPod.Template_Components;


namespace LegoPod.Tools
{
    public class PathDirectory : LegoPod_Component
    {
        public PathDirectory()
            : base("Directory", "Directory", "Retrieves the list of existing files within a folder", Cats.Files)
        {
        }
        #region Performance
        #region Properties
        #region Exposure
        public override GH_Exposure Exposure => Exposurium.Files;
        #endregion
        protected override Bitmap Icon => LegoPod.Properties.Resources.fileDirectory;
        public override Guid ComponentGuid => new Guid("{59df5675-db8e-4b22-95b8-21546f32aba7}");



        #endregion

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "P", "Path to get directory from", GH_ParamAccess.item);
            // Defaults to Rhino model files when nothing is connected.
            pManager.AddTextParameter("Pattern", "S", "Searching wildcard Pattern ", GH_ParamAccess.item, "*.3dm");
            pManager.AddBooleanParameter("All", "T", "If false it searches just top folder if true it searches all subfolders", GH_ParamAccess.item, true);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Files", "F", "Search result", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var setting = false;
            var folder = "";
            var pattern = "";
            DA.GetData(0, ref folder);
            DA.GetData(1, ref pattern);
            DA.GetData(2, ref setting);
            var se = setting ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            DA.SetDataList(0, Files(folder, pattern, se));
        }

        /// <summary>
        /// The files of a folder, and with AllDirectories those of its subfolders; a subfolder that
        /// can't be read is skipped, so the rest of the result stays.
        /// </summary>
        static List<string> Files(string folder, string pattern, SearchOption se)
        {
            // Only this folder's own files; a failure here is not caught, so an unreadable
            // starting folder stops the whole search.
            var files = Directory.GetFiles(folder, pattern).ToList();
            if (se == SearchOption.AllDirectories)
                foreach (var sub in Directory.GetDirectories(folder))
                    try { files.AddRange(Files(sub, pattern, se)); }
                    catch (UnauthorizedAccessException) { }
            return files;
        }
        #endregion
    }
}
