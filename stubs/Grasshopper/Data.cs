// Stand-in for Grasshopper.dll: data trees (GH_Path, GH_Structure, DataTree).
// Written from LegoPod's calls; not Grasshopper's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    /// <summary>The address of a branch: a list of integers such as {0;2;1}.</summary>
    public sealed class GH_Path : IComparable<GH_Path>, IEquatable<GH_Path>
    {
        private readonly int[] m_indices;

        public GH_Path(params int[] indices)
        {
            m_indices = indices == null || indices.Length == 0 ? new[] { 0 } : (int[])indices.Clone();
        }

        private GH_Path(int[] indices, bool exact)
        {
            m_indices = indices;
        }

        public int Length => m_indices.Length;
        public int[] Indices => (int[])m_indices.Clone();
        public int this[int i] => m_indices[i];

        public GH_Path AppendElement(int index) => new GH_Path(m_indices.Concat(new[] { index }).ToArray(), true);

        /// <summary>The path without its last element.</summary>
        public GH_Path CullElement() => new GH_Path(m_indices.Take(Math.Max(0, m_indices.Length - 1)).ToArray(), true);

        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(Length, other.Length); i++)
            {
                int c = m_indices[i].CompareTo(other.m_indices[i]);
                if (c != 0)
                {
                    return c;
                }
            }
            return Length.CompareTo(other.Length);
        }

        public bool Equals(GH_Path other) => !(other is null) && m_indices.SequenceEqual(other.m_indices);
        public override bool Equals(object obj) => Equals(obj as GH_Path);
        public override int GetHashCode() => m_indices.Aggregate(17, (h, i) => h * 31 + i);
        public override string ToString() => "{" + string.Join(";", m_indices) + "}";
    }

    /// <summary>Untyped view of a GH_Structure, used by the solver.</summary>
    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        int DataCount { get; }
        bool IsEmpty { get; }
        IList get_Branch(GH_Path path);
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
        void Clear();
        void AppendGoo(IGH_Goo goo, GH_Path path);
    }

    /// <summary>A tree of goo: branches of items sorted by path.</summary>
    public class GH_Structure<T> : IGH_Structure, IGH_DataTree where T : IGH_Goo
    {
        private readonly SortedList<GH_Path, List<T>> m_data = new SortedList<GH_Path, List<T>>();

        public IList<GH_Path> Paths => m_data.Keys;
        public IList<List<T>> Branches => m_data.Values;
        public int PathCount => m_data.Count;
        public int DataCount => m_data.Values.Sum(b => b.Count);
        public bool IsEmpty => DataCount == 0;
        public List<T> this[GH_Path path] => m_data.TryGetValue(path, out var b) ? b : null;

        public List<T> EnsurePath(GH_Path path)
        {
            if (!m_data.TryGetValue(path, out var branch))
            {
                m_data.Add(path, branch = new List<T>());
            }
            return branch;
        }

        public List<T> EnsurePath(params int[] path) => EnsurePath(new GH_Path(path));
        public void Append(T item) => Append(item, new GH_Path(0));
        public void Append(T item, GH_Path path) => EnsurePath(path).Add(item);
        public void AppendRange(IEnumerable<T> items) => AppendRange(items, new GH_Path(0));
        public void AppendRange(IEnumerable<T> items, GH_Path path) => EnsurePath(path).AddRange(items);
        public void Clear() => m_data.Clear();
        public List<T> FlattenData() => m_data.Values.SelectMany(b => b).ToList();
        public IEnumerable<T> AllData(bool skipNulls) => FlattenData().Where(i => !skipNulls || i != null);

        /// <summary>A copy with duplicated items, so edits of the copy leave this tree alone.</summary>
        public GH_Structure<T> Duplicate()
        {
            var copy = new GH_Structure<T>();
            foreach (var p in m_data)
            {
                copy.AppendRange(p.Value.Select(i => i == null ? i : (T)i.Duplicate()), p.Key);
            }
            return copy;
        }

        IList IGH_Structure.get_Branch(GH_Path path) => this[path];
        IEnumerable<IGH_Goo> IGH_Structure.AllData(bool skipNulls) => AllData(skipNulls).Cast<IGH_Goo>();
        void IGH_Structure.AppendGoo(IGH_Goo goo, GH_Path path) => Append((T)goo, path);
        IEnumerable<GH_Path> IGH_DataTree.Paths => Paths;
        IList IGH_DataTree.Branch(GH_Path path) => this[path];

        public override string ToString() => $"Tree (Paths={PathCount}, Items={DataCount})";
    }
}

namespace Grasshopper
{
    /// <summary>Untyped view of any tree of plain values, read by IGH_DataAccess.SetDataTree.</summary>
    public interface IGH_DataTree
    {
        IEnumerable<GH_Path> Paths { get; }
        IList Branch(GH_Path path);
    }

    /// <summary>A tree of plain values, converted to goo when set on an output.</summary>
    public class DataTree<T> : IGH_DataTree
    {
        private readonly SortedList<GH_Path, List<T>> m_data = new SortedList<GH_Path, List<T>>();

        public int BranchCount => m_data.Count;
        public int DataCount => m_data.Values.Sum(b => b.Count);
        public IList<GH_Path> Paths => m_data.Keys;
        public List<T> Branch(GH_Path path) => m_data.TryGetValue(path, out var b) ? b : null;

        public List<T> EnsurePath(GH_Path path)
        {
            if (!m_data.TryGetValue(path, out var branch))
            {
                m_data.Add(path, branch = new List<T>());
            }
            return branch;
        }

        public void Add(T item, GH_Path path) => EnsurePath(path).Add(item);
        public void AddRange(IEnumerable<T> items, GH_Path path) => EnsurePath(path).AddRange(items);
        IEnumerable<GH_Path> IGH_DataTree.Paths => Paths;
        IList IGH_DataTree.Branch(GH_Path path) => Branch(path);
    }
}
