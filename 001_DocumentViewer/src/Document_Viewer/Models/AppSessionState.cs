/*
 * Static holder for state shared across the session: the selected files and a set of selected
 * extensions, both kept for the life of the process.
 */
using DocumentOprations.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Document_Viewer.Models
{
    public static class AppSessionState
    {
        public static ObservableCollection<DocumentOprations.Models.FileItem> SelectedFiles { get; set; } = new ObservableCollection<DocumentOprations.Models.FileItem>();
        public static HashSet<string> _selectedExtensions = new HashSet<string>();
    }
}
