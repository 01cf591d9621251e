using System;
using System.IO;

namespace Prinotix.Sweep.IO
{
    /// <summary>
    /// Path helpers for paths from users, the registry or the network: they never throw, and give
    /// false, null or an empty name for a path they cannot read.
    /// </summary>
    public static class AssetPath
    {
        private const int SHORT_PATH_LENGTH = 60;

        /// <summary>Not empty and free of invalid path characters.</summary>
        public static bool IsLegalPath(string path)
        {
            return !string.IsNullOrWhiteSpace(path) && path.IndexOfAny(Path.GetInvalidPathChars()) < 0;
        }

        /// <summary>A legal rooted path that Uri and Path.GetFullPath accept.</summary>
        public static bool IsValidPath(string path)
        {
            if (!IsPathRooted(path))
                return false;
            try
            {
                Path.GetFullPath(path);
                return new Uri(path).IsAbsoluteUri;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsPathRooted(string path)
        {
            return IsLegalPath(path) && Path.IsPathRooted(path);
        }

        /// <summary>Both name the same location: full paths compared without case and without a trailing separator.</summary>
        public static bool IsPathEquals(string path1, string path2)
        {
            string fullPath1 = GetFullPath(path1);
            return fullPath1 != null && string.Equals(fullPath1, GetFullPath(path2), StringComparison.OrdinalIgnoreCase);
        }

        public static string GetDirectoryName(string path)
        {
            try
            {
                return Path.GetDirectoryName(path);
            }
            catch
            {
                return null;
            }
        }

        public static string GetFileName(string path)
        {
            try
            {
                return Path.GetFileName(path) ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            try
            {
                return Path.GetFileNameWithoutExtension(path) ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>Path.Combine; parts it refuses are joined with a separator.</summary>
        public static string Combine(string path1, string path2)
        {
            try
            {
                return Path.Combine(path1 ?? string.Empty, path2 ?? string.Empty);
            }
            catch
            {
                return string.IsNullOrEmpty(path1) ? path2 : path1.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + path2;
            }
        }

        /// <summary>A path longer than 60 characters shortened for display to "..." and its last 57.</summary>
        public static string GetShortPath(string path)
        {
            if (path == null || path.Length <= SHORT_PATH_LENGTH)
                return path;

            return "..." + path.Substring(path.Length - SHORT_PATH_LENGTH + 3);
        }

        private static string GetFullPath(string path)
        {
            try
            {
                return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }
            catch
            {
                return null;
            }
        }
    }
}
