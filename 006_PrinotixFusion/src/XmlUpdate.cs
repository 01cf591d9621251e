/*
 * Models the update server's XML reply and derives comparable version numbers from it.
 * UpdateVersion holds the beta, release and full version strings, and VersionInteger and
 * VersionString pick one of them from the BetaVersion and FullVersion flags. GetVersion turns any
 * version string into an integer by keeping only its digits, and GetWhatNewInfo uses those
 * integers to choose the change notes that lie between the installed version and the selected
 * update version.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Prinotix.Fusion
{
    public sealed class XmlUpdate
    {
        public class UpdateVersion
        {
            private string CurrentVersion;

            public string productName;
            public string versionbeta;
            public string versionrelease;
            public string fullversion;

            [XmlElement("whatnew")] public XmlVersion[] whatnew;

            [XmlElement("SweepProfileShapes")] public XmlVersion[] SweepProfileShapes;

            public string WhatnewUrl;
            public string url;

            public bool BetaVersion;
            public bool FullVersion;
            public bool SkipVersion;

            /// <summary>
            ///     리턴된 버전정보
            /// </summary>
            public static int GetVersion(string inputVersion)
            {
                // Null or empty input gives 0.
                if (string.IsNullOrEmpty(inputVersion)) return 0;

                // "1.2.3" becomes 123 and "v2.10" becomes 210; a digit string too long for int
                // fails TryParse and yields 0.
                var version = Regex.Replace(inputVersion, "[^0-9]", "");
                int.TryParse(version, out var ret);
                return ret;
            }

            public int VersionInteger
            {
                get
                {
                    // If any of the three version strings is missing, the result is 0, whichever
                    // channel is selected.
                    if (string.IsNullOrEmpty(versionrelease) || string.IsNullOrEmpty(fullversion) ||
                        string.IsNullOrEmpty(versionbeta))
                        return 0;
                    // Beta takes precedence over full, and release is the fallback.
                    if (BetaVersion)
                        return GetVersion(versionbeta);
                    return FullVersion ? GetVersion(fullversion) : GetVersion(versionrelease);
                }
            }

            public string VersionString
            {
                get
                {
                    if (string.IsNullOrEmpty(versionrelease) || string.IsNullOrEmpty(fullversion) ||
                        string.IsNullOrEmpty(versionbeta))
                        return string.Empty;
                    if (BetaVersion)
                        return versionbeta;
                    return FullVersion ? fullversion : versionrelease;
                }
            }

            public void SetCurrentVersion(string currentVersion)
            {
                CurrentVersion = currentVersion;
            }

            /// <summary>
            /// Returns no notes when any version string is missing; this method reads
            /// CurrentVersion, so SetCurrentVersion should have been called first.
            /// </summary>
            public XmlVersion[] GetWhatNewInfo(int maxVersion)
            {
                if (string.IsNullOrEmpty(versionrelease) || string.IsNullOrEmpty(fullversion) ||
                    string.IsNullOrEmpty(versionbeta))
                    return Array.Empty<XmlVersion>();
                var xmlver = new List<XmlVersion>();
                // If no current version was set, this is 0 and every numbered entry up to the
                // update version qualifies.
                var currentver = GetVersion(CurrentVersion);
                foreach (var version in whatnew ?? Array.Empty<XmlVersion>())
                {
                    // An entry is skipped only when both limits are positive and the entry's
                    // maxMinVersion exceeds the caller's maxVersion.
                    if (maxVersion > 0 && version.maxMinVersion > 0 && version.maxMinVersion > maxVersion) continue;

                    var whatNewVer = GetVersion(version.Version);
                    // Keeps entries newer than the installed version but not newer than the
                    // selected one: with current 100 and VersionInteger 120, entries 110 and 120
                    // are kept while 100 and 130 are dropped.
                    if (whatNewVer > 0 && whatNewVer > currentver && !(whatNewVer > VersionInteger))
                        xmlver.Add(version);
                }

                return xmlver.ToArray();
            }
        }

        /// <summary>
        /// One version-tagged entry read from XML attributes and element text.
        /// </summary>
        public class XmlVersion
        {
            [XmlAttribute("version")]
            public string Version { get; set; }

            [XmlAttribute("maxMinVersion")]
            public int maxMinVersion { get; set; }

            [XmlText]
            public string Description { get; set; }
        }
    }
}
