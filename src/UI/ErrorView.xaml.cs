/*
 * Fills the message from the error type and leaves only the header's buttons. Minimize shrinks the
 * hosting window, and close shuts the application's main window.
 */
using System;
using System.Windows.Controls;

namespace WebCompanionInstaller.UI
{
    public partial class ErrorView : UserControl
    {
        /// <summary>
        /// The error page without buttons; only the header's close and minimize remain.
        /// </summary>
        public ErrorView(ErrorType errorType)
        {
            // InitializeComponent must run first, as it creates ErrorMessage and DialogHeader,
            // which the next lines use.
            InitializeComponent();
            ErrorMessage.Text = errorType.GetMessage();
            DialogHeader.MinimizeButtonClicked += DialogHeader_MinimizeButtonClicked;
            DialogHeader.CloseButtonClicked += DialogHeader_CloseButtonClicked;
        }

        void DialogHeader_MinimizeButtonClicked(object sender, EventArgs e)
        {
            var window = System.Windows.Window.GetWindow(this);
            window.WindowState = System.Windows.WindowState.Minimized;
        }

        void DialogHeader_CloseButtonClicked(object sender, EventArgs e)
        {
            System.Windows.Application.Current.MainWindow.Close();
        }
    }
}
