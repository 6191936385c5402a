/*
 * Window that hosts the document converter. A view model built from the passed file collection
 * drives all bindings. The code-behind only turns mouse clicks into selection changes and passes
 * replacement file lists on to that view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Document_Viewer.Models;
using Document_Viewer.Services;
using Document_Viewer.ViewModels;
using DocumentOprations.Models;
using DocumentOprations.ViewModels;

namespace Document_Viewer.Views
{
    public partial class DocumentConverter : Window

    {
        private readonly LogGenerator _logger;
        public DocumentConverter(System.Collections.ObjectModel.ObservableCollection<FileItem> files)
        {
            InitializeComponent();
            DataContext = new DocumentConvertervm(files);
            _logger = new LogGenerator("DocumentConverter");
        }

        private void FileItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only clicks on a Border bound to a FileItem flip its selection; clicking twice
            // deselects it.
            if ((sender as Border)?.DataContext is FileItem item)
                item.IsSelected = !item.IsSelected;
        }

        public void UpdateFiles(System.Collections.ObjectModel.ObservableCollection<FileItem> files)
        {
            // Passes the files on only while the DataContext is still the converter view model;
            // otherwise the call is ignored.
            if (DataContext is DocumentConvertervm vm)
            {
                vm.UpdateFiles(files);
            }
        }

        private void CategoryGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is FormatCategory category)
            {
                // Always sets the flag to true, so clicking an already selected category leaves it
                // selected.
                category.IsSelected = true;
            }
        }

    }
}
