/*
 * Reads a .3dm file from disk without opening it in Rhino, and reports its block usage. Every
 * instance definition goes to D, whether used or not. Each object that is an instance reference is
 * then counted under the id of its parent definition. References and Numbers gain each key in the
 * same step, so both hold one entry per used definition, added in the order each definition was
 * first met.
 */
using System;

using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;
using LegoPod.Kernel;
using LegoPod.Text;
using Rhino;
using LegoPod.Template_Components;

using Rhino.FileIO;
using System.Drawing;

using LegoPod.Properties;

namespace LegoPod.Tools
{
    public class Block_FileStatus : LegoPod_Component
    {
        #region Constructors
        public Block_FileStatus()
            : base("File BlockStatistics", "FileStatistics", "Get the Instance statistics from a .3dm file", Cats.Blocks)
        { }
        #endregion

        #region Performance
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "F", ".3dm Filepath to get statistics from", GH_ParamAccess.item);
        }

        #region Properties
        #region Exposure
        public override GH_Exposure Exposure => Exposurium.Files;

        #endregion
        protected override System.Drawing.Bitmap Icon => LegoPod.Properties.Resources.File_Block_Statistics_2;

        public override Guid ComponentGuid => new Guid("{e479cfd0-0f6b-49e8-8b12-4386d7d8c953}");



        #endregion
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Definitions", "D", "List of all Defined Blocks in the .3dm file", GH_ParamAccess.list);
            pManager.Register_StringParam("References", "R", "The names of used Blocks in the .3dm file ", GH_ParamAccess.list);
            pManager.Register_IntegerParam("Numbers", "N", "Usage number of each block", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var defined = new List<string>();
            // Reference count per definition id.
            var Numbers = new Dictionary<Guid, int>();
            var References = new Dictionary<Guid, string>();
            var path = "";
            DA.GetData(0, ref path);
            // File3dm.Read returns null for a file it cannot read; the read file is released
            // after the solve.
            using var f3dm = File3dm.Read(path);
            if (f3dm == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Couldn't read the file " + path);
                return;
            }
            foreach (var entity in f3dm.AllInstanceDefinitions)
            {
                defined.Add(entity.Name);
            } 
            // Example: a file with three references to block A and one to block B, met in that
            // order, gives R = [A, B] and N = [3, 1]; a defined but unused block C appears only in
            // D.
            foreach (var o in f3dm.Objects) 
                if (o.Geometry.ObjectType == Rhino.DocObjects.ObjectType.InstanceReference)
            {
                // References are grouped by definition id, not by name.
                var n = ((InstanceReferenceGeometry)o.Geometry).ParentIdefId;
                    if (Numbers.ContainsKey(n))
                    {
                        Numbers[n]++;

                    }
                    else
                    {
                        Numbers.Add(n, 1);
                        // The name is looked up once, on the first reference to a definition;
                        // later references only raise the count.
                        References.Add(n, f3dm.AllInstanceDefinitions.FindId(n).Name);
                    }
                }
            DA.SetDataList(0, defined);
            DA.SetDataList(1, References.Values);
            DA.SetDataList(2, Numbers.Values);
        }
        #endregion
    }
}
