/*
 * Completion dialog that shows the output folder path as hyperlink text and opens that folder in
 * the shell when the link is clicked.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Document_Viewer.Views
{
    public partial class ConversionCompleteWindow : Window
    {
        private readonly string _outputFolder;

        public ConversionCompleteWindow(string outputFolder)
        {
            InitializeComponent();
            _outputFolder = outputFolder;
            Title = ApplicationConfig.GetObject.GetToolObject().GetToolName();
            // Removes the hyperlink's existing inline content so that only the folder path
            // appears.
            OutputFolderLink.Inlines.Clear();
            OutputFolderLink.Inlines.Add(outputFolder);
        }

        private void OutputFolderLink_Click(object sender, RoutedEventArgs e)
        {
            // If the folder no longer exists, the click does nothing.
            if (Directory.Exists(_outputFolder))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = _outputFolder,
                    UseShellExecute = true
                });
            }
        }
    }
}
