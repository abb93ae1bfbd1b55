using System;

namespace WebCompanionInstaller
{
    /// <summary>
    /// Passes the user's choices on to MainWindow. The events are static, so a listener hears
    /// every controller, including the one each cancel click creates.
    /// </summary>
    internal class ServiceController
    {
        internal delegate void UserSelectionHandler(string homepage, string search);

        internal static event UserSelectionHandler UserSelectionReported;
        internal static event EventHandler CancelClicked;

        internal static void ReportUserSelection(string homepage, string search)
        {
            UserSelectionHandler handler = UserSelectionReported;
            if (handler != null)
            {
                handler(homepage, search);
            }
        }

        internal void ReportCancelClick(EventArgs e)
        {
            EventHandler handler = CancelClicked;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
