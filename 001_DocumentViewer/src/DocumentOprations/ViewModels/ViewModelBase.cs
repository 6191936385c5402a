/*
 * Supplies change notification for the view models: SetProperty stores a value and raises
 * PropertyChanged only when it differs.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DocumentOprations.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // object.Equals handles null and boxes value types; an equal value returns false and
            // raises nothing.
            if (Equals(storage, value)) return false;
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
