/*
 * Wraps one value of type T so WPF can bind to it. Writing Object raises PropertyChanged for
 * "Object", and the ready-made Binding, with path "Object" and this wrapper as its source, can be
 * passed to a control's SetBinding.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MVVMGUITest.MVVM.Models
{
    public class BindingObject<T> : INotifyPropertyChanged
    {
        private T _object;

        public Binding Binding;
        // datatype: T
        // content : value get and set 

        public T Object
        {
            get { return _object; }
            set
            {
                _object = value;
                // Raised on every assignment, even when the value is unchanged, so subscribers run
                // on each write.
                OnPropertyChanged("Object");
            }
        }

        // a Event management
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        // initial without content
        public BindingObject()
        {
            Binding = new Binding("Object");
            Binding.Source = this;
        }

        // initial with content
        public BindingObject(T obj)
        {
            _object = obj;
            Binding = new Binding("Object");
            Binding.Source = this;
        }

    }
}
