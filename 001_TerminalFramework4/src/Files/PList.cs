/*
 * Keeps one section's entries (Nodes) in order. AddNodes and AddData keep the entry names
 * distinct, and ToString writes them as the *Name … *End block that PFile.OpenFile reads back.
 * Lookups by index or name report a miss through ErrHandler and return null or false instead of
 * throwing. Besides foreach, the list can be stepped by hand with MoveNext, Reset and Current,
 * which share the position field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Files
{
    /// <summary>
    /// Ordered entries of one section. Each foreach gets its own enumerator over the entries, so
    /// a second or nested foreach starts from the first entry.
    /// </summary>
    public class PList : IEnumerator,IEnumerable
    {
        private LinkedList<Nodes> Data = new LinkedList<Nodes>();
        public readonly string Name;
        /// <summary>
        /// Cursor used only by MoveNext, Reset and Current; -1 means before the first entry.
        /// </summary>
        private int position = -1;

        public Nodes this[int index]
        {
            get
            {
                try
                {
                    return Data.ElementAt(index);
                }
                catch (Exception)
                {
                    ErrHandler.Show(ErrorDiscription.NaNIndex + "Name:" + Name + "(this[" + index + "]:get)");
                    return null;
                }
            }
            set
            {
                try
                {
                    // Replaces in place: the new entry is linked after the old node, then the old
                    // node goes, and the rest keep their order. The new entry's name is not
                    // checked against the others.
                    LinkedListNode<Nodes> Old = Data.Find(Data.ElementAt(index));
                    Data.AddAfter(Old, value);
                    Data.Remove(Old);
                }
                catch (Exception)
                {
                    ErrHandler.Show(ErrorDiscription.NaNIndex + "Name:" + Name + "(this[" + index + "]:set)");
                }
            }
        }
        public Nodes this[string Name]
        {
            get { return Get(Name); }

            set
            {
                try
                {
                    // A missing name makes Get report and return null, and the AddAfter that
                    // follows throws. Two messages show and the list is unchanged.
                    LinkedListNode<Nodes> Old = Data.Find(Get(Name));
                    Data.AddAfter(Old, value);
                    Data.Remove(Old);
                }
                catch (Exception)
                {
                    ErrHandler.Show(ErrorDiscription.NaNName + " Name:" + this.Name + "(this[" + Name + "]:set)");
                }
            }
        }
        public int Count { get { return Data.Count; } }

        public PList(string Name) { this.Name = Name; }


        public Nodes Get(string NodesName)
        {
            for (int i = 0; i < Data.Count; i++) { if (Data.ElementAt(i).Name == NodesName) { return Data.ElementAt(i); } }
            ErrHandler.Show(ErrorDiscription.NaNName + " Name:" + Name + "(Get(" + NodesName + "))");
            return null;
        }

        /// <summary>
        /// Same scan as Get but with no message box; Contain uses it so that a plain check shows
        /// nothing.
        /// </summary>
        private Nodes get(string NodesName)
        {
            for (int i = 0; i < Data.Count; i++) { if (Data.ElementAt(i).Name == NodesName) { return Data.ElementAt(i); } }
            return null;
        }

        public string[] GetAllNodesName()
        {
            LinkedList<string> NodesName = new LinkedList<string>();
            foreach (Nodes N in Data) { NodesName.AddLast(N.Name); }
            return NodesName.ToArray();
        }

        public bool AddNodes(Nodes nodes)
        {
            if (CheckExist(nodes.Name) == false) { Data.AddLast(nodes); return true; }
            ErrHandler.Show(ErrorDiscription.RepeatedName + "Name:" + Name + " //AddNodes(" + nodes.Name + ")");
            return false;
        }
        public bool AddData(string Name, object Data)
        {
            // The name check comes first, so a repeated name adds nothing; otherwise Data is
            // stored through the new entry's Value.
            if (CheckExist(Name) == false) { Nodes nodes = new Nodes(Name); nodes.Value = Data; this.Data.AddLast(nodes); return true; }
            ErrHandler.Show(ErrorDiscription.RepeatedName + "Name:" + this.Name + " //AddData(" + Name + "," + Data.ToString() + ")");
            return false;
        }
        public bool AddData(string Name, long Data, Variable variable)
        {
            // Wraps the number in one Node of the given kind, e.g. AddData("Mask", 255,
            // Variable.Hex).
            if (CheckExist(Name) == false) { Nodes nodes = new Nodes(Name); nodes.AddLast(new Node(Data, variable)); this.Data.AddLast(nodes); return true; }
            ErrHandler.Show(ErrorDiscription.RepeatedName + "Name:" + this.Name + " //AddData(" + Name + "," + Data.ToString() + ")");
            return false;
        }
        public bool AddData(string Name, object Data, Variable variable)
        {
            if (CheckExist(Name) == false) { Nodes nodes = new Nodes(Name); nodes.AddLast(new Node(Data, variable)); this.Data.AddLast(nodes); return true; }
            ErrHandler.Show(ErrorDiscription.RepeatedName + "Name:" + this.Name + " //AddData(" + Name + "," + Data.ToString() + ")");
            return false;
        }

        public bool Replaced(int index, Nodes NewNode)
        {
            try
            {
                // The new entry goes right after the old one, so the old one is still at index and
                // the second ElementAt(index) finds it to remove. An index out of range throws
                // before anything changes.
                Data.AddAfter(Data.Find(Data.ElementAt(index)), NewNode);
                Data.Remove(Data.ElementAt(index));
                return true;
            }
            catch (Exception)
            {
                ErrHandler.Show(ErrorDiscription.NaNData + " Name:" + Name + "  Replaced(Index:" + index + ")");
                return false;
            }
        }

        public bool Remove(int index)
        {
            try
            {
                Data.Remove(Data.ElementAt(index));
                return true;
            }
            catch (Exception)
            {
                ErrHandler.Show(ErrorDiscription.NaNData + " Name:" + Name + "  Remove(Index:" + index + ")");
                return false;
            }
        }
        public bool Remove(string Name)
        {
            try
            {
                // Works on a snapshot of the names, so removal does not disturb the loop. Every
                // entry with that name goes, and an absent name still returns true.
                foreach (string i in GetAllNodesName()) { if (i == Name) { Data.Remove(Get(i)); } }
                return true;
            }
            catch (Exception)
            {
                ErrHandler.Show(ErrorDiscription.NaNData + " Name:" + this.Name + "  Remove(" + Name + ")");
                return false;
            }
        }

        public bool RemoveFirst()
        {
            try
            {
                // An empty list throws here, and that is reported.
                Data.RemoveFirst();
                return true;
            }
            catch (Exception)
            {
                ErrHandler.Show(ErrorDiscription.NaNData + " Name:" + Name + " (RemoveFirst)");
                return false;
            }
        }
        public bool RemoveLast()
        {
            try
            {
                Data.RemoveLast();
                return true;
            }
            catch (Exception)
            {
                ErrHandler.Show(ErrorDiscription.NaNData + " Name:" + Name + " (RemoveLast)");
                return false;
            }
        }
        public void Clear()
        {
            Data.Clear();
        }

        public bool Contain(string NodesName)
        {
            if (get(NodesName) == null) { return false; }
            else { return true; }
        }

        private bool CheckExist(string Name) { foreach (Nodes NO in Data) { if (NO.Name == Name) { return true; } } return false; }

        public override string ToString()
        {
            // Writes the block PFile.OpenFile reads: a *Name header, one line per entry, then
            // *End.
            string str = "*" + Name + "\r\n";
            foreach (Nodes N in Data) { str += N.ToString() + "\r\n"; }
            str += "*End\r\n";
            return str;
        }

        public IEnumerator GetEnumerator()
        {
            // Hands out the inner list's own enumerator, so foreach leaves position alone.
            return Data.GetEnumerator();
        }

        public bool MoveNext()
        {
            // Moves first and then tests, so the first call lands on entry 0; on an empty list it
            // returns false.
            position++;
            return (position < Data.Count);
        }

        public void Reset()
        {
            position = -1;
        }

        /// <summary>
        /// Reads by position, so it throws before the first MoveNext or after the last.
        /// </summary>
        public object Current { get { return Data.ElementAt(position); } }

        private static class ErrorDiscription
        {
            public static string NaNIndex = "#E(L0) : Index Didn't Existed.";
            public static string NaNData = "#E(L1) : Data Didn't Existed.";
            public static string NaNNode = "#E(L2) : Old Nodes Is Null, Denied of Data Setting.";
            public static string NaNName = "#E(L3) : Name Didn't Existed.";
            public static string RepeatedName = "#E(L4) : Name is Repeated.";
        }
    }
}
