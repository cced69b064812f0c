// Stand-in for Grasshopper.dll: the data access a component's SolveInstance reads inputs from and writes outputs to.
// Written from LegoPod's calls; not Grasshopper's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Walks a component's iterations: the input with most branches leads; other inputs take the branch with the
    /// same path, else the one at the same index (the last repeats); item inputs run longest list; list inputs get
    /// the whole branch; tree inputs the whole tree. When a branch has several item runs, each run's list and tree
    /// outputs go on their own branch {p;i}.
    /// </summary>
    internal sealed class GH_DataAccess : IGH_DataAccess
    {
        private static readonly Dictionary<Type, Func<IGH_Goo>> s_plainGoo = new Dictionary<Type, Func<IGH_Goo>>
        {
            { typeof(string), () => new GH_String() }, { typeof(double), () => new GH_Number() }, { typeof(int), () => new GH_Integer() },
            { typeof(bool), () => new GH_Boolean() }, { typeof(Guid), () => new GH_Guid() }, { typeof(Color), () => new GH_Colour() },
            { typeof(Point3d), () => new GH_Point() }, { typeof(Vector3d), () => new GH_Vector() }, { typeof(Plane), () => new GH_Plane() },
            { typeof(Box), () => new GH_Box() }, { typeof(Rectangle3d), () => new GH_Rectangle() }, { typeof(Transform), () => new GH_Transform() },
            { typeof(Line), () => new GH_Line() }, { typeof(Interval), () => new GH_Interval() }, { typeof(Curve), () => new GH_Curve() },
            { typeof(Mesh), () => new GH_Mesh() }, { typeof(Brep), () => new GH_Surface() }
        };

        private readonly GH_Component m_component;
        private readonly IList[] m_branches;
        private int m_item;
        private int m_runs;
        private GH_Path m_path = new GH_Path(0);

        public GH_DataAccess(GH_Component component)
        {
            m_component = component;
            m_branches = new IList[component.Params.Input.Count];
        }

        public int Iteration { get; private set; }

        internal void Run(Action<IGH_DataAccess> solve)
        {
            var inputs = m_component.Params.Input;
            var matched = inputs.Where(p => p.Access != GH_ParamAccess.tree).ToList();
            var lead = matched.OrderByDescending(p => p.VolatileData.Paths.Count).FirstOrDefault();
            var paths = lead == null || lead.VolatileData.Paths.Count == 0 ? new List<GH_Path> { new GH_Path(0) } : lead.VolatileData.Paths.ToList();
            for (int b = 0; b < paths.Count; b++)
            {
                m_path = paths[b];
                for (int i = 0; i < inputs.Count; i++)
                {
                    var tree = inputs[i].VolatileData;
                    var p = tree.Paths.Contains(m_path) ? m_path : tree.Paths.Count == 0 ? null : tree.Paths[Math.Min(b, tree.Paths.Count - 1)];
                    m_branches[i] = p == null ? new List<IGH_Goo>() : tree.get_Branch(p);
                }
                var items = inputs.Select((p, i) => p.Access == GH_ParamAccess.item ? m_branches[i].Count : 0).DefaultIfEmpty(0).Max();
                // Every branch solves at least once, even when an input is empty. Grasshopper
                // instead skips SolveInstance and warns when a non-optional input collects no
                // data.
                m_runs = Math.Max(1, items);
                for (m_item = 0; m_item < m_runs; m_item++)
                {
                    solve(this);
                    Iteration++;
                }
            }
        }

        public GH_Path ParameterTargetPath(int index) =>
            m_runs > 1 && Output(index) is IGH_Param p && p.Access != GH_ParamAccess.item ? m_path.AppendElement(m_item) : m_path;

        private int InputIndex(string name) => m_component.Params.Input.FindIndex(p => p.Name == name || p.NickName == name);
        private int OutputIndex(string name) => m_component.Params.Output.FindIndex(p => p.Name == name || p.NickName == name);

        public bool GetData<T>(string name, ref T destination) => GetData(InputIndex(name), ref destination);

        public bool GetData<T>(int index, ref T destination)
        {
            if (index < 0 || index >= m_branches.Length || m_branches[index].Count == 0)
            {
                return false;
            }
            var goo = m_branches[index][Math.Min(m_item, m_branches[index].Count - 1)] as IGH_Goo;
            return Convert(goo, index, ref destination);
        }

        public bool GetDataList<T>(string name, List<T> list) => GetDataList(InputIndex(name), list);

        public bool GetDataList<T>(int index, List<T> list)
        {
            if (index < 0 || index >= m_branches.Length || m_branches[index].Count == 0)
            {
                return false;
            }
            foreach (IGH_Goo goo in m_branches[index])
            {
                T value = default;
                if (Convert(goo, index, ref value))
                {
                    list.Add(value);
                }
            }
            return true;
        }

        public bool GetDataTree<T>(string name, out GH_Structure<T> tree) where T : IGH_Goo => GetDataTree(InputIndex(name), out tree);

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = new GH_Structure<T>();
            if (index < 0 || index >= m_branches.Length)
            {
                return false;
            }
            var source = m_component.Params.Input[index].VolatileData;
            foreach (var path in source.Paths)
            {
                var branch = tree.EnsurePath(path);
                foreach (IGH_Goo goo in source.get_Branch(path))
                {
                    T value = default;
                    branch.Add(goo != null && Convert(goo, index, ref value) ? value : default);
                }
            }
            return true;
        }

        /// <summary>Hands a goo on as T: as is, through the goo's casts, through T's CastFrom, or through the goo of a plain type.</summary>
        private bool Convert<T>(IGH_Goo goo, int index, ref T destination)
        {
            if (goo == null)
            {
                return false;
            }
            if (goo is T same)
            {
                destination = same;
                return true;
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            object result = null;
            if (typeof(IGH_Goo).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var target = (IGH_Goo)Activator.CreateInstance(type);
                if (target.CastFrom(goo))
                {
                    result = target;
                }
            }
            if (result == null && type == typeof(T) && goo.CastTo(out T cast))
            {
                destination = cast;
                return true;
            }
            if (result == null && s_plainGoo.TryGetValue(type, out var make))
            {
                var plain = make();
                if (plain.CastFrom(goo))
                {
                    result = plain.ScriptVariable();
                }
            }
            if (result == null && typeof(GeometryBase).IsAssignableFrom(type))
            {
                result = GH_Convert.ToGeometryBase(goo);
            }
            if (result == null && goo.ScriptVariable() is object inner && type.IsInstanceOfType(inner))
            {
                result = inner;
            }
            if (result != null && type.IsInstanceOfType(result))
            {
                destination = (T)result;
                return true;
            }
            m_component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                $"Input {m_component.Params.Input[index].NickName}: data conversion failed from {goo.TypeName} to {type.Name}");
            return false;
        }

        private IParamLink Output(int index) => index >= 0 && index < m_component.Params.Output.Count ? (IParamLink)m_component.Params.Output[index] : null;

        public bool SetData(string name, object data) => SetData(OutputIndex(name), data);

        public bool SetData(int index, object data)
        {
            var output = Output(index);
            output?.AppendValue(data, ParameterTargetPath(index));
            return output != null;
        }

        public bool SetDataList(string name, IEnumerable data) => SetDataList(OutputIndex(name), data);

        public bool SetDataList(int index, IEnumerable data)
        {
            var output = Output(index);
            if (output == null || data == null)
            {
                return false;
            }
            foreach (var item in data)
            {
                output.AppendValue(item, ParameterTargetPath(index));
            }
            return true;
        }

        public bool SetDataTree(string name, IGH_DataTree tree) => SetDataTree(OutputIndex(name), tree);

        public bool SetDataTree(int index, IGH_DataTree tree)
        {
            var output = Output(index);
            if (output == null || tree == null)
            {
                return false;
            }
            foreach (var path in tree.Paths.ToList())
            {
                output.EnsurePath(path);
                foreach (var item in tree.Branch(path))
                {
                    output.AppendValue(item, path);
                }
            }
            return true;
        }
    }
}
