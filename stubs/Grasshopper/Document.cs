// Stand-in for Grasshopper.dll: the document and its solutions.
// Written from LegoPod's calls; not Grasshopper's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Kernel
{
    public class GH_SolutionEventArgs : EventArgs
    {
        public GH_SolutionEventArgs(GH_Document document)
        {
            Document = document;
        }

        public GH_Document Document { get; }
    }

    /// <summary>A document: an ordered list of objects solved together.</summary>
    public class GH_Document
    {
        public delegate void GH_ScheduleDelegate(GH_Document document);

        private readonly List<IGH_DocumentObject> m_objects = new List<IGH_DocumentObject>();
        private readonly List<string> m_undo = new List<string>();
        private readonly Queue<GH_ScheduleDelegate> m_scheduled = new Queue<GH_ScheduleDelegate>();
        private int m_pending;

        public event EventHandler<GH_SolutionEventArgs> SolutionStart;
        public event EventHandler<GH_SolutionEventArgs> SolutionEnd;

        public IList<IGH_DocumentObject> Objects => m_objects.AsReadOnly();
        public int ObjectCount => m_objects.Count;
        public GH_SettingsServer ValueTable { get; } = new GH_SettingsServer("DocumentValues");
        public bool IsSolving { get; private set; }
        public int SolutionCount { get; private set; }

        /// <summary>Undo records made in this document ("object nickname: name").</summary>
        public IReadOnlyList<string> UndoRecords => m_undo;

        internal void RecordUndo(IGH_DocumentObject obj, string name) => m_undo.Add(obj.NickName + ": " + name);

        /// <summary>Adds an object at index (the end when the index is out of range); the object is expired so the next solution computes it.</summary>
        public bool AddObject(IGH_DocumentObject obj, bool update, int index = -1)
        {
            if (obj == null || m_objects.Contains(obj))
            {
                return false;
            }
            if (index < 0 || index > m_objects.Count)
            {
                index = m_objects.Count;
            }
            m_objects.Insert(index, obj);
            if (obj is GH_DocumentObject d)
            {
                d.m_document = this;
            }
            obj.Attributes?.PerformLayout();
            (obj as GH_ActiveObject)?.ExpireDownStream(new HashSet<IGH_ActiveObject>());
            obj.AddedToDocument(this);
            if (update)
            {
                NewSolution(false);
            }
            return true;
        }

        /// <summary>
        /// Raises SolutionStart, then computes every expired object in document order, sources first. A request made
        /// while solving (a nested NewSolution, ExpireSolution(true) or ScheduleSolution) runs once the current one ends.
        /// </summary>
        public void NewSolution(bool expireAllObjects)
        {
            if (IsSolving)
            {
                m_pending++;
                return;
            }
            if (expireAllObjects)
            {
                var done = new HashSet<IGH_ActiveObject>();
                foreach (var o in m_objects.OfType<GH_ActiveObject>())
                {
                    o.ExpireDownStream(done);
                }
            }
            int rounds = 0;
            do
            {
                m_pending = 0;
                while (m_scheduled.Count > 0)
                {
                    m_scheduled.Dequeue()?.Invoke(this);
                }
                IsSolving = true;
                try
                {
                    SolutionCount++;
                    SolutionStart?.Invoke(this, new GH_SolutionEventArgs(this));
                    var busy = new HashSet<GH_ActiveObject>();
                    foreach (var o in m_objects.OfType<GH_ActiveObject>().ToList())
                    {
                        Solve(o, busy);
                    }
                }
                finally
                {
                    IsSolving = false;
                }
                SolutionEnd?.Invoke(this, new GH_SolutionEventArgs(this));
            }
            while ((m_pending > 0 || m_scheduled.Count > 0) && ++rounds < 100);
        }

        private static void Solve(GH_ActiveObject obj, HashSet<GH_ActiveObject> busy)
        {
            if (!obj.m_expired || !busy.Add(obj))
            {
                return;
            }
            foreach (var up in obj.UpStream().OfType<GH_ActiveObject>())
            {
                Solve(up, busy);
            }
            obj.m_expired = false;
            obj.ComputeData();
        }

        /// <summary>Asks for one more solution after the current one (right away when none is running); there is no timer, so the delay is not waited.</summary>
        public void ScheduleSolution(int delay) => ScheduleSolution(delay, null);

        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
        {
            m_scheduled.Enqueue(callback);
            if (!IsSolving)
            {
                NewSolution(false);
            }
        }
    }
}
