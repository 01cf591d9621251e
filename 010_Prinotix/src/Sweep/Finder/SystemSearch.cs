/*
 * Walks a folder tree with the Win32 FindFirstFile and FindNextFile calls and appends full paths
 * to a list the caller supplies. GetFiles compiles an optional case-insensitive regex for entry
 * names, and GetDirectories restricts the walk to folders. Both hand off to the recursive
 * GetFileEntry, which shares the one list across all levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Prinotix.Sweep;
using Prinotix.Sweep.IO.WinApi;

using Path = System.IO.Path;

namespace Prinotix.Sweep.Finder
{
    public static class SystemSearch
    {
        public static void GetFiles(string rootfolder, ref List<string> files, int level, string regexMask = null)
        {
            Regex regex = null;
            if (regexMask != null)
                regex = new Regex(regexMask, RegexOptions.IgnoreCase);

            GetFileEntry(rootfolder, ref files, level, false, regex);
        }

        public static void GetDirectories(string rootfolder, ref List<string> directories, int level)
        {
            GetFileEntry(rootfolder, ref directories, level, true);
        }

        public static void GetDirectories(string rootfolder, ref string[] directories, int level)
        {
            // The array is copied into a list, so its entries are kept and later matches are
            // deduplicated against them. The array is replaced on return.
            var list = new List<string>(directories);
            GetFileEntry(rootfolder, ref list, level, true);
            directories = list.ToArray();
        }


        /// <summary>
        /// level counts the remaining depth: 0 reads only this folder and 1 adds its subfolders. A
        /// negative value never reaches 0, so the walk then has no depth limit.
        /// </summary>
        private static void GetFileEntry(string directory, ref List<string> fileEntries, int level, bool searchDirs, Regex regexMask = null)
        {
            LibWrap.WIN32_FIND_DATA winfile;
            // Trailing backslashes are trimmed before the wildcard is appended, so "C:\" and "C:"
            // both search "C:\*".
            IntPtr handle = LibWrap.FindFirstFile(directory.TrimEnd('\\') + @"\*", out winfile);
            if (!LibWrap.IsValidHandle(handle)) return;

            do
            {
                if (!(winfile.cFileName == "." || winfile.cFileName == ".."))
                {
                    var attributes = winfile.dwFileAttributes;
                    var isFile = !attributes.HasFlag(System.IO.FileAttributes.Directory);

                    // In directory mode files are skipped. In file mode folders are added as well
                    // when they match.
                    if (!(isFile && searchDirs))
                    {
                        // HasFlag with both flags requires Hidden and System together. Such
                        // entries are skipped only at a drive root, where the path is two or three
                        // characters long with the volume separator at index 1.
                        if (!attributes.HasFlag(System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System) || directory.Length <= 1 || directory.Length >= 4 || directory[1] != Path.VolumeSeparatorChar)
                        {
                            string fileName = directory.TrimEnd('\\') + @"\" + winfile.cFileName;

                            // The regex sees only the entry name, and a folder that fails it is
                            // still descended into.
                            if (regexMask == null || regexMask.IsMatch(winfile.cFileName))
                            {
                                // Paths already present, compared without regard to case, are not
                                // added again. The check scans the whole list.
                                if (!fileEntries.Contains(fileName, StringComparer.OrdinalIgnoreCase))
                                    fileEntries.Add(fileName);
                            }

                            //File is directory && level != 0
                            if (level != 0 && !isFile)
                                GetFileEntry(fileName, ref fileEntries, level - 1, searchDirs, regexMask);
                        }
                    }
                }
            } while (LibWrap.FindNextFile(handle, out winfile)); //read the next file
            // The search handle is closed once enumeration ends.
            LibWrap.FindClose(handle);
        }
    }
}
