/*
 * Holds the progress text shown during an operation. Each assignment to ProgressMessage raises
 * PropertyChanged under that name, so a WPF binding to it refreshes.
 */
using System.ComponentModel;

namespace WebCompanionInstaller.UI
{
    public class InstallerProgressViewModel : INotifyPropertyChanged
    {
        string progressMessage;

        public string ProgressMessage {

            get { return progressMessage; }
            set
            {
                progressMessage = value;
                // The event is raised even when the new text equals the old one.
                NotifyPropertyChanged("ProgressMessage");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

    }

}
