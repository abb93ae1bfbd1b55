/*
 * Final page after a successful install: the header's minimize button minimizes the hosting
 * window, the header close and the Close button both close the application's main window, and
 * clicking the guide message opens a help page through BrowserNavigator.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using WebCompanionInstaller.Utils;


namespace WebCompanionInstaller.UI
{
    /// <summary>
    /// Interaction logic for InstallationSuccessView.xaml
    /// </summary>
    public partial class InstallationSuccessView : UserControl
    {
        public InstallationSuccessView()
        {
            InitializeComponent();
            DialogHeader.MinimizeButtonClicked += DialogHeader_MinimizeButtonClicked;
            DialogHeader.CloseButtonClicked += DialogHeader_CloseButtonClicked;

            CloseButton.Content = CloseButton.Content.ToString().ToUpper();
        }

        private void GuideMessage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            BrowserNavigator.Navigate("https://support.example/en/help.php");
        }

        private void DialogHeader_MinimizeButtonClicked(object sender, EventArgs e)
        {
            var win = Window.GetWindow(this);
            win.WindowState = WindowState.Minimized;
        }

        private void DialogHeader_CloseButtonClicked(object sender, EventArgs e)
        {
            // Closes Application.Current.MainWindow rather than the window hosting this view, so
            // it depends on MainWindow being kept current, as BackButton_Click in the progress
            // view does.
            System.Windows.Application.Current.MainWindow.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.MainWindow.Close();
        }
    }
}
