/*
 * User-control version of the converter view, with the same view model and the same click
 * handling. It also queries the license status once while it is being built. The file list and
 * selection state live in DocumentConvertervm; this class only sets bindings and passes input on.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Document_Viewer.Models;
using Document_Viewer.ViewModels;
using DocumentOprations.Models;

namespace Document_Viewer.Views
{
    public partial class DocumentConverterr : UserControl

    {
        /// <summary>
        /// License status read once in the constructor; it stays fixed for the lifetime of the
        /// control.
        /// </summary>
        LicenseApi.ToolVersion m_ToolVersion;
        LicenseApi.LicenseController m_licenseController = null;
        private readonly LogGenerator _logger;
        public DocumentConverterr(ObservableCollection<FileItem> files)
        {
            InitializeComponent();
            DataContext = new DocumentConvertervm(files);
            // Built from the same config tool index and name that LicenseHelper uses.
            m_licenseController = new LicenseApi.LicenseController(ApplicationConfig.GetObject.GetToolObject().GetToolIndex(), ApplicationConfig.GetObject.GetToolObject().GetToolName());
            // 15 is passed in the place where LicenseHelper passes its nDemoDays argument. Unlike
            // LicenseHelper, nothing here catches a failure, so an exception leaves the
            // constructor.
            m_ToolVersion = m_licenseController.GetLicenceStatus(15);
            _logger = new LogGenerator("DocumentConverter");
        }

        private void FileItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a Border bound to a FileItem reacts; each click flips its selection.
            if ((sender as Border)?.DataContext is FileItem item)
                item.IsSelected = !item.IsSelected;
        }

        public void UpdateFiles(System.Collections.ObjectModel.ObservableCollection<FileItem> files)
        {
            // Passes the new collection on only if the DataContext is the converter view model.
            if (DataContext is DocumentConvertervm vm)
            {
                vm.UpdateFiles(files);
            }
        }

        private void CategoryGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is FormatCategory category)
            {
                // Always sets the flag to true; clicking again never clears it.
                category.IsSelected = true;
            }
        }
    }
}
