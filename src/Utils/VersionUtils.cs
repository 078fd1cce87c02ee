using System;
using System.Text.RegularExpressions;

namespace Ralnelix.Rc3dSuite.Installer.UI.Utils
{
    public static class VersionUtils
    {
        /// <summary>
        /// An empty or unparsable version2 compares as older, giving 1. "1.2" sorts below "1.2.0"
        /// because a missing build counts as -1.
        /// </summary>
        public static int CompareTo(string version1, string version2)
        {
            Version.TryParse(version1, out var v1);
            Version.TryParse(version2, out var v2);

            return v1.CompareTo(v2);
        }

        public static string ToFormattedString(Version version, int maxFieldCount = 3)
        {
            if (version == null) return string.Empty;
            return Regex.Replace(version.ToString(maxFieldCount), "(\\.0)*$", string.Empty);
        }
    }
}
