using System.Windows;
using Document_Viewer.Views;
using DocumentOprations.Services;

namespace Document_Viewer
{
    /// <summary>
    /// The program's start: installs the error handlers and shows the main window with the home
    /// page.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ApplicationErrorHandler.Initialize();
            new ProgramMainWindow().Show();
        }
    }
}
