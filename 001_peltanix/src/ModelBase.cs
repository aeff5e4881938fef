using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace peltanix
{
    /// <summary>
    /// Base of the models and view models: property change notification, a busy flag and a
    /// changed flag that the save logic reads.
    /// </summary>
    public class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value, "IsBusy"); }
        }

        /// <summary>
        /// True once SetChanged marked an edit; SetChanged(false) resets it after loading or saving.
        /// </summary>
        public bool HasChanged { get; private set; }

        public void SetChanged(bool changed = true, string caller = null)
        {
            HasChanged = changed;
        }

        public bool SetProperty<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
