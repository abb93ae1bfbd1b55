/*
 * Final page after a successful uninstall. It keeps the partner and campaign identifiers it is
 * given. Its close button appends them as query values to the address it opens, then closes the
 * main window. The header's close button closes the window without opening anything.
 */
using System.Windows.Controls;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.UI
{
    public partial class UninstallSuccessView : UserControl
    {
        public UninstallSuccessView(string partner, string campaign)
        {
            partnerID = partner;
            campaignID = campaign;
            InitializeComponent();

            DialogHeader.MinimizeButtonClicked += DialogHeader_MinimizeButtonClicked;
            DialogHeader.CloseButtonClicked += DialogHeader_CloseButtonClicked;
        }

        string partnerID = string.Empty;
        string campaignID = string.Empty;

        void DialogHeader_MinimizeButtonClicked(object sender, System.EventArgs e)
        {
            var window = System.Windows.Window.GetWindow(this);
            window.WindowState = System.Windows.WindowState.Minimized;
        }

        void DialogHeader_CloseButtonClicked(object sender, System.EventArgs e)
        {
            System.Windows.Application.Current.MainWindow.Close();
        }

        void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The identifiers are appended as given, so empty ones produce empty query values, as
            // in utm_medium=&utm_campaign=. Navigate swallows launch failures, so the Close call
            // below always runs.
            BrowserNavigator.Navigate("https://product-site.example/uninstall.php?utm_source=wc&utm_medium=" + partnerID + "&utm_campaign=" + campaignID);
            System.Windows.Application.Current.MainWindow.Close();
        }

        void GuideMessage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            BrowserNavigator.Navigate("https://product-site.example/en/help.php");
        }

    }
}
