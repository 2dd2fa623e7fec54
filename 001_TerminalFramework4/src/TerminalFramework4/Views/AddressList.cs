/*
 * Keeps an ordered list of address strings in a linked list and exposes it to WPF bindings. Each
 * method that changes the list then assigns ObservableList. That setter ignores the value and only
 * raises the change notification, so bound controls read the getter again and get a fresh copy of
 * the list. The two Binding objects use this instance as their source and can be set on controls
 * by callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Data;

using System.Windows.Threading;
using TerminalCustomControl_Framework4;

namespace TerminalFramework4.Views
{
    public class AddressList : ObservableObject
    {
        public Binding SelectedAddressBinding;
        public Binding ObservableListBinding;
        public LinkedList<string> List = new LinkedList<string>();

        #region Selected Item Property
        public String _selectAddress = String.Empty;
        public String SelectedAddress
        {
            get { return _selectAddress; }
            set
            {
                _selectAddress = value;
                this.OnPropertyChanged("SelectedAddress");
            }
        }
        #endregion

        #region Indexer
        public String this[int index]
        {
            get
            {
                // ElementAt walks the linked list from its head, so lookup cost grows with the
                // index, and an index outside the list throws.
                return List.ElementAt(index);
            }
        }
        #endregion

        #region Property ObservableList
        public ObservableCollection<string> ObservableList
        {
            // Builds a new collection on every read, so edits made to the returned collection
            // never reach List.
            get { return new ObservableCollection<string>(List); }
            set
            {
                this.OnPropertyChanged("ObservableList");
            }
        }
        #endregion

        #region ListControl

        //constructor
        public AddressList()
        {
            ObservableListBinding = new Binding("ObservableList");
            ObservableListBinding.Source = this;
            SelectedAddressBinding = new Binding("SelectedAddress");
            SelectedAddressBinding.Source = this;
        }

        #region Method AddLast
        public void AddLast(string value)
        {
            List.AddLast(value);
            ObservableList = null;
        }
        #endregion

        #region Method AddBefore
        public void AddBefore(string oldNode, string value)
        {
            // If oldNode is not in the list, Find returns null and AddBefore throws
            // ArgumentNullException. When the string appears more than once, the first match is
            // used.
            List.AddBefore(List.Find(oldNode), value);
            ObservableList = null;
        }
        #endregion

        #region Method Contains
        public bool Contains(string value)
        {
            return List.Contains(value);
        }
        #endregion

        #region Method Remove(string)
        public bool Remove(string value)
        {
            if (List.Contains(value))
            {
                // Removes only the first matching string. No notification is raised when the
                // string was not found.
                bool state = List.Remove(value);
                ObservableList = null;
                return state;
            }
            return false;
        }
        #endregion

        #endregion



    }
}
