// Stand-in for the larger program's view-model base class (SnagitCommonDotNet.Utilities.VmBase): change
// notification only.
using System.ComponentModel;

namespace SnagitCommonDotNet.Utilities
{
    public class VmBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
