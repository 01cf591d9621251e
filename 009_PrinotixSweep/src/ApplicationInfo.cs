/*
 * Finds installed programs on Windows by reading the registry, environment variables and the
 * standard program folders. GetAssociated reads the ProgID for a file extension from HKCR and
 * parses its open command into an executable path, and Get3DsMaxLocations combines that result
 * with environment values. The public FindExecutableRegistry tries the HKCR Applications command
 * first, then the private overload for uninstall entries and App Paths under the plain and
 * Wow6432Node keys, filling two parallel lists owned by the caller. FindVray searches the
 * directories returned by GetVrayInstallDirectories, and all members are static and keep no state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Prinotix.Sweep.IO;

namespace Prinotix.Sweep
{
    public static class ApplicationInfo
    {
        /// <summary>
        /// Shell lookup of the program registered to open a file; lpResult receives the path and
        /// the returned handle value doubles as an error code, which the public FindExecutable
        /// wrapper checks.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "FindExecutable")]
        private static extern IntPtr FindExecutable(
            string lpFile,
            string lpDirectory,
            [Out] StringBuilder lpResult);

        /// <summary>
        /// Returns the executable registered to open files of the given extension, or an empty
        /// string. Any file name is accepted because only its extension is used: "scene.max" and
        /// ".max" both look up HKCR\.max.
        /// </summary>
        public static string GetAssociated(string extension)
        {
            // Input without an extension returns empty before the registry is read.
            if (string.IsNullOrEmpty(extension) || string.IsNullOrEmpty(Path.GetExtension(extension)))
            {
                return string.Empty;
            }

            extension = Path.GetExtension(extension);
            string exePath = string.Empty;

            // The key's default value holds the ProgID; Registry.GetValue gives null for a missing
            // key, so progId ends up null and the method returns empty.
            object keyValue = Registry.GetValue(string.Format(@"HKEY_CLASSES_ROOT\{0}", extension), string.Empty, string.Empty);
            string progId = keyValue as string;

            if (!string.IsNullOrEmpty(progId))
            {
                exePath = Registry.GetValue(string.Format(@"HKEY_CLASSES_ROOT\{0}\shell\open\command", progId), string.Empty, string.Empty) as string;

                if (!string.IsNullOrEmpty(exePath))
                {
                    // Splitting on quotes isolates a quoted program: the command "C:\App\app.exe"
                    // "%1" yields C:\App\app.exe as the first part.
                    string[] parts = exePath.Split(new char[]{'\"'}, StringSplitOptions.RemoveEmptyEntries);

                    if (parts.Length > 0)
                    {
                        exePath = Path.GetFullPath(parts[0]);
                    }

                    if (!string.IsNullOrEmpty(exePath))
                    {
                        // An unquoted command keeps its arguments in the first part, and the
                        // pattern cuts a placeholder after .exe, so C:\App\app.exe %1 or
                        // C:\App\app.exe,%1 becomes C:\App\app.exe. Arguments in any other form
                        // stay in the path.
                        exePath = Regex.Replace(exePath, @"\.exe(,|)\s*\%\d*", ".exe", RegexOptions.IgnoreCase);
                    }
                }
            }

            // The open-command lookup yields null when its key is missing or its value is not a
            // string, and the coalesce keeps the empty-string result.
            return exePath ?? string.Empty;
        }

        /// <summary>
        /// Collects candidate install folders: the folder of the .max association, then the values
        /// of environment variables named with the ADSK_3DSMAX_x or 3DSMAX_x prefix. Blank entries
        /// are dropped and duplicates are removed ignoring case. Environment values are added
        /// exactly as given.
        /// </summary>
        public static string[] Get3DsMaxLocations()
        {
            List<string> foundPaths = new List<string>();

            string maxPath = GetAssociated(".max");

            if (!string.IsNullOrWhiteSpace(maxPath))
            {
                // Trimming and then appending leaves exactly one trailing separator, so "C:\Max"
                // and "C:\Max\" both become "C:\Max\".
                maxPath = AssetPath.GetDirectoryName(maxPath)?.TrimEnd(Path.DirectorySeparatorChar);
                maxPath = $"{maxPath}{Path.DirectorySeparatorChar}";

                if (!foundPaths.Contains(maxPath, StringComparer.OrdinalIgnoreCase))
                {
                    foundPaths.Add(maxPath);
                }
            }

            IDictionaryEnumerator iter = Environment.GetEnvironmentVariables().GetEnumerator();

            while (iter.MoveNext())
            {
                if (iter.Key == null || iter.Value == null)
                {
                    continue;
                }

                // The prefix tests ignore case, and the variable's value is collected, not its
                // name.
                if (iter.Key.ToString().StartsWith("ADSK_3DSMAX_x", StringComparison.OrdinalIgnoreCase) ||
                    iter.Key.ToString().StartsWith("3DSMAX_x", StringComparison.OrdinalIgnoreCase))
                {
                    foundPaths.Add(iter.Value.ToString());
                }
            }

            foundPaths.RemoveAll((path) => string.IsNullOrWhiteSpace(path));

            return foundPaths.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }

        /// <summary>
        /// Error codes of the shell FindExecutable call, each carrying a Description text.
        /// </summary>
        private enum FindExeEnum
        {
            [Description(@"The specified file was not found.")]
            SE_ERR_FNF = 2,

            [Description(@"The specified path is invalid.")]
            SE_ERR_PNF = 3,

            [Description(@"The specified file cannot be accessed.")]
            SE_ERR_ACCESSDENIED = 5,

            [Description(@"The system is out of memory or resources.")]
            SE_ERR_OOM = 8,

            [Description(@"There is no association for the specified file type with an executable file.")]
            SE_ERR_NOASSOC = 31
        }

        /// <summary>
        /// The returned handle is read as an int and compared with the five listed codes, and any
        /// of them throws with the file path appended. Any other return value counts as success,
        /// and the buffer text is expanded with Path.GetFullPath.
        /// </summary>
        public static string FindExecutable(string file, string directory)
        {
            // 260 characters is the classic Windows path limit, the size of buffer the shell call
            // writes into.
            StringBuilder resultStringBuilder = new StringBuilder(260);
            FindExeEnum result = (FindExeEnum)(int)FindExecutable(file, directory, resultStringBuilder);
            if (result == FindExeEnum.SE_ERR_FNF || result == FindExeEnum.SE_ERR_PNF ||
                result == FindExeEnum.SE_ERR_ACCESSDENIED || result == FindExeEnum.SE_ERR_OOM ||
                result == FindExeEnum.SE_ERR_NOASSOC)
            {
                throw new Exception(result.GetDescription() + "\nFile path: " + file);
            }

            return System.IO.Path.GetFullPath(resultStringBuilder.ToString());
        }

        /// <summary>
        /// Searches HKLM below SOFTWARE\{pathPart}Microsoft\Windows\CurrentVersion, where pathPart
        /// is empty or "Wow6432Node\" and must end with a backslash when not empty. Results are
        /// added to the two caller lists in pairs, so displayNames[i] names installPaths[i].
        /// </summary>
        private static void FindExecutableRegistry(string valueSearch, ref List<string> installPaths,
             ref List<string> displayNames, string pathPart)
        {
            if (string.IsNullOrEmpty(valueSearch)) { return; }

            string uninstallKeyPath = string.Format(@"SOFTWARE\{0}Microsoft\Windows\CurrentVersion\Uninstall", pathPart);
            RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(uninstallKeyPath,
                Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree,
                System.Security.AccessControl.RegistryRights.ExecuteKey);

            if (key != null)
            {
                // An uninstall entry matches when its DisplayName contains valueSearch anywhere,
                // ignoring case, and its InstallLocation is an existing directory; entries lacking
                // either value are skipped. A location already listed, compared ignoring case, is
                // not added again and neither is its name.
                foreach (string idItem in key.GetSubKeyNames())
                {
                    RegistryKey rkApp = key.OpenSubKey(idItem,
                        Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree,
                        System.Security.AccessControl.RegistryRights.QueryValues);

                    if (rkApp != null)
                    {
                        string displayName = (string)rkApp.GetValue("DisplayName");
                        string installLocation = (string)rkApp.GetValue("InstallLocation");

                        if (displayName != null && installLocation != null)
                        {
                            // valueSearch is escaped, so characters such as '.' or '+' match
                            // themselves.
                            if (Regex.IsMatch(displayName, ".*" + Regex.Escape(valueSearch) + ".*", RegexOptions.IgnoreCase) &&
                                Directory.Exists(installLocation))
                            {
                                if (!installPaths.Contains(installLocation, StringComparer.OrdinalIgnoreCase))
                                {
                                    installPaths.Add(installLocation);
                                    displayNames.Add(displayName);
                                }
                            }
                        }

                        rkApp.Close();
                    }
                }

                key.Close();
            }

            // The App Paths fallback runs only while installPaths is empty, including entries the
            // caller added before this call. For example, valueSearch "app" reads App
            // Paths\app.exe, whose default value is taken as the program path.
            if (installPaths.Count == 0)
            {
                string appPathsKeyPath = string.Format(
                    @"SOFTWARE\{0}Microsoft\Windows\CurrentVersion\App Paths\{1}", pathPart, (valueSearch + ".exe"));
                key = Registry.LocalMachine.OpenSubKey(appPathsKeyPath);

                if (key == null)
                {
                    return;
                }

                string installLocation = (string)key.GetValue(null);

                if (!string.IsNullOrEmpty(installLocation))
                {
                    // Quotes are removed before GetFullPath, so "C:\App\app.exe" in quotes becomes
                    // C:\App\app.exe, and its display name is app.exe.
                    installLocation = Regex.Replace(installLocation, "\"|'", string.Empty);
                    installLocation = Path.GetFullPath(installLocation);

                    if (AssetPath.IsLegalPath(installLocation))
                    {
                        installPaths.Add(installLocation);
                        displayNames.Add(Path.GetFileName(installLocation));
                    }
                }

                key.Close();
            }
        }

        /// <summary>
        /// Looks in three places and stops after the first one that adds anything: the HKCR
        /// Applications open command, then the plain SOFTWARE keys, then Wow6432Node. If the lists
        /// already hold entries, only the first stage runs. Results may be executable files (from
        /// the command key or App Paths) or directories (from an uninstall InstallLocation).
        /// </summary>
        public static void FindExecutableRegistry(string valueSearch, ref List<string> installPaths,
            ref List<string> displayNames)
        {
            if (string.IsNullOrEmpty(valueSearch)) { return; }
            // Removes each literal ".exe", so "app.exe" becomes "app".
            valueSearch = Regex.Replace(valueSearch.Trim(), @"\.exe", string.Empty, RegexOptions.IgnoreCase);

            string commandKeyPath = string.Format(@"Applications\{0}.exe\shell\open\command", valueSearch);
            RegistryKey key = Registry.ClassesRoot.OpenSubKey(commandKeyPath,
                RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.ExecuteKey);
            if (key != null)
            {
                string value = (string)key.GetValue(string.Empty);
                if (value != null)
                {
                    string[] parts = value.Split(new char[]{'\"'}, StringSplitOptions.RemoveEmptyEntries);
                    // Only the first quoted segment is used, and only when it is a rooted path to
                    // an existing file.
                    if (parts.Length > 0 && AssetPath.IsPathRooted(parts[0]) && File.Exists(parts[0]))
                    {
                        installPaths.Add(parts[0]);
                        displayNames.Add(Path.GetFileName(parts[0]));
                    }
                }

                key.Close();
            }

            if (installPaths.Count == 0)
            {
                FindExecutableRegistry(valueSearch, ref installPaths, ref displayNames, string.Empty);
            }

            if (installPaths.Count == 0)
            {
                FindExecutableRegistry(valueSearch, ref installPaths, ref displayNames, @"Wow6432Node\");
            }
        }

        /// <summary>
        /// Returns the first existing folder named valueSearch under Program Files, Program Files
        /// (x86) or their Common Files counterparts. Before moving on to the next special folder,
        /// it tries the same relative path on the other drives. Returns an empty string when
        /// nothing exists.
        /// </summary>
        public static string FindInstallDirectory(string valueSearch)
        {
            List<Environment.SpecialFolder> folders = new List<Environment.SpecialFolder>();
            folders.Add(Environment.SpecialFolder.ProgramFiles);
            folders.Add(Environment.SpecialFolder.ProgramFilesX86);
            folders.Add(Environment.SpecialFolder.CommonProgramFiles);
            folders.Add(Environment.SpecialFolder.CommonProgramFilesX86);

            string[] logicalDrives = null;
            foreach (Environment.SpecialFolder folder in folders)
            {
                string path = Path.Combine(Environment.GetFolderPath(folder), valueSearch);

                if (Directory.Exists(path))
                {
                    return path;
                }

                // The drive list is fetched once and reused for all four folders.
                if (logicalDrives == null)
                {
                    logicalDrives = Environment.GetLogicalDrives();
                }

                // The loop starts at index 1, so the first listed drive is never used as a
                // replacement root. Remove(0, 3) drops a three-character root and the next drive
                // takes its place: "C:\Program Files\Foo" with "D:\" gives "D:\Program Files\Foo".
                // Each result again starts with a three-character root, so the swap keeps working
                // on later iterations.
                for (int i = 1; i < logicalDrives.Length; i++)
                {
                    path = logicalDrives[i] + path.Remove(0, 3);

                    if (Directory.Exists(path))
                    {
                        return path;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Looks for appName in three passes over the V-Ray directories. First come directories
        /// whose path contains the version followed by a backslash (2020 matches "\2020\"), then
        /// every directory, then directories exactly two levels below each one. Returns the first
        /// hit as a combined path, or an empty string.
        /// </summary>
        public static string FindVray(string appName, int maxversion)
        {
            List<string> vrayDirList = GetVrayInstallDirectories().ToList();

            foreach (string subdir in vrayDirList.Where(subdir => subdir.Contains(maxversion.ToString() + "\\")))
            {
                if (File.Exists(subdir + "\\" + appName))
                {
                    return Path.Combine(subdir, appName);
                }
            }

            foreach (string subdir in vrayDirList)
            {
                if (File.Exists(subdir + "\\" + appName))
                {
                    return Path.Combine(subdir, appName);
                }
            }

            foreach (string subdir in vrayDirList)
            {
                foreach (string subsubdir in Directory.GetDirectories(subdir))
                {
                    foreach (string subsubsubdir in Directory.GetDirectories(subsubdir))
                    {
                        if (File.Exists(subsubsubdir + "\\" + appName))
                        {
                            return Path.Combine(subsubsubdir, appName);
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Collects existing directories from environment variables whose name contains "vray" in
        /// any case and whose value contains vray or v-ray. Duplicates ignoring case are skipped,
        /// and the order follows the environment enumeration.
        /// </summary>
        public static string[] GetVrayInstallDirectories()
        {
            IDictionary variables = Environment.GetEnvironmentVariables();

            List<string> possiblePaths = new List<string>();

            Regex vrayPattern = new Regex(@"vray|v-ray", RegexOptions.IgnoreCase);

            foreach (System.Collections.DictionaryEntry item in variables)
            {
                if (item.Key == null || item.Value == null || !item.Key.ToString().ToLower().Contains("vray"))
                {
                    continue;
                }

                // Leading semicolons are trimmed, so ";D:\vray\bin" is tested as "D:\vray\bin";
                // the rest of the value is tested as one path.
                string testPath = item.Value.ToString().TrimStart(';');

                if (vrayPattern.IsMatch(testPath) && !possiblePaths.Contains(testPath, StringComparer.OrdinalIgnoreCase) &&
                    !string.IsNullOrWhiteSpace(testPath) && Directory.Exists(testPath))
                {
                    possiblePaths.Add(testPath);
                }
            }

            return possiblePaths.ToArray();
        }
    }
}
