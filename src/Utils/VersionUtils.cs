using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ralnelix.Rc3dSuite.Installer.UI.Utils
{
    public static class VersionUtils
    {
        /// <summary>
        /// An empty or unparsable version compares as older: 1 for version2, -1 for version1, 0 for
        /// both. "1.2" sorts below "1.2.0" because a missing build counts as -1.
        /// </summary>
        public static int CompareTo(string version1, string version2)
        {
            Version.TryParse(version1, out var v1);
            Version.TryParse(version2, out var v2);

            return Comparer<Version>.Default.Compare(v1, v2);
        }

        public static string ToFormattedString(Version version, int maxFieldCount = 3)
        {
            if (version == null) return string.Empty;
            return Regex.Replace(string.Join(".", version.ToString().Split('.').Take(maxFieldCount)), "(\\.0)*$", string.Empty);
        }
    }
}
