using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Ralnelix.Rc3dSuite.Installer.UI.Utils;
using Ralnelix.Rc3dSuite.Installer.UI.ViewModel;

namespace Ralnelix.Rc3dSuite.Installer.UI.View
{
    /// <summary>
    /// Welcome page with buttons to install, set up a silent install, view release notes, product demos and visit Ralnelix's website.
    /// </summary>
    public partial class WelcomePage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WelcomePage" /> class.
        /// </summary>
        public WelcomePage()
        {
            InitializeComponent();          
        }

        /// <summary>
        /// On view release nodes.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">RoutedEventArgs.</param>
        private void OnViewReleaseNotes(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is MainWindowViewModel viewModel))
            {
                return;
            }

            // The index is set one before the ReleaseNotes page and then OnNext is called. If
            // ReleaseNotes is not in WindowStates, IndexOf returns -1 and the index becomes -2.
            viewModel.CurrentPageIndex = viewModel.WindowStates.IndexOf(WizardPageType.ReleaseNotes) - 1;
            viewModel.OnNext();
            e.Handled = true;
        }

        /// <summary>
        /// On view demos.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">RoutedEventArgs.</param>
        private void OnViewDemos(object sender, RoutedEventArgs e)
        {
            // Passing a link to Process.Start opens it with the system's default handler, normally
            // the browser.
            Process.Start(UI.Resources.DemosLink);
            e.Handled= true;
        }

        /// <summary>
        /// On visit ralnelix web site.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">RoutedEventArgs.</param>
        private void OnVisitRalnelixWebsite(object sender, RoutedEventArgs e)
        {
            // Like the demos link, the website opens outside the installer window.
            Process.Start(UI.Resources.RalnelixWebSite);
            e.Handled = true;
        }
    }
}
