using System.IO;
using DocumentOprations.ViewModels;

namespace DocumentOprations.Models
{
    /// <summary>
    /// One file picked by the user; the name and the extension (with its dot) are taken from
    /// FilePath, and IsSelected raises PropertyChanged for the lists and view models.
    /// </summary>
    public class FileItem : ViewModelBase
    {
        public string FilePath { get; set; }
        public string FileName => Path.GetFileName(FilePath);
        public string Extension => Path.GetExtension(FilePath);
        public string Password { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
