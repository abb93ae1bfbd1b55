using System.Windows.Controls;

namespace WebCompanionInstaller.UI
{
    public partial class UninstallerHeaderExtension : UserControl
    {
        /// <summary>
        /// Holds only the logo row that sits under the uninstaller's header.
        /// </summary>
        public UninstallerHeaderExtension()
        {
            InitializeComponent();
        }
    }
}
