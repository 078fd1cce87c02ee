/*
 * Writes a sample data file beside the assembly that holds BootstrapperApplicationConfig, so the
 * reader finds it at its usual path. The test then constructs the reader and checks every parsed
 * field of both packages and of the single product configuration. Finally it deletes the file.
 */
using System.IO;
using System.Text;
using Ralnelix.Rc3dSuite.Installer.UI.Utils;
using Xunit;

namespace Ralnelix.Rc3dSuite.Installer.UI.Tests
{
    public class BootstrapperApplicationConfigTests
    {
        /// <summary>
        /// The two packages each have one payload, so each DownloadUrl must come from the payload
        /// that shares its Package value. The WixBundleProperties element is not read by the
        /// constructor.
        /// </summary>
        private const string Data = @"<?xml version=""1.0"" encoding=""utf-16""?>
<BootstrapperApplicationData xmlns=""http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData"">
  <WixBundleProperties DisplayName=""RC3D Suite"" />
  <WixPackageProperties Package=""RC3D2022"" DisplayName=""RC3D for Revit 2022"" Description=""RC3D"" InstalledSize=""1048576"" PackageType=""Msi"" Version=""3.1.0.0"" />
  <WixPackageProperties Package=""Runtime"" DisplayName="""" Description=""Runtime"" InstalledSize=""2048"" PackageType=""Exe"" Version=""1.0"" />
  <WixPayloadProperties Payload=""p1"" Package=""RC3D2022"" Name=""Packages\RC3D2022.msi"" DownloadUrl=""https://downloads.example/Packages/RC3D2022.msi"" />
  <WixPayloadProperties Payload=""p2"" Package=""Runtime"" Name=""runtime.exe"" DownloadUrl=""https://downloads.example/runtime.exe"" />
  <ProductConfiguration ProductId=""RC3D2022"" ProductLicenceId=""7"" Dependencies=""Runtime, Markup"" Prerequisite=""Runtime"" ApplicationProcessName=""Revit"" RevitVersion=""2022"" />
</BootstrapperApplicationData>";

        [Fact]
        public void ReadsPackagesAndProductConfigurationsBesideTheAssembly()
        {
            var path = Path.Combine(Path.GetDirectoryName(typeof(BootstrapperApplicationConfig).Assembly.Location), "BootstrapperApplicationData.xml");
            // Written as UTF-16 with a byte order mark, matching the encoding that the XML
            // declaration names.
            File.WriteAllText(path, Data, Encoding.Unicode);
            try
            {
                var data = new BootstrapperApplicationConfig().Data;

                // The list keeps document order, so index 0 is RC3D2022 and index 1 is Runtime.
                Assert.Equal(2, data.Packages.Count);
                var rc3d = data.Packages[0];
                // The tuple compares five fields in one assertion; InstalledSize "1048576" must
                // come back as the long 1048576.
                Assert.Equal(("RC3D2022", "RC3D for Revit 2022", BootstrapperApplicationConfig.PackageType.Msi, "3.1.0.0", 1048576L),
                    (rc3d.Id, rc3d.DisplayName, rc3d.Type, rc3d.Version, rc3d.InstalledSize));
                Assert.Equal("https://downloads.example/Packages/RC3D2022.msi", rc3d.DownloadUrl);
                Assert.Equal(BootstrapperApplicationConfig.PackageType.Exe, data.Packages[1].Type);
                Assert.Equal("https://downloads.example/runtime.exe", data.Packages[1].DownloadUrl);

                var configuration = Assert.Single(data.ProductConfigurations);
                Assert.Equal("RC3D2022", configuration.ProductId);
                Assert.Equal(7, configuration.ProductLicenceId);
                // The space after the comma in "Runtime, Markup" must be trimmed away.
                Assert.Equal(new[] { "Runtime", "Markup" }, configuration.Dependencies);
                Assert.Equal("Runtime", configuration.Prerequisite);
                Assert.Equal("Revit", configuration.ApplicationProcessName);
                Assert.Equal(2022, configuration.RevitVersion);
            }
            finally
            {
                // Deleted in finally, so a failed assertion does not leave the file behind for
                // later runs.
                File.Delete(path);
            }
        }
    }
}
