using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;

namespace Prinotix.Sweep.IO
{
    /// <summary>
    /// Snapshot of the machine's WMI shares and mapped network drives, rebuilt at most every 10
    /// seconds through Instance or on the next read after Update.
    /// </summary>
    public sealed class Shares
    {
        /// <summary>
        /// Global shares instance
        /// </summary>
        private static Shares _instance;
        
        /// <summary>
        /// Dictionary of all drives shared.
        /// </summary>
        private Dictionary<string, string> _sharedDrives;

        /// <summary>
        /// Keys are \\Server\ShareName, values are the local folder the share exposes; lookups
        /// ignore case.
        /// </summary>
        public IReadOnlyDictionary<string, string> SharedDrives => _sharedDrives;

        /// <summary>
        /// Dictionary of all drives mapped.
        /// </summary>
        private Dictionary<string, string> _mappedDrives;

        /// <summary>
        /// Keys are the WMI ProviderName (server path), values are the drive root such as "X:\";
        /// lookups ignore case.
        /// </summary>
        public IReadOnlyDictionary<string, string> MappedDrives => _mappedDrives;

        /// <summary>
        /// Gets the amount of shared drives found.
        /// </summary>
        /// <value>The count.</value>
        public int Count { get; private set; }

        /// <summary>
        /// Check if volatile bool is updating in order to make data read not shared
        /// </summary>
        private static volatile bool _isupdating;

        /// <summary>
        /// Private constructor to disallow others to create instances
        /// </summary>
        private Shares()
        {
            // Runs a WMI query and drive enumeration, so constructing an instance is slow and
            // blocks the caller.
            Count = GetSharedFolders();
        }

        static readonly object _lockObject = new object();

        /// <summary>
        /// Returns the cached snapshot if it is under 10 seconds old, otherwise builds a new one;
        /// the lock serialises rebuilds but the age check runs outside it, so two callers can each
        /// rebuild.
        /// </summary>
        public static Shares Instance {
            get {
                if (!(_instance is null)) {
                    // Math.Abs keeps the age check working when TickCount wraps from int.MaxValue
                    // to negative after about 24.9 days.
                    if (Math.Abs(Environment.TickCount - _lastUpdate) < 10000)
                        return _instance;
                }
        
                // Stamped before the rebuild so callers arriving during it see a fresh time and
                // take the cached instance instead of starting another query.
                _lastUpdate = Environment.TickCount;
                _isupdating = true;
                Monitor.Enter(_lockObject);
                Shares snapshot = new Shares();
                // Swapping in a fully built instance means readers never see half-filled
                // dictionaries.
                Interlocked.Exchange(ref _instance, snapshot);
                Monitor.Exit(_lockObject);
                _isupdating = false;
                return snapshot;
            }
        }

        static long _lastUpdate = Environment.TickCount;

        /// <summary>
        /// Forces the next Instance read to rebuild; ignored while a rebuild is running so the new
        /// snapshot is not discarded.
        /// </summary>
        public static void Update() {
            if (!_isupdating) {
                // make pointer null since next read will update
                Interlocked.Exchange(ref _instance, null);
            }
        }

        /// <summary>
        /// Returns true if the specified path is a share path.
        /// </summary>
        /// <param name="path">File path.</param>
        /// <returns>True if a share path, otherwise false.</returns>
        public bool IsSharePath(string path)
        {
            // Prefix match is case-sensitive here, unlike the ordinal-ignore-case matching in
            // GetKeyValue.
            return SharedDrives.Keys.Any(netPath => path.StartsWith(netPath)) ||
                   MappedDrives.Keys.Any(netPath => path.StartsWith(netPath));
        }

        public static class Drive
        {
            /// <summary>
            /// Determines whether a path is local, a network share, a mapped drive or unknown.
            /// </summary>
            /// <param name="path">Full path of a file or folder.</param>
            /// <returns>Returns the drive type flags of the path.</returns>
            [SuppressMessage("ReSharper", "BitwiseOperatorOnEnumWithoutFlags")]
            public static Type GetDriveType(string path)
            {
                // check for illegal path characters
                if (!AssetPath.IsLegalPath(path))
                    return Type.Unknown;

                // check for machine only path
                if (PathRegexLocal.IsMatch(path))
                {
                    // A \\ThisMachine path is both a network path and local, so callers test flags
                    // with HasFlag rather than equality.
                    return Type.Local | Type.Network;
                }

                // check for server only path
                if (path.StartsWith(@"\\"))
                {
                    return Type.Network;
                }

                try
                {
                    // Only paths with a drive letter reach here, e.g. "X:\a" or "X:/a" with ':' at
                    // index 1; anything else falls to Unknown.
                    if (path.IndexOf(@":\") == 1 || path.IndexOf(@":/") == 1)
                    {
                        // Get path root (drive letter) and check drive type
                        var drive = new DriveInfo(Path.GetPathRoot(path));
                        if (drive.DriveType != DriveType.Network)
                        {
                            return Type.Local;
                        }

                        // A mapped drive whose server is this machine points back at local disk,
                        // so it gets Local as well as Mapped.
                        var mapped = GetKeyValue(Instance.MappedDrives, path);
                        if (mapped.Key != null && PathRegexLocal.IsMatch(mapped.Key))
                        {
                            return Type.Local | Type.Mapped;
                        }

                        return Type.Mapped;
                    }
                }
                catch
                {
                    // ignore
                }

                return Type.Unknown;
            }

            /// <summary>
            /// Matches "\\MACHINE" or "\\MACHINE\..." ignoring case; the trailing ($|\\) stops
            /// "\\MACHINE2" from matching.
            /// </summary>
            private static readonly Regex PathRegexLocal =
                new Regex(@"\\\\" + Environment.MachineName + @"($|\\)", RegexOptions.IgnoreCase);

            [Flags]
            public enum Type
            {
                /// <summary>
                /// NotInit is the default-parameter marker meaning "work the type out from the
                /// path"; it is never returned.
                /// </summary>
                NotInit = 0,
                Unknown = 1,
                Local = 2,
                Network = 4,
                Mapped = 8
            }
        }

        /// <summary>
        /// Converts a file path into a share or mapped path.
        /// For example a file pathed asset.jpg could become \\Server\TextureAssets\asset.jpg
        /// </summary>
        /// <param name="fileName">File path.</param>
        /// <returns>Share path if a drive has network sharing, otherwise simply the unchanged path.</returns>
        public string PathToShare(string fileName)
        {
            // With no shares or mapped drives there is nothing to substitute, so the path is
            // returned as given.
            if (Count == 0 || string.IsNullOrEmpty(fileName))
                return fileName;

            var type = Drive.GetDriveType(fileName);

            // Return unchanged if already a network path and not a local path
            if (IsNetworkPath(fileName, type))
                return fileName;

            // If a mapped path then replace the drive letter with its server path
            if (IsMappedPath(fileName, type))
            {
                var map = GetKeyValue(MappedDrives, fileName);
                if (map.Key != null)
                {
                    // Strips the drive root from the front, e.g. "X:\a\b.jpg" with value "X:\"
                    // leaves "a\b.jpg", then joins it to the server key.
                    fileName = fileName.Substring(map.Value.Length);
                    return AssetPath.Combine(map.Key, fileName);
                }
            }

            var shared = GetKeyValue(SharedDrives, fileName);
            if (shared.Value != null)
            {
                var host = shared.Key;
                var newFileName = string.Empty;
                if (fileName.StartsWith(shared.Value, StringComparison.OrdinalIgnoreCase))
                {
                    // E.g. share \\Srv\Tex with path "D:\Tex", file "D:\Tex\a.jpg" gives "a.jpg"
                    // and so \\Srv\Tex\a.jpg; if the prefix test fails only the share root is
                    // returned.
                    newFileName = fileName.Substring(shared.Value.Length).TrimStart('\\');
                }

                fileName = AssetPath.Combine(host, newFileName);
            }

            return fileName;
        }

        /// <summary>
        /// Converts a mapped drive or asset path into a server share path
        /// Will return the same value if not a share path
        /// </summary>
        /// <param name="fileName">Path name such as X:\Scene.Max</param>
        /// <returns>Share path such as \\Server\Scene.Max</returns>
        public string ShareToPath(string fileName)
        {
            if (Count == 0 || string.IsNullOrEmpty(fileName))
                return fileName;

            var type = Drive.GetDriveType(fileName);

            // Return unchanged if already a local; Expected to be a share path.
            if (IsLocalPath(fileName, type))
                return fileName;

            // Return if not a share path on Local
            if (IsPathOnLocal(fileName, type) == false)
                return fileName;

            string dir;
            string relativePath;
            
            // Convert mapped drive into share path
            if (IsMappedPath(fileName, type))
            {
                var map = GetKeyValue(MappedDrives, fileName);
                if (map.Key != null)
                {
                    fileName = fileName.Substring(map.Value.Length);
                    fileName = AssetPath.Combine(map.Key, fileName);
                }
            }

            // For a UNC path GetPathRoot yields \\Server\Share, which is the key form used by
            // SharedDrives.
            dir = Path.GetPathRoot(fileName);
            relativePath = TrimName(fileName, dir);

            if (ContainsValue(MappedDrives, dir))
            {
                // Could also be a mapped path from the server
                var shared = MappedDrives.FirstOrDefault(x => x.Value.Equals(dir, StringComparison.OrdinalIgnoreCase));
                // shared.Key is the mapped drive's server path; if it is itself a share key its
                // local folder replaces the root.
                if (ContainsKey(SharedDrives, shared.Key))
                {
                    fileName = AssetPath.Combine(SharedDrives[shared.Key], relativePath);
                }
                else
                {
                    // Otherwise the mapped server path is split again into root and rest to find a
                    // matching share.
                    dir = Path.GetPathRoot(shared.Key);
                    relativePath = TrimName(shared.Key, dir);
                    if (dir != null && ContainsKey(SharedDrives, dir))
                    {
                        fileName = AssetPath.Combine(SharedDrives[dir], relativePath);
                    }
                }
            }
            else if (ContainsKey(SharedDrives, dir))
            {
                fileName = AssetPath.Combine(SharedDrives[dir], relativePath);
            }

            return fileName;
        }

        /// <summary>
        /// Converts a file path into a mapped path.
        /// For example C:\Test\Texture.jpg could convert to X:\Textures\Texture.jpg if X mapped to \\Server\TextureAssets
        /// </summary>
        /// <param name="fileName">File path</param>
        /// <returns></returns>
        public string PathToMapped(string fileName)
        {
            if (Count == 0 || string.IsNullOrEmpty(fileName))
                return fileName;

            var type = Drive.GetDriveType(fileName);

            if (IsMappedPath(fileName, type))
                return fileName;

            // Convert local to share path if local
            if (IsNetworkPath(fileName, type) == false)
            {
                // Local paths are first turned into share form so they can be matched against
                // mapped drive server paths.
                fileName = PathToShare(fileName);
            }

            var map = GetKeyValue(MappedDrives, fileName);
            if (map.Value != null)
            {
                var newFileName = string.Empty;
                if (fileName.StartsWith(map.Key, StringComparison.OrdinalIgnoreCase))
                {
                    // E.g. key \\Srv\Tex mapped to "X:\", "\\Srv\Tex\a.jpg" becomes "X:\a.jpg".
                    newFileName = fileName.Substring(map.Key.Length).TrimStart('\\');
                }
                return AssetPath.Combine(map.Value, newFileName);
            }

            return fileName;
        }

        /// <summary>
        /// True also for Local|Network and Local|Mapped, unlike IsLocalPath which requires plain
        /// Local only.
        /// </summary>
        public static bool IsPathOnLocal(string fileName, Drive.Type type = Drive.Type.NotInit) {
            if (type == Drive.Type.NotInit)
                type = Drive.GetDriveType(fileName);
            return type.HasFlag(Drive.Type.Local);
        }

        public static bool IsLocalPath(string fileName, Drive.Type type = Drive.Type.NotInit)
        {
            if (type == Drive.Type.NotInit)
                type = Drive.GetDriveType(fileName);
            return type == Drive.Type.Local;
        }

        public static bool IsNetworkPath(string fileName, Drive.Type type = Drive.Type.NotInit)
        {
            if (type == Drive.Type.NotInit)
                type = Drive.GetDriveType(fileName);
            return type.HasFlag(Drive.Type.Network);
        }

        public static bool IsMappedPath(string fileName, Drive.Type type = Drive.Type.NotInit)
        {
            if (type == Drive.Type.NotInit)
                type = Drive.GetDriveType(fileName);
            return type.HasFlag(Drive.Type.Mapped);
        }

        /// <summary>
        /// Gets the shared folders found on the machine.
        /// </summary>
        /// <returns>Returns an integer of the amount of shared folders found.</returns>
        int GetSharedFolders()
        {
            // Shares only exposed as disk shares (WMI Type 0) with Status "OK" are kept, and only
            // if reachable through their UNC path.
            _lastUpdate = Environment.TickCount;
            _sharedDrives = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _mappedDrives = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Share"))
            {
                try
                {
                    // AsParallel enumerates on several threads while adding to a non-thread-safe
                    // Dictionary.
                    foreach (var item in searcher.Get().AsParallel())
                    {
                        try
                        {
                            var wmiShare = item as ManagementObject;
                            if (wmiShare == null)
                                continue;
                            var objType = wmiShare["Type"];
                            var objStatus = wmiShare["Status"];
                            if (objType != null && objStatus != null && objType.ToString() == "0" &&
                                objStatus.ToString().ToLower() == "ok")
                            {
                                var shareName = wmiShare["Name"].ToString();
                                var sharePath = wmiShare["Path"].ToString();
                                var share = @"\\" + wmiShare.Path.Server;
                                share = AssetPath.Combine(share, shareName);
                                // Directory.Exists on a UNC path can block on an unreachable
                                // server, delaying the whole rebuild.
                                if (Directory.Exists(share))
                                    _sharedDrives.Add(share, sharePath);
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }

            try
            {
                foreach (var drive in DriveInfo.GetDrives())
                {
                    if (drive.DriveType != DriveType.Network) continue;
                    try
                    {
                        var logicalDisk = new ManagementObject();
                        // drive.Name is like "X:\"; the first two characters give the "X:" key
                        // Win32_LogicalDisk expects.
                        var path = new ManagementPath($"Win32_LogicalDisk='{drive.Name.Substring(0, 2)}'");
                        logicalDisk.Path = path;
                        var value = logicalDisk.Properties["ProviderName"].Value.ToString();
                        // Add throws if two drives map the same server path; the catch below skips
                        // the second one.
                        _mappedDrives.Add(value, drive.Name);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // Also becomes Count, which the conversion methods use to skip work when zero.
            return SharedDrives.Count + MappedDrives.Count;
        }

        static bool ContainsKey(IReadOnlyDictionary<string, string> dictionary, string key)
        {
            return dictionary.Any(tr => tr.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
        }

        static bool ContainsValue(IReadOnlyDictionary<string, string> dictionary, string key)
        {
            return dictionary.Any(tr => tr.Value.Equals(key, StringComparison.OrdinalIgnoreCase));
        }

        static KeyValuePair<string, string> GetKeyValue(IReadOnlyDictionary<string, string> dictionary, string path)
        {
            // Value prefixes are tried first, then key prefixes, so the same helper serves both
            // lookup directions; a prefix counts only up to a folder boundary, and the longest
            // one wins.
            Func<string, bool> under = root => path.StartsWith(root, StringComparison.OrdinalIgnoreCase) &&
                (path.Length == root.Length || root.EndsWith("\\") || path[root.Length] == '\\');
            var shared = dictionary.Where(x => under(x.Value)).OrderByDescending(x => x.Value.Length).FirstOrDefault();
            if (shared.Key == null)
                shared = dictionary.Where(x => under(x.Key)).OrderByDescending(x => x.Key.Length).FirstOrDefault();
            return shared;
        }

        static string TrimName(string fileName, string startPath)
        {
            startPath = Regex.Escape(startPath);
            // Removes the root and one following backslash, e.g. "\\Srv\Tex\a\b" with root
            // "\\Srv\Tex" leaves "a\b".
            return Regex.Replace(fileName, "^" + startPath + "\\\\|^" + startPath, string.Empty, RegexOptions.IgnoreCase);
        }
    }
}
