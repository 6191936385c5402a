/*
 * Code-behind for the About dialog. It fills in the tool name, version and website link from the
 * application config, and the window title copies the tool name. Both hyperlink handlers pass the
 * clicked URI to the shell, so the system default handler opens it.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using LicenseApi;

namespace Document_Viewer.Views
{
    public partial class AboutUsWindow : Window
    {
        public AboutUsWindow()
        {
            // Must run first, because the named text blocks and link used below are created by it.
            InitializeComponent();
            try
            {
                txtToolName.Text = ApplicationConfig.GetObject.GetToolObject().GetToolName();
                Title = txtToolName.Text;
                versionToolName.Text = ApplicationConfig.GetObject.GetToolObject().GetToolVersion();
                // new Uri throws on a malformed or relative link; the catch then reports it, and
                // the name and version set above stay shown.
                WebsiteLink.NavigateUri = new Uri(ApplicationConfig.GetObject.GetToolObject().GetWebsiteLink());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Something went wrong : " + ex);
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OpenSupportEmail(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the OS choose the handler, for example the mail client for a
            // mailto URI.
            Process.Start(new
                ProcessStartInfo(e.Uri.AbsoluteUri)
            { UseShellExecute = true }
            );
            // Marks the event handled so the hyperlink does not also try to navigate inside the
            // window.
            e.Handled = true;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new
                              ProcessStartInfo(e.Uri.AbsoluteUri)
                              { UseShellExecute = true }
                             );
                e.Handled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Something Wrong" + ex);
            }
        }
    }
}
