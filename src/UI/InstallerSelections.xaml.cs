using System;
using System.Windows;
using System.Windows.Controls;

namespace WebCompanionInstaller.UI
{
    /// <summary>
    /// Interaction logic for InstallerSelections.xaml
    /// </summary>
    public partial class InstallerSelections : UserControl
    {
        /// <summary>
        /// Install and Cancel report through ServiceController, as the local service does, so
        /// MainWindow handles a click here and a call to the service the same way.
        /// </summary>
        public InstallerSelections()
        {
            InitializeComponent();
            DialogHeader.MinimizeButtonClicked += DialogHeader_MinimizeButtonClicked;
            DialogHeader.CloseButtonClicked += DialogHeader_CloseButtonClicked;
        }

        private void DialogHeader_MinimizeButtonClicked(object sender, EventArgs e)
        {
            var win = Window.GetWindow(this);
            win.WindowState = WindowState.Minimized;
        }

        private void DialogHeader_CloseButtonClicked(object sender, EventArgs e)
        {
            new ServiceController().ReportCancelClick(EventArgs.Empty);
        }

        /// <summary>
        /// The option values are the items' numeric tags, which InstallationProgressView parses.
        /// </summary>
        private void InstallButton_Click(object sender, RoutedEventArgs e)
        {
            ServiceController.ReportUserSelection((string)HomepageCombo.SelectedValue, (string)SearchCombo.SelectedValue);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            new ServiceController().ReportCancelClick(EventArgs.Empty);
        }
    }
}
