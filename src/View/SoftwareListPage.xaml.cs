using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ralnelix.Rc3dSuite.Installer.UI.RevitVersions;
using Ralnelix.Rc3dSuite.Installer.UI.Utils;
using Ralnelix.Rc3dSuite.Installer.UI.ViewModel;

namespace Ralnelix.Rc3dSuite.Installer.UI.View
{
    /// <summary>
    /// Page that displays the software to be downloaded and installed.
    /// </summary>
    public partial class SoftwareListPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SoftwareListPage" /> class.
        /// </summary>
        public SoftwareListPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The checkbox's <see cref="CheckBox.Checked" /> event handler.
        /// If <see cref="Product.Prerequisite" /> has value and the corresponding product's <see cref="Product.CurrentVersion" />
        /// is higher than installed version and hasn't been selected, the selected product will be disabled and force install the
        /// prerequisite.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Routed event args.</param>
        /// Also user cannot install the Revit 2022 plugin if Revit 2022 update is not applied.
        private void SelectProduct(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MainWindowViewModel;
            if (viewModel == null)
            {
                return;
            }

            if (!(sender is CheckBox checkBox))
            {
                return;
            }

            if (!(checkBox.DataContext is Product product))
            {
                return;
            }
            
            // Silent setup skips the Revit 2022 patch check and its message box.
            if (!viewModel.IsSetupSilentInstall) 
            { 
                if (product.RevitVersion == 2022 && !RevitInstalledVersions.IsRevitPatchInstalled(product)) 
                {
                    // Clearing Install cancels the tick. Marking the event handled stops the
                    // dependency and prerequisite steps below from running.
                    product.Install = false; 
                    MessageBox.Show($"The current version of the Revit 2022 doesn't support the {product.Name}." +
                                    $"\n\nPlease install the latest patch for the Revit 2022 and try installing the {product.Name}.",
                                    "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk); 
                    e.Handled = true; return;
                } 
            }
            // When user installs controller(s) that have more than one dependency like RD Input
            // user can't select new controller as dependency checkbox is disabled
            // check any products that have dependencies
            foreach (var p in viewModel.ProductListViewModel.Products)
            {
                if (p.Dependencies != null)
                {
                    // p lists the newly selected product as a dependency. The comparison is ordinal
                    // and case-sensitive.
                    if (p.Dependencies.Contains(product.Id))
                    {
                        p.DependenciesSelected = true;
                    }
                }
            }

            // Products with no prerequisite are accepted here. The dependency flags above have
            // already been updated.
            if (string.IsNullOrWhiteSpace(product.Prerequisite))
            {
                return;
            }
   
            // Single throws if no product, or more than one product, carries the prerequisite's
            // Id.
            var prerequisite = viewModel.ProductListViewModel.Products.Single(p => p.Id == product.Prerequisite);
            // The selection stands when the prerequisite is not newer than what is installed (e.g.
            // current 2.1.0 against installed 2.1.0 compares as 0). It also stands when the
            // prerequisite is already marked for install.
            if (VersionUtils.CompareTo(prerequisite.CurrentVersion, prerequisite.InstalledVersion) <= 0 || prerequisite.Install)
            {
                return;
            }

            // Otherwise the tick is reverted and the user must select the prerequisite first.
            product.Install = false;
            MessageBox.Show(
                $"{product.Name} cannot be installed without {prerequisite.Name}.\nPlease select {prerequisite.Name} before selecting {product.Name}.",
                MainWindowViewModel.InstallerOrUpdaterTitle);
            e.Handled = true;
        }

        /// <summary>
        /// The checkbox's <see cref="CheckBox.Unchecked" /> event handler.
        /// If a product has dependencies that are selected to install, the corresponding product will not be allowed to diable and
        /// force user to deselect the dependencies first.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Routed event args.</param>
        private void DeselectProduct(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is MainWindowViewModel viewModel))
            {
                return;
            }

            if (!(sender is CheckBox checkBox))
            {
                return;
            }

            if (!(checkBox.DataContext is Product product))
            {
                return;
            }

            // This is captured before the loop below changes other products, so it reflects
            // selections at the moment the box was cleared. It follows the Prerequisite link, not
            // the Dependencies list.
            var selectedDependencies = viewModel.ProductListViewModel.Products.Where(p => p.Prerequisite == product.Id && p.Install)
                .Select(p => p.Name).ToList();      
            // when you deselect the product that has dependencies, we need to deselect that entire chain of dependencies
            // but not the ones we don't have to.
            foreach (var p in viewModel.ProductListViewModel.Products)
            {
                if (p.Dependencies != null)
                {
                    // Every product that lists this one among its Dependencies is unticked and
                    // loses its dependencies-selected flag.
                    if (p.Dependencies.Contains(product.Id))
                    {
                        p.InstallForBinding = false;
                        p.DependenciesSelected = false;
                    }
                }
            }

            // With no selected product naming this one as prerequisite, the uncheck stands.
            if (!selectedDependencies.Any())
            {
                return;
            }

            // This re-ticks the box, because selected products still need it as their
            // prerequisite.
            product.Install = true;
            MessageBox.Show(
                $"{product.Name} is required to install {string.Join(", ", selectedDependencies)}.\nPlease deselect these product(s) before deselecting {product.Name}.",
                MainWindowViewModel.InstallerOrUpdaterTitle);
            e.Handled = true;
        }
    }
}
