using System.ComponentModel;

namespace TerminalCustomControl_Framework4
{
    /// <summary>
    /// Base for bindable models: a derived class calls OnPropertyChanged with the name of the
    /// property it has just changed, and bound views read that property again.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
