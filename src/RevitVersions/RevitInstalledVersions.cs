using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Ralnelix.Rc3dSuite.Installer.UI.Utils;
using Ralnelix.Rc3dSuite.Installer.UI.ViewModel;

namespace Ralnelix.Rc3dSuite.Installer.UI.RevitVersions
{
    /// <summary>
    /// Finds the Revit releases installed on this machine, and the Revit 2022 patch that the
    /// products for 2022 need.
    /// </summary>
    public static class RevitInstalledVersions
    {
        private static readonly Regex RevitDisplayName = new Regex(@"^Autodesk Revit \d{4}$");

        public static List<RevitProduct> GetRevitInstalledVersions()
        {
            WinRegistryUtils.GetKeys(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", null, out var keys);
            var revitProducts = new List<RevitProduct>();
            foreach (var key in keys)
            {
                using (key)
                {
                    var values = WinRegistryUtils.GetKeyValues(key);
                    if (values.TryGetValue("DisplayName", out var displayName) && RevitDisplayName.IsMatch(displayName.ToString()))
                    {
                        values.TryGetValue("DisplayVersion", out var displayVersion);
                        revitProducts.Add(new RevitProduct(displayName.ToString(), displayVersion?.ToString() ?? string.Empty));
                    }
                }
            }

            return revitProducts;
        }

        /// <summary>
        /// Only a product for Revit 2022 needs the patch; every other product passes.
        /// </summary>
        public static bool IsRevitPatchInstalled(Product product)
        {
            return product.RevitVersion != 2022 || WinRegistryUtils.GetRevitPatchList(2022).Any();
        }
    }
}
