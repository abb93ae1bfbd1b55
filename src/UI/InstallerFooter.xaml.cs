using System.Windows.Controls;

namespace WebCompanionInstaller.UI
{
    /// <summary>
    /// Interaction logic for InstallerFooter.xaml
    /// </summary>
    public partial class InstallerFooter : UserControl
    {
        /// <summary>
        /// Shows only the logo in the bottom row of the dialog.
        /// </summary>
        public InstallerFooter()
        {
            InitializeComponent();
        }
    }
}
