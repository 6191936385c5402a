/*
 * Code-behind for a Filters window that loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;


namespace Document_Viewer.Views
{
    public partial class Filters : Window
    {
        public Filters()
        {
            InitializeComponent();
        }

        private void Extract_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
