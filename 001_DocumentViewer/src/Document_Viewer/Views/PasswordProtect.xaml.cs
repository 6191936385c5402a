using DocumentOprations.Services;
using LicenseApi;
using System.Security.Cryptography;
using System.Windows;

namespace Document_Viewer.Views
{
    /// <summary>
    /// User this class to get password
    /// For applying password protection
    /// then after OK button press this
    /// class return password
    /// </summary>
    public partial class PasswordProtect : Window
    {
        /// <summary>
        /// Stays empty unless OK was pressed, so a caller should check the dialog result before
        /// reading it.
        /// </summary>
        public string Password { get; private set; } = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public PasswordProtect(string fileName)
        {
            InitializeComponent();
            // Owning the main window lets CenterOwner in the markup place the dialog over it.
            Owner = Application.Current.MainWindow;
            FileNameText.Text = fileName;
        }

        /// <summary>
        /// Handle OK button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Password = PstPasswordBox.Password;
            // Setting DialogResult is what makes ShowDialog return true; the password is copied
            // first so it is ready when ShowDialog returns.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Handle Cancel button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // The Cancel button is also IsCancel, so Escape reaches this handler and ShowDialog
            // returns false.
            DialogResult = false;
            Close();
        }
    }
}
