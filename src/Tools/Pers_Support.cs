/*
 * Splits points into clusters in which each point links to others within a given distance, chained
 * through neighbours, and returns the clusters as data trees. The constructor wraps each point in
 * a Node3 tagged with its list index and builds a Node3Tree. Compute floods outward from a seed
 * and removes each found node from the tree, so every point joins one cluster, then fills
 * IndexSet. The Get methods read IndexSet, so they return empty trees until Compute has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Grasshopper.Kernel.Geometry;
using Grasshopper;
using Grasshopper.Kernel.Data;

namespace LegoPod.Tools
{
    public class Pers_Support
    {
        public List<Point3d> Points;
        public Node3Tree tree;
        public Node3List nodes;
        private Node3List E_Nodes;
        public List<Node3List> NodeSet = new List<Node3List>();
        public List<List<int>> IndexSet=new List<List<int>>();
        public Pers_Support(IEnumerable<Point3d> m)
        {
            Points = m.ToList();
            nodes = new Node3List();
            E_Nodes = new Node3List();
            for (int i = 0; i < Points.Count; i++)
            {
                Node3 node = new Node3(Points[i], i);
                nodes.Append(node);
                E_Nodes.Append(node);
            }
            tree = nodes.CreateTree(0.1, false, 25);
        }

        public DataTree<int> GetIndex(GH_Path prepath)
        {
            var DaT = new DataTree<int>();
            for (int i = 0;i<IndexSet.Count;i++)
            {
                DaT.AddRange(IndexSet[i], prepath.AppendElement(i));
            }
            return DaT;
        }

        public DataTree<Point3d> GetPoints(GH_Path prepath)
        {
            var DaT = new DataTree<Point3d>();

            for (int i = 0; i < IndexSet.Count; i++)
            {
                DaT.AddRange(IndexSet[i].Select(u => Points[u]), prepath.AppendElement(i));
            }
            return DaT;
        }

        /// <summary>
        /// M is read by point index, so it must run parallel to the input points; cluster i goes
        /// under prepath with i appended.
        /// </summary>
        public DataTree<T> GetThings<T>(List<T> M, GH_Path prepath)
        {
            var DaT = new DataTree<T>();

            for (int i = 0; i < IndexSet.Count; i++)
            {
                DaT.AddRange(IndexSet[i].Select(u => M[u]), prepath.AppendElement(i));
            }
            return DaT;
        }

        public void Compute(double Distance)
        {
            // Zero or negative distances are raised to 1e-12 so the search radius stays positive.
            if (Distance < 0.000000000001) Distance = 0.000000000001;
            int GCcount = 0;
            while (E_Nodes.Count > 0)
            {
                
                Node3List cluster = new Node3List();
                Node3List frontier = new Node3List();
                NodeSet.Add(cluster);

                // The seed is the last unassigned node; taking it from the end means RemoveAt
                // shifts nothing.
                var q = E_Nodes.Count - 1;
                Node3 ppN = E_Nodes[q];

                cluster.Append(ppN);
                frontier.Append(ppN);

                E_Nodes.RemoveAt(q);
                tree.Root.RemoveNode(nodes, ppN);
                GCcount++;
                // A seed that was the last node forms a one-point cluster and ends the outer loop.
                if (E_Nodes.Count == 0) break;
                while (true)
                {
                    Node3List nn = new Node3List();
                    for (int i = 0; i < frontier.Count; i++)
                    {

                        var pxm = new Node3Proximity(frontier[i], -1, nodes.Count, 0, Distance);
                        tree.SolveProximity(pxm);



                        if (pxm.CurrentCount == 0) continue;

                        // Found indices point into nodes and are handled from highest to lowest.
                        var pxmr = new List<int>(pxm.IndexList);

                        pxmr.Sort();

                        for (int j = pxmr.Count - 1; j >= 0; j--)
                        {
                            var pp = pxmr[j];

                            Node3 pN = nodes[pp];

                            E_Nodes.Remove(pN);
                            tree.Root.RemoveNode(nodes, pN);

                            nn.Append(pN);

                            cluster.Append(pN);

                        }
                        if (nodes.Count == 0) break;
                    }
                    if (nodes.Count == 0) break;
                    // No new neighbours means the cluster is complete.
                    if (nn.Count == 0) break;
                    frontier.Clear();
                    frontier.AppendRange(nn.InternalList);
                    // After more than 25 seeds since the last trim, the tree's storage is trimmed.
                    if (GCcount > 25)
                    {
                        tree.Root.TrimExcess();
                        GCcount = 0;
                    }
                }
            }
            // Example with Distance 1 and points 0 at (0,0), 1 at (0.5,0) and 2 at (5,0): seed 2
            // finds nothing, then seed 1 finds point 0, giving IndexSet [[2],[1,0]].
            IndexSet = NodeSet.Select(q => q.InternalList.Select(w => w.tag).ToList()).ToList();
        }
    }
}
