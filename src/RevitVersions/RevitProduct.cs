/*
 * Wraps a Revit product's display name and version text and derives MajorVersion as a four-digit
 * year, which the product list compares against configured Revit versions.
 */
namespace Ralnelix.Rc3dSuite.Installer.UI.RevitVersions
{
    public class RevitProduct
    {
        public RevitProduct(string displayName, string displayVersion)
        {
            DisplayName = displayName;
            DisplayVersion = displayVersion;
            
            // Kept when neither parse succeeds, so "abc" gives 2019.
            var intVersion = 2019; // Base year for true legacy non conforming versions

            if (System.Version.TryParse(displayVersion, out System.Version version))
            {
                intVersion = version.Major;
            }
            else
            {
                // Version.TryParse needs at least two numeric parts, so a bare "21" arrives here,
                // and the text before its first dot is tried as the major.
                var versionSplit = displayVersion.Split('.');
                if (versionSplit.Length > 0)
                {
                    if (int.TryParse(versionSplit[0], out int major))
                    {
                        intVersion = major;
                    }
                }
            }

            // Version '21.1.3.0' returns a Registry value of '21'
            // Version '2018.0.1' returns a Registry value of '2018'
            if (intVersion > 0 && intVersion < 100)
            {
                // 21 becomes 2021, while zero, negatives and values from 100 up stay unchanged.
                intVersion = intVersion + 2000;
            }

            MajorVersion = intVersion;
        }

        public string DisplayName { get; }

        public string DisplayVersion { get; }

        public int MajorVersion { get; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
