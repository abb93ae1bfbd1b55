/*
 * Wires the dialog header's minimize and close events to window actions. Close shuts the
 * application's main window, and minimize minimizes whichever window hosts this control.
 */
using System.Windows.Controls;

namespace WebCompanionInstaller.UI
{
    public partial class MultipleInstanceError : UserControl
    {
        public MultipleInstanceError()
        {
            InitializeComponent();
            DialogHeader.MinimizeButtonClicked += DialogHeader_MinimizeButtonClicked;
            DialogHeader.CloseButtonClicked += DialogHeader_CloseButtonClicked;
        }

        void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Application.Current.MainWindow.Close();
        }

        void DialogHeader_CloseButtonClicked(object sender, System.EventArgs e)
        {
            System.Windows.Application.Current.MainWindow.Close();
        }

        void DialogHeader_MinimizeButtonClicked(object sender, System.EventArgs e)
        {
            // GetWindow returns the window hosting this control, which is not necessarily
            // Application.Current.MainWindow, the window the close handlers use.
            var window = System.Windows.Window.GetWindow(this);
            window.WindowState = System.Windows.WindowState.Minimized;
        }
    }
}
