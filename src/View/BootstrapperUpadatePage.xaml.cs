using System.Windows.Controls;
using System.Windows.Navigation;
using Ralnelix.Rc3dSuite.Installer.UI.Utils;
using Ralnelix.Rc3dSuite.Installer.UI.ViewModel;

namespace Ralnelix.Rc3dSuite.Installer.UI.View
{
    /// <summary>
    /// Interaction logic for BootstrapperUpdatePage.xaml
    /// </summary>
    public partial class BootStrapperUpdatePage : UserControl
    {
        public BootStrapperUpdatePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Jumps straight to the release-notes page instead of following the link.
        /// </summary>
        private void OnWhatsNew(object sender, RequestNavigateEventArgs e)
        {
            var viewModel = DataContext as MainWindowViewModel;
            if (viewModel == null)
                return;

            // set current index so that OnNext goes to release notes page
            viewModel.CurrentPageIndex = viewModel.WindowStates.IndexOf(WizardPageType.ReleaseNotes) - 1;
            viewModel.OnNext();

            // Stops the hyperlink from navigating on its own.
            e.Handled = true;
        }
    }
}
