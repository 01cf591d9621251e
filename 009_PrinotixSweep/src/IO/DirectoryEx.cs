/*
 * Wraps directory operations for UI code: a write check based on access rules, directory creation
 * that reports success as a bool, creation of a uniquely numbered new folder, and listings that
 * hide failures. The methods share no state and each stands alone. Failures come back as false, an
 * empty string or an empty array. MakeNewFolder shows message boxes on any failure, and
 * CreateDirectory does so only when it is not silent.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using Prinotix.Sweep.Properties;

namespace Prinotix.Sweep.IO
{
    public static class DirectoryEx
    {
        /// <summary>
        /// Checks for write permissions on directory
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <returns>True if write permission exists.</returns>
        public static bool HasWritePermissionOnDir(string path)
        {
            var writeAllow = false;
            var writeDeny = false;
            var accessControlList = Directory.GetAccessControl(path);
            if (accessControlList == null)
                return false;
            // Both explicit and inherited rules are read, with identities given as
            // SecurityIdentifier, and every rule is counted whatever account it names.
            var accessRules = accessControlList.GetAccessRules(true, true, typeof(SecurityIdentifier));
            if (accessRules == null)
                return false;

            foreach (FileSystemAccessRule rule in accessRules)
            {
                // FileSystemRights.Write combines several write bits, and a rule counts only when
                // it carries all of them, so a rule granting just WriteData is skipped.
                if ((FileSystemRights.Write & rule.FileSystemRights) != FileSystemRights.Write)
                    continue;

                if (rule.AccessControlType == AccessControlType.Allow)
                    writeAllow = true;
                else if (rule.AccessControlType == AccessControlType.Deny)
                    writeDeny = true;
            }

            // One matching Deny outweighs any number of Allows, and a directory with no matching
            // rule at all gives false.
            return writeAllow && !writeDeny;
        }

        /// <summary>
        /// Creates a directory for us.
        /// </summary>
        /// <param name="targetDir">Full path of directory.</param>
        /// <param name="silent">If true then no message dialogs will be shown.</param>
        /// <returns>True if completed successfully, otherwise False. However True if directory already exists.</returns>
        public static bool CreateDirectory(string targetDir, bool silent = true)
        {
            try
            {
                // An existing directory counts as success with no further file system call.
                if (Directory.Exists(targetDir))
                    return true;
                Directory.CreateDirectory(targetDir);
                return true;
            }
            catch (Exception ex)
            {
                // With the default silent = true, a failure only returns false.
                if (!silent)
                {
                    MessageBox.Show(ex.Message, @"Create Directory",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            return false;
        }

        /// <summary>
        /// Generates a new folder called NewFolder(1) returning full path
        /// </summary>
        /// <param name="parentDirectory">Parent directory</param>
        /// <returns>Full path of new folder</returns>
        [System.ComponentModel.DesignerSerializationVisibility(
             System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public static string MakeNewFolder(string parentDirectory)
        {
            if (!AssetPath.IsLegalPath(parentDirectory))
                return string.Empty;

            var newFolderName = Properties.Resources.NewFolder;
            var newPath = AssetPath.Combine(parentDirectory, newFolderName);
            var unique = string.Empty;

            try
            {
                // Candidates are the base name, then base(1), base(2) and so on: with NewFolder
                // and NewFolder(1) taken, i=1 sets (1), the next pass finds NewFolder(1) taken,
                // i=2 sets (2), and a free NewFolder(2) breaks the loop.
                for (var i = 1; i <= 10000; i++)
                {
                    if (!Directory.Exists(newPath + unique))
                        break;

                    unique = "(" + i + ")";

                    // The suffix (10000) is never tested, so the method gives up once the base
                    // name through (9999) are all taken.
                    if (i == 10000)
                    {
                        return string.Empty;
                    }
                }

                // unique path found
                newPath += unique;
                // create directory
                if (!Directory.Exists(newPath))
                {
                    Directory.CreateDirectory(newPath);
                    return newPath;
                }
                // Reached only when the chosen folder came to exist between the search loop and
                // the check above.
                MessageBox.Show(Properties.Resources.CouldNotCreateFolder + " " + newPath,
                                Properties.Resources._Error,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                // Unlike CreateDirectory, every failure here shows a dialog before the empty
                // string is returned.
                MessageBox.Show(ex.Message, Properties.Resources._Error,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }

            return string.Empty;
        }

        public static string[] GetFiles(string directory, string searchPattern,
                                        SearchOption searchOption = SearchOption.TopDirectoryOnly,
                                        bool allowException = false)
        {
            // An empty array is returned when listing fails and allowException is false, so
            // callers can iterate without a null check.
            var files = new string[] { };

            try
            {
                files = Directory.GetFiles(directory, searchPattern, searchOption);
            }
            catch (Exception)
            {
                // A bare throw rethrows with the original stack trace.
                if (allowException)
                    throw;
            }

            return files;
        }

        public static string[] GetDirectories(string directory, string searchPattern,
                                              SearchOption searchOption = SearchOption.TopDirectoryOnly,
                                              bool allowException = false)
        {
            // Same fallback as GetFiles: empty on failure unless allowException is set.
            var folders = new string[] { };

            try
            {
                folders = Directory.GetDirectories(directory, searchPattern, searchOption);
            }
            catch (Exception)
            {
                if (allowException)
                    throw;
            }

            return folders;
        }
    }
}
