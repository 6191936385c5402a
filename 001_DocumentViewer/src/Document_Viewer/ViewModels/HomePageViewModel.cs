using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Document_Viewer.Commands;
using Document_Viewer.Models;
using Document_Viewer.Views;
using DocumentOprations.Models;
using Microsoft.Win32;

namespace Document_Viewer.ViewModels
{
    /// <summary>
    /// View model of the home page: the file types the user may pick, and the commands that pick
    /// the files and open the viewer page with them.
    /// </summary>
    public class HomePageViewModel
    {
        /// <summary>
        /// The two package kinds the viewer and the converters handle, both ticked at start.
        /// </summary>
        public static ObservableCollection<FileTypeItem> FileTypes { get; } = new ObservableCollection<FileTypeItem>
        {
            new FileTypeItem { Extension = ".xps", Description = "XPS Document", IsSelected = true },
            new FileTypeItem { Extension = ".oxps", Description = "OpenXPS Document", IsSelected = true }
        };

        public ICommand SelectFilesCommand { get; }
        public ICommand AboutCommand { get; }

        public HomePageViewModel()
        {
            SelectFilesCommand = new RelayCommand(SelectFiles);
            AboutCommand = new RelayCommand(() => new AboutUsWindow { Owner = Application.Current.MainWindow }.ShowDialog());
        }

        /// <summary>
        /// The OpenFileDialog filter of the ticked types, e.g. "Supported Files (*.xps;*.oxps)|*.xps;*.oxps".
        /// </summary>
        public static string BuildFilter()
        {
            string patterns = string.Join(";", FileTypes.Where(t => t.IsSelected).Select(t => "*" + t.Extension));
            return $"Supported Files ({patterns})|{patterns}";
        }

        public static Task<FileItem> ProcessSingleFileAsync(string path)
        {
            return Task.FromResult(new FileItem { FilePath = Path.GetFullPath(path) });
        }

        private async void SelectFiles()
        {
            if (!FileTypes.Any(t => t.IsSelected))
            {
                MessageBox.Show("Please select at least one file type.", ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var dialog = new OpenFileDialog
            {
                Multiselect = true,
                Filter = BuildFilter()
            };

            if (dialog.ShowDialog() != true)
                return;

            FileItem[] files = await Task.WhenAll(dialog.FileNames.Select(ProcessSingleFileAsync));
            AppSessionState.SelectedFiles = new ObservableCollection<FileItem>(files);

            Application.Current.Windows.OfType<ProgramMainWindow>().FirstOrDefault()
                ?.OpenPage(new ViewerPage(AppSessionState.SelectedFiles));
        }
    }
}
