/*
 * Bindable item with a name, description and optional icon. Its selection raises PropertyChanged
 * only when the value actually changes, and HasIcon is true when Icon holds non-whitespace text.
 */
using System.ComponentModel;

namespace Document_Viewer.Models
{
    public class CategoryItem : INotifyPropertyChanged
    {
        private bool _isSelected;

        public string Name { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }

        /// <summary>
        /// Setting Icon raises no notification, so a binding on HasIcon is not told when Icon
        /// changes.
        /// </summary>
        public bool HasIcon => !string.IsNullOrWhiteSpace(Icon);

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
