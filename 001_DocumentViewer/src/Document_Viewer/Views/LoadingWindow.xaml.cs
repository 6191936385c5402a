using System.Windows;

namespace Document_Viewer.Views
{
    /// <summary>
    /// A small borderless window that shows a message while a long task runs.
    /// </summary>
    public partial class LoadingWindow : Window
    {
        public LoadingWindow(string message)
        {
            InitializeComponent();
            MessageText.Text = message;
        }
    }
}
