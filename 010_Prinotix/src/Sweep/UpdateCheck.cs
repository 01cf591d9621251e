/*
 * Asks the vendor's update service for the newest version of a plugin and turns the XML reply into
 * an XmlUpdate.UpdateVersion. GetUpdateVersion posts the current version and the product identity.
 * DeserializeData parses the reply and marks it as beta or full-version according to the check
 * file in UpdateInfo. The resulting object then chooses which version string applies and which
 * whatnew entries lie between the installed version and that one.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Prinotix.Sweep;
using Prinotix.Sweep.Settings;
using Prinotix.SweepProfile;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.Serialization;

namespace Prinotix.Sweep
{
    public sealed class UpdateCheck
    {
        readonly UpdateInfo _updateInfo;

        public UpdateCheck(UpdateInfo updateInfo)
        {
            _updateInfo = updateInfo;
        }

        /// <summary>
        /// A plain data carrier. The chained this() call lets the constructor assign the struct's
        /// auto-properties.
        /// </summary>
        public struct UpdateInfo
        {
            public UpdateInfo(IntPtr productId, int maxVersion, string currentVersion, List <int> skipVersions, string checkFile, bool autoUpdate, bool manualCheck, bool isBeta)
                : this()
            {
                ProductId = productId;
                MaxVersion = maxVersion;
                CurrentVersion = currentVersion;
                SkipVersions = skipVersions;
                CheckFile = checkFile;
                AutoUpdate = autoUpdate;
                ManualCheck = manualCheck;
                BetaVersion = isBeta;
            }

            /// <summary>
            /// Carries a plugin number and is cast through int to Product.Plugin when the request
            /// is built.
            /// </summary>
            public IntPtr ProductId { get; private set; }
            public int MaxVersion { get; private set; }
            public string CurrentVersion { get; private set; }
            public List<int> SkipVersions { get; private set; }
            public string CheckFile { get; private set; }
            public bool AutoUpdate { get; private set; }
            public bool ManualCheck { get; private set; }
            public bool BetaVersion { get; private set; }
        }

        /// <summary>
        /// Set by DeserializeData and returned by GetUpdateVersion on success.
        /// </summary>
        XmlUpdate.UpdateVersion VersionInfo { get; set; }

        public XmlUpdate.UpdateVersion GetUpdateVersion()
        {
            // PostParam collects the version, product name and product number for the request. The
            // client is disposed by the using block below.
            var webClient = new ExtWebClient
            {
                Encoding = System.Text.Encoding.UTF8,
                PostParam = new NameValueCollection()         
            };

            using (webClient)
            {
                webClient.PostParam.Add("version", _updateInfo.CurrentVersion);
                var pluginType = (Product.Plugin)(int)_updateInfo.ProductId;
                string productName = pluginType.ToString();
                // SweepProfile is reported with "Pro" appended to its enum name. Every other
                // plugin uses its enum name as it is.
                if (pluginType == Product.Plugin.SweepProfile)
                {
                    productName = string.Concat(productName, "Pro");
                }
                webClient.PostParam.Add("product_name", productName);
                webClient.PostParam.Add("product", _updateInfo.ProductId.ToString());

                // Network and TLS authentication failures are logged and end in a null result. Any
                // other exception is logged and rethrown to the caller.
                try
                {
                    string versionUrl = WebInfo.CheckUpdateUrl;
                    var result = webClient.DownloadData(new Uri(versionUrl));

                    // A successful parse returns the fresh VersionInfo. An empty reply falls
                    // through to null.
                    if (DeserializeData(result))
                        return VersionInfo;
                }
                catch (System.Net.WebException e)
                {
                    Console.WriteLine(e.Message);
                }
                catch (System.Security.Authentication.AuthenticationException e)
                {
                    Console.WriteLine(e.Message);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    throw;
                }

                return null;
            }
        }

        /// <summary>
        /// Returns false for an empty reply without touching VersionInfo. Otherwise it deserializes
        /// the XML, overwrites the beta and full-version flags with values derived from the check
        /// file, and stores the current version for later comparisons.
        /// </summary>
        bool DeserializeData(byte[] result)
        {
            if (result == null || result.Length == 0)
                return false;

            bool isBetaUpdate = false;
            bool isFullVersionUpdate = false;

            if (!string.IsNullOrEmpty(_updateInfo.CheckFile))
            {
                if(File.Exists(_updateInfo.CheckFile))
                    IsBetaVersion(ref isBetaUpdate, ref isFullVersionUpdate);
            }

            using (var stream = new MemoryStream(result))
            {
                using (var sr = new StreamReader(stream, System.Text.Encoding.UTF8))
                {
                    var serializer = new XmlSerializer(typeof(XmlUpdate.UpdateVersion));

                    VersionInfo = (XmlUpdate.UpdateVersion)serializer.Deserialize(sr);
                    // These assignments replace any BetaVersion or FullVersion values that came in
                    // the XML.
                    VersionInfo.BetaVersion = isBetaUpdate;
                    VersionInfo.FullVersion = isFullVersionUpdate;
                    VersionInfo.SetCurrentVersion(_updateInfo.CurrentVersion);
                }
            }

            return VersionInfo != null;
        }
        /// <summary>
        /// A check file that exists selects the full-version channel. Beta is selected only when
        /// the file exists and UpdateInfo asks for beta. Without the file, both flags are false and
        /// the release version applies.
        /// </summary>
        void IsBetaVersion(ref bool getBeta, ref bool getFullVersion)
        {
            if (string.IsNullOrWhiteSpace(_updateInfo.CheckFile) || !File.Exists(_updateInfo.CheckFile))
            {
                getFullVersion = getBeta = false;
                return;
            }

            getFullVersion = true; 
            getBeta = _updateInfo.BetaVersion && getFullVersion;
        }
    }

    public sealed class XmlUpdate
    {
        /// <summary>
        /// XmlSerializer fills the public fields from elements of the same name. CurrentVersion is
        /// private and so is never read from the XML.
        /// </summary>
        public class UpdateVersion
        {
            string CurrentVersion = null;
            public string productName = null;
            public string versionbeta = null;
            public string versionrelease = null;
            public string fullversion = null;

            /// <summary>
            /// XmlElement on an array makes each whatnew element a direct child of the root instead
            /// of wrapping them in one container element.
            /// </summary>
            [XmlElement("whatnew")] 
            public XmlVersion[] whatnew = null;

            [XmlElement("SweepProfileShapes")] 
            public XmlVersion[] SweepProfileShapes = null;

            public string WhatnewUrl = null;
            public string url = null;

            public bool BetaVersion = false;
            public bool FullVersion = false;
            public bool SkipVersion = false;

            /// <summary>
            /// Drops every non-digit and parses the rest, so "2.10.3" gives 2103. Null, empty or
            /// digit-free text, or a number too large for int, gives 0.
            /// </summary>
            public static int GetVersion(string inputVersion)
            {
                if (string.IsNullOrEmpty(inputVersion))
                    return 0;
                int version;
                int.TryParse(System.Text.RegularExpressions.Regex.Replace(inputVersion, "[^0-9]", ""), out version);
                return version;
            }
            public int VersionInteger
            {
                get
                {
                    // All three version strings must be present, or the result is 0. Among them,
                    // beta wins over full, and full wins over release.
                    if (string.IsNullOrEmpty(versionrelease) || string.IsNullOrEmpty(fullversion) || string.IsNullOrEmpty(versionbeta))
                        return 0;

                    if (BetaVersion)
                        return GetVersion(versionbeta);
                    else if (FullVersion)
                        return GetVersion(fullversion);

                    return GetVersion(versionrelease);
                }
            }
            public string VersionString
            {
                get
                {
                    // Makes the same choice as VersionInteger but returns the text instead of its
                    // number.
                    if (string.IsNullOrEmpty(versionrelease) || string.IsNullOrEmpty(fullversion) || string.IsNullOrEmpty(versionbeta))
                        return string.Empty;

                    if (BetaVersion)
                        return versionbeta;
                    else if (FullVersion)
                        return fullversion;

                    return versionrelease;
                }
            }
            public void SetCurrentVersion(string currentVersion)
            {
                CurrentVersion = currentVersion;
            }

            /// <summary>
            /// Returns whatnew entries newer than the current version and no newer than the
            /// selected one. An entry passes the first filter when maxVersion or its maxMinVersion
            /// is 0 or less, or when its maxMinVersion does not exceed maxVersion. Example: current
            /// "1.2.0" is 120 and release "1.4.0" is 140, so an entry for "1.3.0" (130) is kept and
            /// one for "1.5.0" (150) is dropped.
            /// </summary>
            public XmlVersion[] GetWhatNewInfo(int maxVersion)
            {
                // If any version string is missing, an empty array is returned, matching
                // VersionInteger being 0.
                if (string.IsNullOrEmpty(versionrelease) || string.IsNullOrEmpty(fullversion) || string.IsNullOrEmpty(versionbeta))
                    return new XmlVersion[0];

                var query = new List<XmlVersion>();

                var currentVersion = UpdateVersion.GetVersion(CurrentVersion);

                // whatnew is null when the XML has no whatnew elements.
                foreach (var ver in whatnew ?? new XmlVersion[0])
                {
                    if (maxVersion <= 0 || ver.maxMinVersion <= 0 || ver.maxMinVersion <= maxVersion)
                    {
                        var version = UpdateVersion.GetVersion(ver.Version);
                        // Entries whose version text has no digits give 0 and are left out.
                        if (version > 0 && version > currentVersion && version <= VersionInteger)
                            query.Add(ver);
                    }
                }

                return query.ToArray();
            }
        }
        public class XmlVersion
        {
            /// <summary>
            /// Read from the version attribute. Its text goes through GetVersion before any
            /// comparison.
            /// </summary>
            [XmlAttribute("version")] public string Version { get; set; }

            /// <summary>
            /// A missing attribute leaves 0, which turns the maxVersion filter off for that entry.
            /// </summary>
            [XmlAttribute("maxMinVersion")] public int maxMinVersion { get; set; }


            /// <summary>
            /// The element's inner text becomes the description.
            /// </summary>
            [XmlText] public string Description { get; set; }
        }
    }
}
