// Stand-in for RhinoCommon.dll (Rhino): the document, its events, and the application (scripts).
// Written from LegoPod's calls; not Rhino's code.
using System;
using System.Collections.Generic;
using Rhino.DocObjects.Tables;

namespace Rhino
{
    public class DocumentEventArgs : EventArgs
    {
        public DocumentEventArgs(RhinoDoc doc)
        {
            Document = doc;
        }

        public RhinoDoc Document { get; }
    }

    /// <summary>An open undo record: its description and whether it has been ended.</summary>
    public class UndoRecord
    {
        public uint SerialNumber { get; internal set; }
        public string Description { get; internal set; }
        public bool Ended { get; internal set; }
    }

    public sealed class RhinoDoc
    {
        private static RhinoDoc _active;
        private static uint _serials;
        private uint _undoSerials;

        private RhinoDoc()
        {
            RuntimeSerialNumber = ++_serials;
            Objects = new ObjectTable(this);
            Layers = new LayerTable(this);
            Materials = new MaterialTable(this);
            InstanceDefinitions = new InstanceDefinitionTable(this);
            DimStyles = new DimStyleTable(this);
            HatchPatterns = new HatchPatternTable(this);
            Groups = new GroupTable(this);
        }

        public static event EventHandler<DocumentEventArgs> ActiveDocumentChanged;
        public static event EventHandler<DocumentEventArgs> CloseDocument;

        /// <summary>The active document; setting it raises ActiveDocumentChanged.</summary>
        public static RhinoDoc ActiveDoc
        {
            get => _active;
            set
            {
                if (ReferenceEquals(_active, value))
                {
                    return;
                }
                _active = value;
                ActiveDocumentChanged?.Invoke(null, new DocumentEventArgs(value));
            }
        }

        /// <summary>A new empty document (not yet active).</summary>
        public static RhinoDoc Create() => new RhinoDoc();

        /// <summary>A new empty document, made the active one.</summary>
        public static RhinoDoc CreateActive()
        {
            var d = Create();
            d.MakeActive();
            return d;
        }

        public void MakeActive() => ActiveDoc = this;

        /// <summary>Closes the document: raises CloseDocument, and it stops being the active one.</summary>
        public void Close()
        {
            CloseDocument?.Invoke(null, new DocumentEventArgs(this));
            if (ReferenceEquals(_active, this))
            {
                _active = null;
            }
        }

        public uint RuntimeSerialNumber { get; }
        public string Name { get; set; } = "Untitled";
        public ObjectTable Objects { get; }
        public LayerTable Layers { get; }
        public MaterialTable Materials { get; }
        public InstanceDefinitionTable InstanceDefinitions { get; }
        public DimStyleTable DimStyles { get; }
        public HatchPatternTable HatchPatterns { get; }
        public GroupTable Groups { get; }
        public double ModelAbsoluteTolerance { get; set; } = 0.001;

        /// <summary>Every undo record begun in this document, in order.</summary>
        public List<UndoRecord> UndoRecords { get; } = new List<UndoRecord>();

        public uint BeginUndoRecord(string description)
        {
            var r = new UndoRecord { SerialNumber = ++_undoSerials, Description = description };
            UndoRecords.Add(r);
            return r.SerialNumber;
        }

        public bool EndUndoRecord(uint undoRecordSerialNumber)
        {
            var r = UndoRecords.Find(u => u.SerialNumber == undoRecordSerialNumber && !u.Ended);
            if (r == null)
            {
                return false;
            }
            r.Ended = true;
            return true;
        }

        public override string ToString() => Name;
    }

    public static class RhinoApp
    {
        /// <summary>Every macro run, in order (the command line itself is not rebuilt).</summary>
        public static List<string> Scripts { get; } = new List<string>();

        public static bool RunScript(string script, bool echo)
        {
            Scripts.Add(script);
            return true;
        }

        public static void WriteLine(string message) => Console.WriteLine(message);
    }
}
