using System.Windows;
using System.Windows.Controls;

namespace EscalationBrowser
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        /// <summary>
        /// Loads the about window's markup; the window has no behaviour.
        /// </summary>
        public AboutWindow()
        {
            InitializeComponent();
        }
    }
}
