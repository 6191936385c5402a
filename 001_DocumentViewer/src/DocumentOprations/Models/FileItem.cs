using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;

namespace DocumentOprations.Models
{
    /// <summary>
    /// One file picked by the user; the name and the extension (with its dot) are taken from
    /// FilePath, and IsSelected raises PropertyChanged for the lists and view models.
    /// </summary>
    public class FileItem : INotifyPropertyChanged
    {
        public string FilePath { get; set; }
        public string FileName => Path.GetFileName(FilePath);
        public string Extension => Path.GetExtension(FilePath);
        public string Password { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
