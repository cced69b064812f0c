// Stand-in for Grasshopper.dll: the built-in parameter types made by the component parameter managers.
// Written from LegoPod's calls; not Grasshopper's code.
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
    public class Param_String : GH_PersistentParam<GH_String>
    {
        public Param_String() : base(new GH_InstanceDescription("Text", "Txt", "Contains a collection of text fragments", "Params", "Primitive"))
        {
        }

        public override Guid ComponentGuid => new Guid("881d25b3-a65e-4cd6-94d5-75fd23dfbec6");
        public override string TypeName => "Text";
    }

    public class Param_Number : GH_PersistentParam<GH_Number>
    {
        public Param_Number() : base(new GH_InstanceDescription("Number", "Num", "Contains a collection of floating point numbers", "Params", "Primitive"))
        {
        }

        public override Guid ComponentGuid => new Guid("363ee128-c33d-42c4-93ae-c5cb7a855ba3");
        public override string TypeName => "Number";
    }

    public class Param_Integer : GH_PersistentParam<GH_Integer>
    {
        public Param_Integer() : base(new GH_InstanceDescription("Integer", "Int", "Contains a collection of integer numbers", "Params", "Primitive"))
        {
        }

        public override Guid ComponentGuid => new Guid("01d22044-97d0-4f95-ab2e-56dd738f4b0e");
        public override string TypeName => "Integer";

        private readonly List<KeyValuePair<string, int>> m_named = new List<KeyValuePair<string, int>>();

        /// <summary>
        /// This stub only adds each name and value to m_named, and nothing here reads them back. In
        /// Grasshopper, the named values are offered as choices in the parameter's context menu.
        /// </summary>
        public void AddNamedValue(string name, int value) => m_named.Add(new KeyValuePair<string, int>(name, value));

    }

    public class Param_Boolean : GH_PersistentParam<GH_Boolean>
    {
        public Param_Boolean() : base(new GH_InstanceDescription("Boolean", "Bool", "Contains a collection of boolean values", "Params", "Primitive"))
        {
        }

        public override Guid ComponentGuid => new Guid("52a93fb5-c975-4d91-a9a2-14809557c095");
        public override string TypeName => "Boolean";
    }

    public class Param_Colour : GH_PersistentParam<GH_Colour>
    {
        public Param_Colour() : base(new GH_InstanceDescription("Colour", "Col", "Contains a collection of colours", "Params", "Primitive"))
        {
        }

        public override Guid ComponentGuid => new Guid("cb8cc2fb-465a-49fb-a2b8-f4b898d5bebe");
        public override string TypeName => "Colour";
    }

    public class Param_Guid : GH_PersistentParam<GH_Guid>
    {
        public Param_Guid() : base(new GH_InstanceDescription("Guid", "ID", "Contains a collection of Globally Unique Identifiers", "Params", "Primitive"))
        {
        }

        public override Guid ComponentGuid => new Guid("c0837bfe-804b-4ff1-ba02-15c7794aee94");
        public override string TypeName => "Guid";
    }

    public class Param_Transform : GH_PersistentParam<GH_Transform>
    {
        public Param_Transform() : base(new GH_InstanceDescription("Transform", "X", "Contains a collection of transformations", "Params", "Primitive"))
        {
        }

        public override Guid ComponentGuid => new Guid("acee8bf0-2885-45b5-9f57-e36b34dc4bab");
        public override string TypeName => "Transform";
    }

    public class Param_GenericObject : GH_PersistentParam<IGH_Goo>
    {
        public Param_GenericObject() : base(new GH_InstanceDescription("Data", "D", "Contains a collection of generic data", "Params", "Primitive"))
        {
        }

        public override Guid ComponentGuid => new Guid("a0070e0e-cad5-4393-b80e-2063d7905014");
        public override string TypeName => "Data";
    }

    public class Param_Point : GH_PersistentGeometryParam<GH_Point>
    {
        public Param_Point() : base(new GH_InstanceDescription("Point", "Pt", "Contains a collection of points", "Params", "Geometry"))
        {
        }

        public override Guid ComponentGuid => new Guid("7dc8225a-6bf5-45d5-be78-396e9b5e69d4");
        public override string TypeName => "Point";
    }

    public class Param_Vector : GH_PersistentGeometryParam<GH_Vector>
    {
        public Param_Vector() : base(new GH_InstanceDescription("Vector", "Vec", "Contains a collection of vectors", "Params", "Geometry"))
        {
        }

        public override Guid ComponentGuid => new Guid("6b31679b-1d87-4d7e-8d98-7cdd84c42d9a");
        public override string TypeName => "Vector";
    }

    public class Param_Plane : GH_PersistentGeometryParam<GH_Plane>
    {
        public Param_Plane() : base(new GH_InstanceDescription("Plane", "Pln", "Contains a collection of planes", "Params", "Geometry"))
        {
        }

        public override Guid ComponentGuid => new Guid("73b888cb-6a74-4364-a50b-70b19ad414b2");
        public override string TypeName => "Plane";
    }

    public class Param_Line : GH_PersistentGeometryParam<GH_Line>
    {
        public Param_Line() : base(new GH_InstanceDescription("Line", "Ln", "Contains a collection of lines", "Params", "Geometry"))
        {
        }

        public override Guid ComponentGuid => new Guid("517757a2-fc1d-4cbc-a17b-b6b1d38e2850");
        public override string TypeName => "Line";
    }

    public class Param_Box : GH_PersistentGeometryParam<GH_Box>
    {
        public Param_Box() : base(new GH_InstanceDescription("Box", "Box", "Contains a collection of boxes", "Params", "Geometry"))
        {
        }

        public override Guid ComponentGuid => new Guid("75c1fcb0-7c74-4f11-a0fe-429490e14aac");
        public override string TypeName => "Box";
    }

    public class Param_Rectangle : GH_PersistentGeometryParam<GH_Rectangle>
    {
        public Param_Rectangle() : base(new GH_InstanceDescription("Rectangle", "Rec", "Contains a collection of rectangles", "Params", "Geometry"))
        {
        }

        public override Guid ComponentGuid => new Guid("08993160-d5c3-4766-98e8-8451259ee54d");
        public override string TypeName => "Rectangle";
    }

    public class Param_Curve : GH_PersistentGeometryParam<GH_Curve>
    {
        public Param_Curve() : base(new GH_InstanceDescription("Curve", "Crv", "Contains a collection of curves", "Params", "Geometry"))
        {
        }

        public override Guid ComponentGuid => new Guid("97fbdf63-9877-44e7-b7fc-598e759c15fc");
        public override string TypeName => "Curve";
    }

    public class Param_Mesh : GH_PersistentGeometryParam<GH_Mesh>
    {
        public Param_Mesh() : base(new GH_InstanceDescription("Mesh", "Mesh", "Contains a collection of meshes", "Params", "Geometry"))
        {
        }

        public override Guid ComponentGuid => new Guid("85375188-fd64-44a4-a3eb-f36e97940804");
        public override string TypeName => "Mesh";
    }

    public class Param_Geometry : GH_PersistentGeometryParam<IGH_GeometricGoo>
    {
        public Param_Geometry() : base(new GH_InstanceDescription("Geometry", "Geo", "Contains a collection of generic geometry", "Params", "Geometry"))
        {
        }

        public override Guid ComponentGuid => new Guid("da4224f2-c86c-41ea-b99b-ea53bf57a00c");
        public override string TypeName => "Geometry";
    }
}
