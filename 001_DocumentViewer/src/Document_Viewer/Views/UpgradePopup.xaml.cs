/*
 * Shows the upgrade dialog. The constructor fills the subtitle from the tool object and binds a
 * view model built from the given tool version, whose CloseAction sets DialogResult and closes the
 * window. Clicking buy opens the tool's purchase link through the shell, and a missing tool, blank
 * link or launch failure is reported in a message box.
 */
using ApplicationConfig;
using DocumentOprations.ViewModels;
using LicenseApi;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace Document_Viewer.Views;

public partial class UpgradePopup : Window
{
    public UpgradePopup(ToolVersion toolVersion)
    {
        InitializeComponent();
        var tool = GetObject.GetToolObject();
        subtitle.Text = tool.GetUpgradSubTitile();
        UpgradePopupViewModel vm = new UpgradePopupViewModel(toolVersion);
        // The view model ends the dialog through this callback; setting DialogResult only works
        // when the window was shown with ShowDialog.
        vm.CloseAction = result =>
        {
            DialogResult = result;
            Close();
        };

        this.DataContext = vm;
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        // Closing without setting DialogResult makes ShowDialog return false.
        Close();
    }

    private void BuyNow_Click(object sender, MouseButtonEventArgs e)
    {
        try
        {
            var tool = GetObject.GetToolObject();
            if (tool == null)
            {
                MessageBox.Show("Tool information could not be loaded.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            string link = tool.GetBuyLink();
            if (string.IsNullOrWhiteSpace(link))
            {
                MessageBox.Show("Purchase link is not available.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // UseShellExecute lets the shell open the link with its default handler, because .NET
            // Core leaves it false by default.
            Process.Start(new ProcessStartInfo
            {
                FileName = link,
                UseShellExecute = true
            });
        }
        catch (System.ComponentModel.Win32Exception ex)
        {
            // The shell raises Win32Exception when no handler can open the link.
            MessageBox.Show("Unable to open the purchase link.\n\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        catch (Exception ex)
        {
            MessageBox.Show("An unexpected error occurred.\n\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
