// Stand-in for Grasshopper.dll: point nodes and proximity search (Grasshopper.Kernel.Geometry).
// Written from LegoPod's calls; not Grasshopper's code.
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Geometry
{
    /// <summary>A point with an integer tag.</summary>
    public class Node3
    {
        public double x, y, z;
        public int tag;

        public Node3(Point3d point, int tag)
        {
            x = point.X;
            y = point.Y;
            z = point.Z;
            this.tag = tag;
        }

        public double DistanceTo(Node3 other) => System.Math.Sqrt((x - other.x) * (x - other.x) + (y - other.y) * (y - other.y) + (z - other.z) * (z - other.z));
    }

    public class Node3List
    {
        public List<Node3> InternalList { get; } = new List<Node3>();
        public int Count => InternalList.Count;
        public Node3 this[int index] => InternalList[index];
        public void Append(Node3 node) => InternalList.Add(node);
        public void AppendRange(IEnumerable<Node3> nodes) => InternalList.AddRange(nodes);
        public bool Remove(Node3 node) => InternalList.Remove(node);
        public void RemoveAt(int index) => InternalList.RemoveAt(index);
        public void Clear() => InternalList.Clear();

        /// <summary>A search tree over this list (searched linearly; the cell settings are not needed for that).</summary>
        public Node3Tree CreateTree(double tolerance, bool balance, int groupSize) => new Node3Tree(this);
    }

    public class Node3Tree
    {
        internal Node3Tree(Node3List nodes)
        {
            Root = new Node3Leaf(nodes);
        }

        public Node3Leaf Root { get; }

        /// <summary>Finds the nodes of the list between the minimum and maximum distance of the query node.</summary>
        public void SolveProximity(Node3Proximity query)
        {
            var list = Root.Nodes.InternalList;
            query.IndexList.Clear();
            var found = list.Select((n, i) => new { n, i, d = n.DistanceTo(query.Node) })
                .Where(c => c.n != query.Node && c.d >= query.MinDistance && c.d <= query.MaxDistance)
                .OrderBy(c => c.d).Take(query.MaxCount < 0 ? int.MaxValue : query.MaxCount);
            query.IndexList.AddRange(found.Select(c => c.i));
        }
    }

    public class Node3Leaf
    {
        internal Node3Leaf(Node3List nodes)
        {
            Nodes = nodes;
        }

        internal Node3List Nodes { get; }

        /// <summary>Takes a node out of the tree and out of its list.</summary>
        public bool RemoveNode(Node3List list, Node3 node) => list.Remove(node);

        public void TrimExcess() => Nodes.InternalList.TrimExcess();
    }

    /// <summary>A proximity query around one node; IndexList gets the indices of the nodes found.</summary>
    public class Node3Proximity
    {
        public Node3Proximity(Node3 node, int index, int maxCount, double minDistance, double maxDistance)
        {
            Node = node;
            Index = index;
            MaxCount = maxCount;
            MinDistance = minDistance;
            MaxDistance = maxDistance;
        }

        public Node3 Node { get; }
        public int Index { get; }
        public int MaxCount { get; }
        public double MinDistance { get; }
        public double MaxDistance { get; }
        public List<int> IndexList { get; } = new List<int>();
        public int CurrentCount => IndexList.Count;
    }
}
