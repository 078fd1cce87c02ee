/*
 * Builds the product list from the bootstrapper configuration when constructed and keeps each
 * product's state in step with installer events that arrive by package id. Lookups ignore case and
 * return the first match, and every event setter does nothing for an id not in Products. Each
 * package is joined to its product configuration by id and to the installed Revit versions by
 * year, and products with a licence id start out in ProductsSelected.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Ralnelix.Rc3dSuite.Installer.UI.RevitVersions;
using Ralnelix.Rc3dSuite.Installer.UI.Utils;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Ralnelix.Rc3dSuite.Installer.UI.ViewModel
{
    public class ProductListViewModel : Mvvm.BindableBase
    {
        private ObservableCollection<Product> _productsSelected;

        public MainWindowViewModel MainViewModel { get; }

        /// <summary>
        /// Read from the main view model on each access, while each Product keeps the value copied
        /// when it was built.
        /// </summary>
        public LaunchAction LaunchAction => MainViewModel.LaunchAction;

        public ObservableCollection<Product> Products { get; set; }

        public ObservableCollection<Product> ProductsSelected
        {
            get => _productsSelected;
            set
            {
                _productsSelected = value;
                OnPropertyChanged(() => ProductsSelected);
            }
        }

        public ProductListViewModel(MainWindowViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
            // Loading happens here, so mainViewModel must already supply LaunchAction.
            LoadProducts();
        }

        public bool IsProductLicensed(string packageId)
        {
            // True for any package present in Products, whether or not it has a licence id.
            return GetProduct(packageId) != null;
        }

        public Product GetProduct(string packageId)
        {
            return Products.FirstOrDefault(x =>
                x.Id.Equals(packageId, StringComparison.OrdinalIgnoreCase));
        }

        public void SetProductDownloadStart(string packageId)
        {
            var product = GetProduct(packageId);
            if (product != null)
                product.InstallState = InstallState.Downloading;
        }

        public void SetProductInstallationFailed(string packageId)
        {
            var product = GetProduct(packageId);
            if (product != null)
                product.InstallState = InstallState.Skipped;
        }

        public void SetProductInstallationStart(string packageId)
        {
            var product = GetProduct(packageId);
            if (product != null)
                product.InstallState = InstallState.Installing;
        }

        public void SetProductInstallationComplete(string packageId)
        {
            var product = GetProduct(packageId);
            // A failure marks the product Skipped, and a completion arriving afterwards leaves it
            // Skipped.
            if (product != null && product.InstallState != InstallState.Skipped)
                product.InstallState = InstallState.Installed;
        }

        public void SetProductInstallProgress(string packageId, double val)
        {
            var product = GetProduct(packageId);
            if (product != null)
                product.Progress = val;
        }

        public void SetPackageState(string packageId, PackageState state)
        {
            var product = GetProduct(packageId);
            if (product == null) return;
            product.PackageState = state;
            // A present package with no known installed version is taken to be at the current
            // version, so CanEnable's comparison yields 0 and stays enabled.
            if (state == PackageState.Present && string.IsNullOrWhiteSpace(product.InstalledVersion))
                product.InstalledVersion = product.CurrentVersion;
        }

        private void LoadProducts()
        {
            var revitInstalledVersions = RevitInstalledVersions.GetRevitInstalledVersions();
            var bootStrapperAppData = new BootstrapperApplicationConfig();

            Products = new ObservableCollection<Product>(bootStrapperAppData.Data.Packages
                .Select(x =>
                {
                    // With no matching configuration every configuration-based field is null, and
                    // both Install and RevitVersionInstalled are false.
                    var productConfiguration = bootStrapperAppData.Data.ProductConfigurations.FirstOrDefault(l =>
                        l.ProductId.Equals(x.Id, StringComparison.OrdinalIgnoreCase));
                    var product = new Product
                    {
                        MainViewModel = MainViewModel,
                        Id = x.Id,
                        Name = !string.IsNullOrWhiteSpace(x.DisplayName) ? x.DisplayName : x.Description,
                        Description = x.Description,
                        Install = productConfiguration?.ProductLicenceId != null,
                        LaunchAction = LaunchAction,
                        InstallState = InstallState.None,
                        InstalledVersion = string.Empty,
                        PId = x.Id,
                        PackageType = x.Type,
                        ProductLicenceId = productConfiguration?.ProductLicenceId,
                        CurrentVersion = x.Version,
                        DownloadUrl = x.DownloadUrl,
                        Dependencies = productConfiguration?.Dependencies,
                        Prerequisite = productConfiguration?.Prerequisite,
                        ApplicationProcessName = productConfiguration?.ApplicationProcessName,
                        InstalledSize = x.InstalledSize,
                        RevitVersion = productConfiguration?.RevitVersion,
                        RevitVersionInstalled = revitInstalledVersions.Any(riv =>
                            riv.MajorVersion == productConfiguration?.RevitVersion)
                    };
                    return product;
                }));

            // Holds the same Product instances, so the initial selection matches the products
            // whose Install started true.
            ProductsSelected = new ObservableCollection<Product>(Products.Where(p => p.ProductLicenceId != null));
        }
    }
}
