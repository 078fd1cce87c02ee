/*
 * Loads the bundle data file once, in the constructor, from the folder of the assembly that holds
 * this class, and exposes it through Data. Each WixPackageProperties element becomes a
 * PackageData, and its download URL comes from the first WixPayloadProperties element with the
 * same Package attribute. Each ProductConfiguration element becomes a ProductConfiguration.
 * Parsing happens eagerly, so the constructor itself throws on a missing file, on a PackageType
 * that is absent or unknown, or on a licence id or Revit version that is not numeric.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Ralnelix.Rc3dSuite.Installer.UI.Utils
{
    /// <summary>
    /// Reads BootstrapperApplicationData.xml, which Burn writes beside the UI assembly: the bundle's
    /// packages with their download URLs, and the bundle's ProductConfiguration table.
    /// </summary>
    public class BootstrapperApplicationConfig
    {
        /// <summary>
        /// Elements are matched in this namespace only, so a file whose elements lack it gives
        /// empty lists rather than an error.
        /// </summary>
        private static readonly XNamespace DataNamespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        public enum PackageType
        {
            Exe,
            Msi,
            Msp,
            Msu
        }

        public BootstrapperApplicationConfig()
        {
            // Uses the assembly file's location, so the XML is looked for beside the DLL whatever
            // the working directory is.
            var folder = Path.GetDirectoryName(typeof(BootstrapperApplicationConfig).Assembly.Location);
            var root = XDocument.Load(Path.Combine(folder, "BootstrapperApplicationData.xml")).Root;
            // Materialized once, so the lookup for each package scans this list instead of walking
            // the document again.
            var payloads = root.Elements(DataNamespace + "WixPayloadProperties").ToList();

            // PackageType is parsed ignoring case, so "msi" gives Msi. A missing InstalledSize
            // gives 0. A package with no matching payload, or whose payload has no DownloadUrl,
            // gets a null DownloadUrl. Dependencies are split on commas and trimmed, so "Runtime,
            // Markup" gives ["Runtime", "Markup"], while a blank or absent attribute gives null.
            Data = new BundleData
            {
                Packages = root.Elements(DataNamespace + "WixPackageProperties").Select(p => new PackageData
                {
                    Id = (string)p.Attribute("Package"),
                    DisplayName = (string)p.Attribute("DisplayName"),
                    Description = (string)p.Attribute("Description"),
                    Type = (PackageType)Enum.Parse(typeof(PackageType), (string)p.Attribute("PackageType"), true),
                    Version = (string)p.Attribute("Version"),
                    InstalledSize = (long?)p.Attribute("InstalledSize") ?? 0,
                    DownloadUrl = (string)payloads.FirstOrDefault(l => (string)l.Attribute("Package") == (string)p.Attribute("Package"))?.Attribute("DownloadUrl")
                }).ToList(),
                ProductConfigurations = root.Elements(DataNamespace + "ProductConfiguration").Select(c => new ProductConfiguration
                {
                    ProductId = (string)c.Attribute("ProductId"),
                    ProductLicenceId = ToNullableInt((string)c.Attribute("ProductLicenceId")),
                    Dependencies = string.IsNullOrWhiteSpace((string)c.Attribute("Dependencies"))
                        ? null
                        : ((string)c.Attribute("Dependencies")).Split(',').Select(d => d.Trim()).ToArray(),
                    Prerequisite = (string)c.Attribute("Prerequisite"),
                    ApplicationProcessName = (string)c.Attribute("ApplicationProcessName"),
                    RevitVersion = ToNullableInt((string)c.Attribute("RevitVersion"))
                }).ToList()
            };
        }

        public BundleData Data { get; }

        private static int? ToNullableInt(string value)
        {
            // A blank or missing value gives null; otherwise the value goes through int.Parse, so
            // "7" gives 7 and "x" throws FormatException.
            return string.IsNullOrWhiteSpace(value) ? (int?)null : int.Parse(value);
        }

        public class BundleData
        {
            public List<PackageData> Packages { get; set; }
            public List<ProductConfiguration> ProductConfigurations { get; set; }
        }

        public class PackageData
        {
            public string Id { get; set; }
            public string DisplayName { get; set; }
            public string Description { get; set; }
            public PackageType Type { get; set; }
            public string Version { get; set; }
            public long InstalledSize { get; set; }
            public string DownloadUrl { get; set; }
        }

        public class ProductConfiguration
        {
            public string ProductId { get; set; }
            /// <summary>
            /// Null when the attribute is absent or blank.
            /// </summary>
            public int? ProductLicenceId { get; set; }
            /// <summary>
            /// Null when absent or blank, otherwise at least one entry; stray commas leave empty
            /// strings.
            /// </summary>
            public string[] Dependencies { get; set; }
            public string Prerequisite { get; set; }
            public string ApplicationProcessName { get; set; }
            public int? RevitVersion { get; set; }
        }
    }
}
