using System.Windows.Controls;

namespace Ralnelix.Rc3dSuite.Installer.UI.View
{
    /// <summary>
    /// Interaction logic for ProgressPage.xaml
    /// </summary>
    public partial class ProgressPage : UserControl
    {
        /// <summary>
        /// Only loads the XAML content. There is no code-behind logic.
        /// </summary>
        public ProgressPage()
        {
            InitializeComponent();
        }
    }
}
