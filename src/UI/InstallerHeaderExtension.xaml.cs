/*
 * Header control with no logic of its own beyond loading its XAML layout.
 */
using System.Windows.Controls;

namespace WebCompanionInstaller.UI
{
    public partial class InstallerHeaderExtension : UserControl
    {
        public InstallerHeaderExtension()
        {
            InitializeComponent();
        }
    }
}
