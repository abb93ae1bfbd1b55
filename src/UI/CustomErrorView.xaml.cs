/*
 * Builds the error page from an ErrorType, whose message GetMessage supplies. The header's
 * minimize shrinks the window hosting this view. Both the header's close and the page's Close
 * button close the application's main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WebCompanionInstaller.UI
{
    /// <summary>
    /// Interaction logic for CustomErrorView.xaml
    /// </summary>
    public partial class CustomErrorView : UserControl
    {
        /// <summary>
        /// The error page with a Close button; the message follows the error type.
        /// </summary>
        public CustomErrorView(ErrorType errorType)
        {
            InitializeComponent();
            ErrorMessage.Text = errorType.GetMessage();
            // The handlers are attached after InitializeComponent, which creates DialogHeader;
            // before that call the field is null.
            DialogHeader.MinimizeButtonClicked += DialogHeader_MinimizeButtonClicked;
            DialogHeader.CloseButtonClicked += DialogHeader_CloseButtonClicked;
        }

        private void DialogHeader_MinimizeButtonClicked(object sender, EventArgs e)
        {
            // GetWindow finds the window that hosts this control, and that window is the one
            // minimized.
            var win = Window.GetWindow(this);
            win.WindowState = WindowState.Minimized;
        }

        private void DialogHeader_CloseButtonClicked(object sender, EventArgs e)
        {
            System.Windows.Application.Current.MainWindow.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.MainWindow.Close();
        }
    }
}
