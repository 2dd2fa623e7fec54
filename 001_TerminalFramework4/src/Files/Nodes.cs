/*
 * Nodes is a named, ordered list of Node values held in a LinkedList and addressed by zero-based
 * position. Positional members locate an element with ElementAt, then Find turns it back into a
 * list entry so LinkedList can insert or remove beside it. Failures are caught, and most members
 * report through ErrHandler.Show and return null or false instead of throwing. Value treats the
 * first node as the list's single value, and ToString writes the name followed by each node's
 * text, comma separated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Files;
using System.Windows;

namespace Files
{
    public class Nodes
    {
        public readonly string Name;
        /// <summary>
        /// ElementAt walks from the head, so each indexed access takes time in proportion to the
        /// index. An out-of-range index reports NaNIndex and the getter returns null.
        /// </summary>
        public Node this[int index]
        {
            get
            {
                try
                {
                    return _Data.ElementAt<Node>(index);
                }
                catch (Exception)
                {
                    ErrHandler.Show(ErrorDiscription.NaNIndex + " Name:" + Name + "(this[" + index.ToString() + "]:get)");
                    return null;
                }
            }
            set
            {
                try
                {
                    // The new node is inserted right after the old one and the old entry is then
                    // removed, so the new node takes its position; an index past the end makes
                    // ElementAt throw before the list changes.
                    var Old = _Data.Find(_Data.ElementAt<Node>(index));
                    _Data.AddAfter(Old, value);
                    _Data.Remove(Old);
                }
                catch (Exception)
                {
                    ErrHandler.Show(ErrorDiscription.NaNIndex + " Name:" + Name + "(this[" + index.ToString() + "]:set)");
                }
            }
        }
        public object Value
        {
            get
            {
                // An empty list makes ElementAt throw, reported as NaNData with a null result.
                try
                {
                    return _Data.ElementAt<Node>(0).Data;
                }
                catch (Exception)
                {
                    ErrHandler.Show(ErrorDiscription.NaNData + " Name:" + Name + "(Value:get)");
                    return null;
                }
            }
            set
            {
                // An empty list gets a new first node whose tag is inferred from value; otherwise
                // the first node keeps its tag and converts value to it, so writing 3 to a Double
                // node stores 3.0.
                if (_Data.Count == 0)
                {         
                    _Data.AddFirst(new Node(value));               
                }
                else
                    _Data.ElementAt<Node>(0).Data = value;
                return;
            }
        }
        public int Count
        {
            get
            {
                return _Data.Count;
            }
        }
        /// <summary>
        /// Backing list, read by Count and by every positional member.
        /// </summary>
        private LinkedList<Node> _Data = new LinkedList<Node>();

        public Nodes(string Name)
        {
            this.Name = Name;
        }
        /// <summary>
        /// The array's nodes are copied into a new list in array order; the Node objects themselves
        /// are shared with the caller.
        /// </summary>
        public Nodes(string Name, Node[] nodes)
        {
            _Data = new LinkedList<Node>(nodes);
            this.Name = Name;
        }
        public void AddFirst(Node node)
        {
            _Data.AddFirst(node);
        }
        public void AddFirst(object Data)
        {
            _Data.AddFirst(new Node(Data));
        }
        public void AddLast(Node node)
        {
            _Data.AddLast(node);
        }
        public void AddLast(object Data)
        {
            _Data.AddLast(new Node(Data));
        }
        public bool AddAfter(int index , Node NewNode)
        {
            try
            {
                _Data.AddAfter(_Data.Find(_Data.ElementAt<Node>(index)), NewNode);
                return true;
            }
            catch (Exception)
            {
                ErrHandler.Show(ErrorDiscription.NaNData + " AddAfter(Index:" + index.ToString() + ")");
                return false;
            }
        }
        /// <summary>
        /// Unlike the Node overload, a failure here returns false without a report.
        /// </summary>
        public bool AddAfter(int index,object Data)
        {
            try
            {
                _Data.AddAfter(_Data.Find(_Data.ElementAt<Node>(index)), new Node(Data));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// After AddAfter the old node is still at index and the new one at index + 1, so removing
        /// ElementAt(index) drops the old one. Example: [a, b, c] with index 1 and x becomes [a, b,
        /// x, c], then [a, x, c].
        /// </summary>
        public bool Replaced(int index , Node NewNode)
        {
            try
            {
                _Data.AddAfter(_Data.Find(_Data.ElementAt<Node>(index)), NewNode);
                _Data.Remove(_Data.ElementAt<Node>(index));
                return true;
            }
            catch (Exception)
            {
                ErrHandler.Show(ErrorDiscription.NaNData + " Name:" + Name + "  Replaced(Index:" + index.ToString() + ")");
                return false;
            }
        }
        public bool Replaced(int index, object Data)
        {
            try
            {
                _Data.AddAfter(_Data.Find(_Data.ElementAt<Node>(index)), new Node(Data));
                _Data.Remove(_Data.ElementAt<Node>(index));
                return true;
            }
            catch (Exception)
            {
                ErrHandler.Show(ErrorDiscription.NaNData + " Name:" + Name + "  Replaced(Index:" + index.ToString() + ")");
                return false;
            }
        }
        public bool Remove(int index)
        {
            try
            {
                _Data.Remove(_Data.ElementAt<Node>(index));
                return true;
            }
            catch (Exception)
            {
                ErrHandler.Show(ErrorDiscription.NaNData + " Name:" + Name + "  Remove(Index:" + index.ToString() + ")");
                return false;
            }
        }
        /// <summary>
        /// On an empty list LinkedList throws InvalidOperationException, turned into a reported
        /// false here and in RemoveLast.
        /// </summary>
        public bool RemoveFirst()
        {
            try
            {
                _Data.RemoveFirst();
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
                _Data.RemoveLast();
                return true;
            }
            catch (Exception)
            {
                ErrHandler.Show(ErrorDiscription.NaNData + " Name:" + Name + " (RemoveLast)");
                return false;
            }
        }
        /// <summary>
        /// A fresh list, so adding or removing there leaves this Nodes unchanged, but the Node
        /// objects are the same and edits to their Data show through.
        /// </summary>
        public LinkedList<Node> GetAllData()
        {
            LinkedList<Node> R = new LinkedList<Node>();
            foreach(var node in _Data)
            {
                R.AddLast(node);
            }
            return R;
        }
        /// <summary>
        /// Example: a list named English with two string nodes gives
        /// English,"Language\eng.sub","UserGuide\UserGuide_eng.pdf", and an empty list gives only
        /// English followed by a comma.
        /// </summary>
        public override string ToString()
        {
            string R = Name + ",";
            for(int i = 0 ;i < _Data.Count; i ++)
            {
                R += _Data.ElementAt<Node>(i).ToString();
                if (i < _Data.Count - 1)
                    R += ",";
            }
            return R;
        }
        /// <summary>
        /// Message texts passed to ErrHandler.Show.
        /// </summary>
        static class ErrorDiscription
        {
            public static string NaNIndex = "#E(NS0) : Node Index Didn't Existed.";
            public static string NaNData = "#E(NS1) : Node Dara didn't Existed.";
            public static string NaNNode = "#E(NS2) : Old Node Is Null, Denied of Data Setting.";
        }
    }
}
