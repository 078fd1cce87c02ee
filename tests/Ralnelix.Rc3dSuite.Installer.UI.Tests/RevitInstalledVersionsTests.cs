/*
 * Checks RevitInstalledVersions against real registry keys under HKEY_LOCAL_MACHINE. One test
 * creates uninstall entries and expects only the Revit releases back. The other creates a Revit
 * 2022 key, first without and then with a patch subkey, and expects the patch check to flip from
 * false to true for a 2022 product only.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using Ralnelix.Rc3dSuite.Installer.UI.RevitVersions;
using Ralnelix.Rc3dSuite.Installer.UI.ViewModel;
using Xunit;

namespace Ralnelix.Rc3dSuite.Installer.UI.Tests
{
    /// <summary>
    /// Writes to the registry (Mono keeps it in files) and removes what it wrote.
    /// </summary>
    public class RevitInstalledVersionsTests
    {
        private const string UninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string Revit2022Path = @"SOFTWARE\Autodesk\Revit\Autodesk Revit 2022";

        /// <summary>
        /// Opens the registry view that matches the operating system's bitness, so on 64-bit
        /// Windows a 32-bit test process still writes to the 64-bit view rather than a redirected
        /// one.
        /// </summary>
        private static RegistryKey LocalMachine() =>
            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

        [Fact]
        public void FindsTheRevitReleasesAmongTheUninstallEntries()
        {
            // Only the first two display names match "Autodesk Revit" followed by exactly four
            // digits. The content libraries entry has other words before the year, and the last
            // entry does not start that way.
            var entries = new[]
            {
                ("TestRevit2021", "Autodesk Revit 2021", "21.1.3.0"),
                ("TestRevit2020", "Autodesk Revit 2020", "2020"),
                ("TestRevitLibraries2021", "Autodesk Revit Content Libraries 2021", "21.0.0.0"),
                ("TestOther", "Other Application", "1.0")
            };
            using (var localMachine = LocalMachine())
            {
                try
                {
                    foreach (var (name, displayName, displayVersion) in entries)
                        using (var key = localMachine.CreateSubKey(UninstallPath + "\\" + name))
                        {
                            key.SetValue("DisplayName", displayName);
                            key.SetValue("DisplayVersion", displayVersion);
                        }

                    // Sorted by year so that the order of the uninstall keys does not matter. The
                    // expected list assumes that no real Revit release is listed on the machine.
                    var found = RevitInstalledVersions.GetRevitInstalledVersions()
                        .Select(r => (r.DisplayName, r.MajorVersion)).OrderBy(r => r.MajorVersion).ToList();

                    Assert.Equal(new[] { ("Autodesk Revit 2020", 2020), ("Autodesk Revit 2021", 2021) }, found);
                }
                finally
                {
                    // Passing false lets cleanup go on for keys that were never created because an
                    // earlier step failed.
                    foreach (var (name, _, _) in entries)
                        localMachine.DeleteSubKeyTree(UninstallPath + "\\" + name, false);
                }
            }
        }

        [Fact]
        public void Revit2022ProductsNeedThePatch()
        {
            var revit2022Product = new Product { RevitVersion = 2022 };
            using (var localMachine = LocalMachine())
            {
                try
                {
                    // A Revit 2022 key with no patch subkey yet, so the 2022 product must fail
                    // while a 2021 product passes without any lookup.
                    using (var key = localMachine.CreateSubKey(Revit2022Path))
                        key.SetValue("Version", "22.0.2.392");
                    Assert.False(RevitInstalledVersions.IsRevitPatchInstalled(revit2022Product));
                    Assert.True(RevitInstalledVersions.IsRevitPatchInstalled(new Product { RevitVersion = 2021 }));

                    // The test expects GetRevitPatchList(2022) to find this patch entry, which
                    // turns the result for the 2022 product to true.
                    using (var key = localMachine.CreateSubKey(Revit2022Path + @"\Components\Patch"))
                        key.SetValue("PatchTitle", "Autodesk Revit 2022.1");
                    Assert.True(RevitInstalledVersions.IsRevitPatchInstalled(revit2022Product));
                }
                finally
                {
                    // Deleting the tree removes the patch subkey as well.
                    localMachine.DeleteSubKeyTree(Revit2022Path, false);
                }
            }
        }
    }
}
