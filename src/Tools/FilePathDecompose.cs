/*
 * Splits a file path into its name, extension, file name and folder, and reports the file's size
 * in bytes. The four text outputs come from string handling alone, but the size reads the file
 * system, so that step needs the file to exist.
 */
using System;
using System.IO;
using Grasshopper.Kernel;
using Rhino;
using LegoPod.Template_Components;
using LegoPod.Kernel;
using LegoPod.Text;
using LegoPod.Properties;


namespace LegoPod.Tools
{
    public class FilePathDecompose : LegoPod_Component
    {
        #region Constructors
        public FilePathDecompose()
            : base("File Info", "FileInfo", "Decompose a file info", Cats.Files)
        { }
        #endregion

        #region Properties
        #region Exposure
        public override GH_Exposure Exposure => Exposurium.Files;
        #endregion
        protected override System.Drawing.Bitmap Icon => LegoPod.Properties.Resources.File_Block_Statistics_1;
        public override Guid ComponentGuid => new Guid("{2b8ed0ba-82f9-423e-8c19-f6e3df1e2427}");

        #endregion

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "F", "Filepath to decompose", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Name", "N", "Pure Name of the file", GH_ParamAccess.item);
            pManager.Register_StringParam("Extension", "E", "extension of the file", GH_ParamAccess.item);
            pManager.Register_StringParam("Filename", "F", "file full name", GH_ParamAccess.item);
            pManager.Register_StringParam("Path", "P", "folder address of the file", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Size", "S", "File Size", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var path = "";
            DA.GetData(0, ref path);
            // Example: C:\Models\part.3dm gives part, .3dm, part.3dm and C:\Models; the extension
            // keeps its dot and is empty when the name has none.
            DA.SetData(0, Path.GetFileNameWithoutExtension(path));
            DA.SetData(1, Path.GetExtension(path));
            DA.SetData(2, Path.GetFileName(path));
            DA.SetData(3, Path.GetDirectoryName(path));
            // Length is counted in bytes and throws if the file does not exist.
            var bytes = new FileInfo(path).Length;
            // A file of 2 GiB or more does not fit the integer output, and errs instead of giving
            // a wrapped, negative size.
            var size = checked((int)bytes);
            DA.SetData(4, size);
        }
    }
}
