/*
 * Answers whether files and their folders are reachable without letting a slow or missing drive
 * hold the caller for long. IsPathReady sends rooted local paths to a folder check and UNC paths
 * to a server check. Both checks run DirectoryInfo.Exists on a task, wait a bounded time under one
 * shared lock, and record misses in lists cleared on a timer (5 s local, 30 s network). Servers
 * that once answered are kept in validServers and afterwards count as ready without a probe.
 * Delete and Copy do nothing on illegal or absent sources and swallow errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Prinotix.Sweep.IO
{
    public static class FileEx
    {
        /// <summary>
        /// Cache of unreachable network roots, cleared 30 seconds after it was last emptied; it is
        /// written from task threads.
        /// </summary>
        static readonly ThreadSafeList<string> missingPaths = new ThreadSafeList<string>();
        static readonly ThreadSafeList<string> missingLocalPaths = new ThreadSafeList<string>();
        /// <summary>
        /// Environment.TickCount of the last cache reset; 0 means no check has run yet, so the
        /// cache is not consulted.
        /// </summary>
        static int lastNetworkPathCheckTime;
        static int lastLocalDirectoryCheckTime;
        /// <summary>
        /// Servers seen with an existing root; this code never clears it, so once a server is
        /// listed IsDriveReady returns true for it.
        /// </summary>
        static readonly ThreadSafeList<string> validServers = new ThreadSafeList<string>();


        public static void Delete(string file)
        {
            if (!AssetPath.IsLegalPath(file)) return;

            if (!File.Exists(file)) return;
            try
            {
                File.Delete(file);
            }
            catch
            {
                // ignore
            }
        }

        public static void Copy(string file, string targetFile, bool overwrite)
        {
            if (!AssetPath.IsLegalPath(file)) return;
            if (!File.Exists(file)) return;
            try
            {
                File.Copy(file, targetFile, overwrite);
            }
            catch
            {
                // ignore
            }
        }
        
        public static bool Exists(string file)
        {
            // IsPathReady runs first so an unreachable location is rejected before File.Exists can
            // stall on it.
            return IsPathReady(file) && AssetPath.IsLegalPath(file) && File.Exists(file);
        }

        public static bool IsPathReady(string path)
        {
            if (!AssetPath.IsPathRooted(path)) return false;

            // Paths not starting with two separators, such as C:\data, go to the local folder
            // check, and \\server\share paths go on to the network checks.
            if (!path.StartsWith("" + Path.DirectorySeparatorChar + Path.DirectorySeparatorChar))
                return IsLocalDirectoryExists(path);

            try
            {
                // Uri parsing of a UNC path yields the server as Host, and an unparsable path
                // throws into the catch, giving false.
                var uri = new Uri(path);
                var host = uri.Host;
                if (string.IsNullOrEmpty(host)) return false;
                var localMachineName = Dns.GetHostName();
                // A path naming this machine is treated as ready without a probe.
                if (host.Equals(localMachineName, StringComparison.OrdinalIgnoreCase)) return true;

				if (Shares.Instance.IsSharePath(path)) return true;


                return IsDriveReady(host, path);
            }
            catch (Exception)
            {
                // invalid server
                return false;
            }
        }

        static bool VerifyLocalDirectoryExists(string checkPath, int timeout)
        {
            if (!AssetPath.IsValidPath(checkPath)) return false;
            var localPath = new Uri(checkPath);


            // The task records a miss itself as well, since after a timeout the caller stops
            // waiting while the task keeps running.
            var task = new Task<bool>(() =>
            {
                var di = new DirectoryInfo(localPath.LocalPath);
                if (di.Exists)
                {
                    return true;
                }

                if (!missingLocalPaths.Contains(checkPath))
                    missingLocalPaths.Add(checkPath);

                return false;
            });

            task.Start();

            // Wait returns false after timeout ms, and Result is read only once the task has
            // finished, so reading it does not block.
            if (task.Wait(timeout) && task.Result)
            {
                return true;
            }

            // Reached on a timeout or a false result, so a slow folder is cached as missing just
            // like an absent one.
            if (!missingLocalPaths.Contains(checkPath))
                missingLocalPaths.Add(checkPath);

            return false;
        }

        static bool IsLocalDirectoryExists(string fullPath)
        {
            if (!AssetPath.IsValidPath(fullPath)) return false;
            // The folder holding the file, not the file itself, is checked and cached.
            var path = AssetPath.GetDirectoryName(fullPath);

            if (lastLocalDirectoryCheckTime > 0)
            {
                // Example: last reset at tick 10000 and now 16000 gives 6000 > 5000, so the miss
                // list is cleared and this path is probed again; at tick 14000 a cached miss
                // returns false at once.
                if (Environment.TickCount - lastLocalDirectoryCheckTime > 5000)
                {
                    missingLocalPaths.Clear();
                    lastLocalDirectoryCheckTime = Environment.TickCount;
                }
                else if (missingLocalPaths.Contains(path, StringComparer.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }

            bool isReady;
            try
            {
                // The first call only starts the timer and probes directly.
                if (lastLocalDirectoryCheckTime == 0) lastLocalDirectoryCheckTime = Environment.TickCount;
                // One lock, shared with IsDriveReady, serializes all probes, so a caller may wait
                // out another probe's timeout before its own starts.
                lock (_lockObject)
                {
                    isReady = VerifyLocalDirectoryExists(path, 2000);
                }
            }
            catch (Exception)
            {
                isReady = false;
            }

            return isReady;
        }
        
        static readonly object _lockObject = new object();

        static bool VerifyDirectoryExists(string serverName, string checkPath, int timeout)
        {
            var localPath = new Uri(checkPath);


            var task = new Task<bool>(() =>
            {
                var di = new DirectoryInfo(localPath.LocalPath);
                if (di.Exists)
                {
                    if (!validServers.Contains(serverName)) validServers.Add(serverName);
                    return true;
                }

                if (!missingPaths.Contains(checkPath)) missingPaths.Add(checkPath);

                return false;
            });

            task.Start();

            if (task.Wait(timeout) && task.Result)
            {
                if (!validServers.Contains(serverName)) validServers.Add(serverName);
                return true;
            }

            if (!missingPaths.Contains(checkPath)) missingPaths.Add(checkPath);

            return false;
        }

        static bool IsDriveReady(string serverName, string fullPath)
        {
            if (AssetPath.IsValidPath(fullPath) == false) return false;

            // The cache key is the path root, such as \\server\share, so one miss marks every path
            // under that share unreachable for up to 30 s.
            var path = Path.GetPathRoot(fullPath);

            if (lastNetworkPathCheckTime > 0)
            {
                if (Environment.TickCount - lastNetworkPathCheckTime > 30000)
                {
                    missingPaths.Clear();
                    lastNetworkPathCheckTime = Environment.TickCount;
                }
                else if (missingPaths.Contains(path, StringComparer.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }

            // A server already confirmed skips the probe, even for a different share on it.
            if (validServers.Contains(serverName))
            {
                return true;
            }

            bool isReady;
            try
            {
                if (lastNetworkPathCheckTime == 0) lastNetworkPathCheckTime = Environment.TickCount;
                lock (_lockObject) {
                    // Up to 6000 ms per probe, three times the 2000 ms local limit.
                    isReady = VerifyDirectoryExists(serverName, path, 6000);
                }
            }
            catch (Exception)
            {
                // A server confirmed by another thread in the meantime still counts as ready after
                // an exception.
                if (validServers.Contains(serverName))
                    return true;

                isReady = false;
            }

            return isReady;
        }
    }
}
