using System.Windows.Controls;

namespace Ralnelix.Rc3dSuite.Installer.UI.View
{
    /// <summary>
    /// Interaction logic for NavigationPane.xaml
    /// </summary>
    public partial class NavigationPane : UserControl
    {
        /// <summary>
        /// Only loads the XAML content. There is no code-behind logic.
        /// </summary>
        public NavigationPane()
        {
            InitializeComponent();
        }
    }
}
