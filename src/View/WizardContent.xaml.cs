using System.Windows.Controls;

namespace Ralnelix.Rc3dSuite.Installer.UI.View
{
    /// <summary>
    /// Interaction logic for WizardContent.xaml.
    /// </summary>
    public partial class WizardContent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WizardContent" /> class.
        /// </summary>
        public WizardContent()
        {
            // This only loads the XAML; the control adds no behaviour in code.
            InitializeComponent();
        }
    }
}
