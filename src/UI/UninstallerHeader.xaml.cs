using System;
using System.Windows;
using System.Windows.Controls;

namespace WebCompanionInstaller.UI
{
    /// <summary>
    /// Interaction logic for UninstallerHeader.xaml
    /// </summary>
    public partial class UninstallerHeader : UserControl
    {
        public event EventHandler CloseButtonClicked;
        public event EventHandler MinimizeButtonClicked;

        /// <summary>
        /// The window has no title bar, so the pages hosting this header subscribe to its close
        /// and minimize events.
        /// </summary>
        public UninstallerHeader()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloseButtonClicked != null)
            {
                CloseButtonClicked(this, EventArgs.Empty);
            }
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (MinimizeButtonClicked != null)
            {
                MinimizeButtonClicked(this, EventArgs.Empty);
            }
        }
    }
}
