// The host's part of a start: Grasshopper can't be had here, so this program loads the plug-in as
// Grasshopper does, on the stand-ins in stubs/, then runs one component as a user would.
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using LegoPod;
using LegoPod.Blocks;
using LegoPod.Params;
using LegoPod.Text;
using Rhino;
using Rhino.Geometry;

static class Program
{
    static void Main()
    {
        var rhino = RhinoDoc.CreateActive();
        var assembly = typeof(LegoPodInfo).Assembly;
        foreach (var t in assembly.GetTypes().Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t) && !t.IsAbstract))
            Console.WriteLine("PriorityLoad: " + ((GH_AssemblyPriority)Activator.CreateInstance(t)).PriorityLoad());
        var info = new LegoPodInfo();
        Console.WriteLine($"{info.Name} {info.Version}: {info.Description}");

        var objects = assembly.GetTypes()
            .Where(t => typeof(IGH_DocumentObject).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
            .Select(t => (IGH_DocumentObject)Activator.CreateInstance(t))
            .OrderBy(o => o.SubCategory).ThenBy(o => o.Name);
        foreach (var o in objects)
            Console.WriteLine($"  [{o.Category} / {o.SubCategory}] {o.Name} ({o.Exposure})");

        // Create Text, fed and solved in a document, then baked through its Param_Text output.
        var text = new Text_Create();
        var doc = new GH_Document();
        doc.AddObject(text, false);
        ((Param_Plane)text.Params.Input[0]).SetPersistentData(new Plane(new Point3d(2, 3, 0), Vector3d.ZAxis));
        ((Param_String)text.Params.Input[1]).SetPersistentData("Hello LegoPod");
        ((Param_Number)text.Params.Input[2]).SetPersistentData(2.5);
        doc.NewSolution(false);
        var output = (Param_Text)text.Params.Output[0];
        Console.WriteLine("Create Text: " + string.Join(", ", output.VolatileData.AllData(true)) + " [" + text.Message + "]");
        var ids = new List<Guid>();
        output.BakeGeometry(rhino, ids);

        // Insert Block: a definition made in Rhino, inserted and baked through Param_Block_Instance.
        rhino.InstanceDefinitions.Add("Box", "A box outline", Point3d.Origin,
            new GeometryBase[] { new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0), new Point3d(0, 1, 0), new Point3d(0, 0, 0) }) });
        var insert = new InsertBlockInsertInstance();
        doc.AddObject(insert, false);
        ((Param_Block_Definition)insert.Params.Input[0]).SetPersistentData("Box");
        ((Param_Plane)insert.Params.Input[2]).SetPersistentData(new Plane(new Point3d(10, 0, 0), Vector3d.ZAxis));
        ((Param_Number)insert.Params.Input[3]).SetPersistentData(2.0);
        doc.NewSolution(false);
        var instances = (Param_Block_Instance)insert.Params.Output[0];
        Console.WriteLine("Insert Block: " + string.Join(", ", instances.VolatileData.AllData(true)));
        instances.BakeGeometry(rhino, ids);

        Console.WriteLine("Rhino document objects:");
        foreach (var o in rhino.Objects)
            Console.WriteLine($"  {o.ObjectType} {o.Id}: " + (o is Rhino.DocObjects.TextObject t ? $"\"{t.TextGeometry.PlainText}\" at {t.TextGeometry.Plane.Origin}"
                : o is Rhino.DocObjects.InstanceObject i ? $"block {i.InstanceDefinition.Name} at {i.InsertionPoint}" : o.Geometry.ToString()));
    }
}
