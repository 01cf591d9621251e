/*
 * Asks an update server whether a newer build of the current plug-in exists and returns the parsed
 * version record. GetUpdateVersion posts the running version and product to an XML URL built from
 * the plug-in name, then hands the downloaded bytes to DeserializeData. DeserializeData decides
 * between the beta, full and release channels from the check file and the beta flag, then stamps
 * those flags and the current version onto the record. UpdateInfo is the immutable input the
 * caller fills once and passes to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Xml.Serialization;
using Prinotix.Fusion.Settings;
using Prinotix.Sweep;
using Prinotix.Sweep.Settings;

namespace Prinotix.Fusion
{
    public sealed class UpdateCheck
    {
        private readonly UpdateInfo _updateInfo;

        public UpdateCheck(UpdateInfo updateInfo)
        {
            _updateInfo = updateInfo;
            // ServicePointManager settings are static, so constructing this class changes
            // connection idle time (50 seconds) and the allowed TLS versions for every web request
            // in the process.
            ServicePointManager.MaxServicePointIdleTime = 50000;
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                                                   SecurityProtocolType.Tls11 |
                                                   SecurityProtocolType.Tls12;
        }

        private XmlUpdate.UpdateVersion VersionInfo { get; set; }

        public XmlUpdate.UpdateVersion GetUpdateVersion()
        {
            var wc = new ExtWebClient
            {
                Encoding = Encoding.UTF8, PostParam = new NameValueCollection()
            };
            using (wc)
            {
                wc.PostParam.Add("version", _updateInfo.CurrentVersion);
                // The IntPtr id is narrowed to int and cast to the Product.Plugin enum; the enum
                // member name becomes both the product_name field and the XML file name, while the
                // product field carries the raw numeric id.
                var productId = (Product.Plugin)(int)_updateInfo.ProductId;
                var pluginName = productId.ToString();
                wc.PostParam.Add("product_name", pluginName);
                wc.PostParam.Add("product", _updateInfo.ProductId.ToString());
                try
                {
                    // If the enum name is "X", the request goes to CheckUpdateUrl followed by
                    // "X-update.xml".
                    var url = WebInfo.CheckUpdateUrl + pluginName + "-update.xml";
                    var result = wc.DownloadData(new Uri(url));
                    // A null or empty response, or one that fails to deserialize, falls through to
                    // the final return null.
                    if (DeserializeData(result)) return VersionInfo;
                }
                catch (WebException)
                {
                    //ignore exception
                    return null;
                }
                catch (AuthenticationException exception)
                {
                    // Authentication failures are logged but not rethrown, so the caller gets null
                    // as with a network error.
                    Console.WriteLine(exception.Message);
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception.Message);
                    // Any other failure is logged and rethrown to the caller.
                    throw;
                }

                return null;
            }
        }

        private bool DeserializeData(byte[] result)
        {
            if (result == null || result.Length == 0) return false;

            var getBeta = false;
            var getFullVersion = false;
            // With no check file, both flags stay false and the record later reports the release
            // version.
            if (!string.IsNullOrEmpty(_updateInfo.CheckFile) && File.Exists(_updateInfo.CheckFile))
                IsBetaVersion(ref getBeta, ref getFullVersion);

            try
            {
                using (var stream = new MemoryStream(result))
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    var serializer = new XmlSerializer(typeof(XmlUpdate.UpdateVersion));
                    VersionInfo = (XmlUpdate.UpdateVersion)serializer.Deserialize(reader);
                    // The channel flags must be set before VersionInteger or VersionString is
                    // read, since both choose their field from them.
                    VersionInfo.BetaVersion = getBeta;
                    VersionInfo.FullVersion = getFullVersion;
                    // GetWhatNewInfo compares entries against this version, so it has to be stored
                    // here.
                    VersionInfo.SetCurrentVersion(_updateInfo.CurrentVersion);
                }

                if (WebInfo.Protocol != "https")
                {
                    // When the configured protocol is not https, both links are rewritten to plain
                    // http so they match it.
                    VersionInfo.url = VersionInfo.url.Replace("https://", "http://");
                    VersionInfo.WhatnewUrl = VersionInfo.WhatnewUrl.Replace("https://", "http://");
                }
            }
            finally
            {
            }

            return VersionInfo != null;
        }

        private void IsBetaVersion(ref bool getBeta, ref bool getFullVersion)
        {
            if (string.IsNullOrWhiteSpace(_updateInfo.CheckFile) || !File.Exists(_updateInfo.CheckFile))
                getFullVersion = getBeta = false;
            else
            {
                // An existing check file selects the full version; beta is chosen only when the
                // caller's beta flag is also set.
                getFullVersion = true;
                getBeta = _updateInfo.BetaVersion & getFullVersion;
            }
        }

        /// <summary>
        /// Inputs for one update check, set only through the constructor.
        /// </summary>
        public struct UpdateInfo
        {
            public UpdateInfo(IntPtr productId, int maxVersion, string currentVersion,
                List<int> skipVersions, string checkFile, bool autoUpdate, bool manualCheck, bool isBeta)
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

            public string OutputFile { get; private set; }

            public IntPtr ProductId { get; private set; }

            public int MaxVersion { get; private set; }

            public string CurrentVersion { get; private set; }

            public List<int> SkipVersions { get; private set; }

            public string CheckFile { get; private set; }

            public bool AutoUpdate { get; private set; }

            public bool ManualCheck { get; private set; }

            public bool BetaVersion { get; private set; }
        }
    }
}
