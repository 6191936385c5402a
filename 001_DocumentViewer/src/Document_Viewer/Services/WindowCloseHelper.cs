using System.Windows;

namespace Document_Viewer.Services
{
    public static class WindowCloseHelper
    {
        /// <summary>
        /// Set once the user confirms, so the Closing events raised during Shutdown skip the
        /// prompt.
        /// </summary>
        private static bool _isApplicationClosing = false;
        public static void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // If exit was already decided (via close button), allow shutdown
            if (_isApplicationClosing)
                return;

            var result = MessageBox.Show(
                "Are you sure you want to exit?",
                ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            // Only an explicit Yes proceeds; any other answer keeps the window open.
            if (result != MessageBoxResult.Yes)
            {
                e.Cancel = true;
                return;
            }

            // Mark that we are really exiting
            _isApplicationClosing = true;

            // Close the entire application reliably
            Application.Current.Shutdown();
            return;
        }
    }

}
