/*
 * Reads the local machine's registry in the view that matches the operating system's bitness. It
 * lists subkeys, optionally filtered by regex, and walks key trees depth-first to find keys whose
 * string values or value names contain a given text. Matching keys come back still open in a keys
 * list, so the caller owns and must dispose them, while non-matching subkeys opened during a walk
 * are disposed once their subtree is done. GetRevitPatchList runs the value-name walk under one
 * Revit year's key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Ralnelix.Rc3dSuite.Installer.UI.Utils
{
    internal static class WinRegistryUtils
    {
        internal static RegistryKey GetKey(RegistryHive hiveKey, string regKeyPath)
        {
            RegistryKey subKey;
            // The view follows the OS, not the process, so a 32-bit process on 64-bit Windows
            // still reads the 64-bit view; only the base key is disposed, and the returned subkey
            // stays open and is null when the path is missing.
            using (var lmKey = RegistryKey.OpenBaseKey(hiveKey,
                Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                subKey = lmKey.OpenSubKey(regKeyPath);
            }

            return subKey;
        }

        /// <summary>
        /// A missing path gives two empty lists; otherwise the parent key is disposed after its
        /// children are opened, and those children stay open for the caller.
        /// </summary>
        internal static List<string> GetKeys(RegistryHive hiveKey, string regKeyPath, Regex regex,
            out List<RegistryKey> keys)
        {
            var readSubKey = GetKey(hiveKey, regKeyPath);
            var list = new List<string>();

            if (readSubKey == null)
            {
                keys = new List<RegistryKey>();
                return list;
            }

            list.AddRange(GetKeys(readSubKey, regex, out keys));
            readSubKey.Dispose();

            return list;
        }

        internal static List<string> GetKeys(RegistryKey regKey, Regex regex, out List<RegistryKey> keys)
        {
            var subKeys = regKey.GetSubKeyNames();
            var list = regex == null
                ? subKeys.ToList()
                : subKeys.Where(v => regex.IsMatch(v)).ToList();
            // A name whose subkey fails to open stays in the returned names but gets no entry in
            // keys, so the two lists need not line up by index.
            keys = list.Select(regKey.OpenSubKey).Where(subRegKey => subRegKey != null).ToList();
            return list;
        }

        internal static Dictionary<string, object> GetKeyValues(RegistryKey regKey)
        {
            var res = new Dictionary<string, object>();
            var valueNames = regKey.GetValueNames();
            foreach (var valueName in valueNames)
            {
                var val = regKey.GetValue(valueName);
                if (val != null)
                    res.Add(valueName, val);
            }

            return res;
        }

        private static List<string> GetKeys(string match, out List<RegistryKey> keys)
        {
            var regKey = GetKey(RegistryHive.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData");

            keys = new List<RegistryKey>();
            var strList = new List<string>();
            if (regKey == null)
                return strList;
            GetKeys(regKey, match, ref keys, ref strList);
            if (!keys.Contains(regKey)) regKey.Dispose();
            return strList;
        }

        internal static void GetKeys(RegistryKey regKey, string match, ref List<RegistryKey> keys,
            ref List<string> keyStrList)
        {
            // Lowered once here, and recursive calls pass this already-lowered text, which
            // GetKeyValues relies on because it lowers only the values.
            var lowerMatch = match.ToLowerInvariant();
            var keyValues = GetKeyValues(regKey, lowerMatch);
            if (keyValues.Count > 0)
            {
                keys.Add(regKey);
                // Output for a matching key is its full path followed by its tab-indented "name =
                // value" lines.
                keyStrList.Add(regKey.ToString());
                keyStrList.AddRange(keyValues);
            }

            foreach (var subKey in regKey.GetSubKeyNames().Select(
                regKey.OpenSubKey))
            {
                if (subKey != null) GetKeys(subKey, lowerMatch, ref keys, ref keyStrList);
                // A subkey that is not returned in keys is closed here.
                if (subKey != null && !keys.Contains(subKey)) subKey.Dispose();
            }
        }

        internal static List<string> GetKeyValues(RegistryKey regKey, string match)
        {
            var list = new List<string>();
            var valueNames = regKey.GetValueNames();
            foreach (var valueName in valueNames)
            {
                // Only string values are checked; numbers, binary data and string arrays cast to
                // null and are skipped.
                var value = regKey.GetValue(valueName) as string;
                if (value != null && value.ToLowerInvariant().Contains(match)) list.Add("\t" + valueName + @" = " + value);
            }

            return list;
        }

        public static void GetRegValueNames(RegistryKey regKey, string match, ref List<RegistryKey> keys,
            ref List<string> list)
        {
            // Unlike the value search, this matches value names and is case-sensitive.
            var valueNames = regKey.GetValueNames().Where(vn => vn.Contains(match)).ToList();
            if (valueNames.Count > 0)
            {
                keys.Add(regKey);
                list.AddRange(valueNames);
            }

            foreach (var subKey in regKey.GetSubKeyNames().Select(
                regKey.OpenSubKey))
            {
                if (subKey != null) GetRegValueNames(subKey, match, ref keys, ref list);
                // Runs after the recursion, so a key added to keys at any depth stays open;
                // Contains compares references.
                if (subKey != null && !keys.Contains(subKey)) subKey.Dispose();
            }
        }

        internal static List<RegistryKey> GetRevitPatchList(int revitVersion)
        {
            var keys = new List<RegistryKey>();
            using (var lmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                // For 2021 this opens "SOFTWARE\Autodesk\Revit\Autodesk Revit 2021", and a missing
                // key returns an empty list.
                using (var regRevitKey = lmKey.OpenSubKey($@"SOFTWARE\Autodesk\Revit\Autodesk Revit {revitVersion}"))
                {
                    var list = new List<string>();
                    if (regRevitKey == null)
                        return keys;
                    GetRegValueNames(regRevitKey, "PatchTitle", ref keys, ref list);
                    return keys;
                }
            }
        }
    }
}
