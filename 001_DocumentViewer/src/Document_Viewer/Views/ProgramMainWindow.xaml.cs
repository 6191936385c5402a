using ApplicationConfig;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Document_Viewer.Views;

/// <summary>
/// Main programme window which use to open HomePage
/// HomePage is main page which contains all actions,
/// This window used to get open file for performing
/// actions
/// </summary>
public partial class ProgramMainWindow : Window
{
    /// <summary>
    /// Contains Tool Name
    /// </summary>
    private string toolName;

    /// <summary>
    /// Constructor
    /// </summary>
    public ProgramMainWindow()
    {
        InitializeComponent();
        Title = GetObject.GetToolObject().GetToolName();

        // The home view is shared, so reopening this window reuses the existing page and its state
        // instead of building a new one.
        if (GetHomeObject.HomeViewObject == null)
            GetHomeObject.HomeViewObject ??= new();

        // Only one page is shown at a time; opening another page replaces this one in MainContent.
        OpenPage(GetHomeObject.HomeViewObject);
    }

    /// <summary>
    /// Open <Page>
    /// </summary>
    /// <param name="page">
    /// <Page> to open
    /// </param>
    public void OpenPage(UserControl page)
    {
        MainContent.Content = page;
    }

    /// <summary>
    /// Show close application pop up before closing
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ProgramMainWindow_Closing(object sender, CancelEventArgs e)
    {
        MessageBoxResult result = MessageBox.Show("Are you sure you want to close the application?",
            GetObject.GetToolObject().GetToolName(),
            MessageBoxButton.YesNo,
            MessageBoxImage.Question);

        // Only an explicit No keeps the window open; Yes lets closing go ahead.
        if (result == MessageBoxResult.No)
        {
            // Cancelling here stops the window from closing, including closes started from code,
            // so every close path must get past this prompt.
            e.Cancel = true;
        }
    }
}
