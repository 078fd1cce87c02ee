/*
 * Pins down the behaviour of VersionUtils and RevitProduct by examples: comparing version strings,
 * formatting versions without trailing zero fields, and reading the Revit year from a display
 * version.
 */
using System;
using Ralnelix.Rc3dSuite.Installer.UI.RevitVersions;
using Ralnelix.Rc3dSuite.Installer.UI.Utils;
using Xunit;

namespace Ralnelix.Rc3dSuite.Installer.UI.Tests
{
    public class VersionRulesTests
    {
        [Fact]
        public void ComparesBundledWithInstalledVersions()
        {
            Assert.True(VersionUtils.CompareTo("1.0.0", string.Empty) > 0);
            // "1.2" must rank below "1.2.0", so a missing field counts for less than a zero. An
            // empty string ranks below any version and above none.
            Assert.True(VersionUtils.CompareTo("1.2", "1.2.0") < 0);
            Assert.Equal(0, VersionUtils.CompareTo("2.1.0", "2.1.0"));
            Assert.True(VersionUtils.CompareTo(string.Empty, "1.0.0") < 0);
        }

        [Fact]
        public void FormatsVersionsWithoutTrailingZeroFields()
        {
            Assert.Equal("2.1", VersionUtils.ToFormattedString(new Version(2, 1, 0, 0), 4));
            Assert.Equal("2.0.1", VersionUtils.ToFormattedString(new Version(2, 0, 1, 5)));
            Assert.Equal(string.Empty, VersionUtils.ToFormattedString(null));
            Assert.Equal("22.1", VersionUtils.ToFormattedString(new Version("22.1")));
        }

        /// <summary>
        /// A display version with no digits, as in the third case, is expected to give 2019.
        /// </summary>
        [Theory]
        [InlineData("21.1.3.0", 2021)]
        [InlineData("2020", 2020)]
        [InlineData("release", 2019)]
        public void ReadsTheRevitReleaseYearFromItsVersion(string displayVersion, int year)
        {
            Assert.Equal(year, new RevitProduct("Autodesk Revit", displayVersion).MajorVersion);
        }
    }
}
