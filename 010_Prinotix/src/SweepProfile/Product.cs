/*
 * Identifies the plugin products by numeric id and builds display names from each member's
 * Description, with helpers that group plugins by capability.
 */
using Prinotix.Sweep;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Prinotix.SweepProfile {
    public static class Product {
        public enum Plugin {
            Unknown = 0,
            [Description("Project Manager")]
            ProjectManager = 1,
            [Description("Project Manager")]
            ProjectManager_3 = 51,
            [Description("FilePathFinder PRO")]
            FilePathFinderPro = 2,
            [Description("Batch Render&Relink")]
            BatchRenderRelink = 5,
            [Description("FilePathFinder Light")]
            FilePathFinderLight = 9,
            [Description("Models Manager")]
            ModelsManager = 28,
            [Description("Materials Manager")]
            MaterialsManager = 30,
            [Description("Sweep Profile")]
            SweepProfile = 46,
        }

        /// <summary>
        /// Works on any enum: reads the DescriptionAttribute on the field named by ToString and
        /// falls back to that text. An undefined value such as (Plugin)7 has no field, so
        /// GetCustomAttribute receives null and throws.
        /// </summary>
        public static string GetName(this Enum value) {
            return !(Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()), typeof(DescriptionAttribute)) is DescriptionAttribute attr) ? value.ToString() : attr.Description;
        }
        public static string GetFullName(Plugin plugin, Plugin parentPlugin, string version) {
            // Strips everything up to the last dot that follows a non-digit. For example,
            // "Sweep.Profile.1.5" becomes "1.5" and the result is "Sweep Profile 1.5", while
            // "2.0.1" is kept as is.
            version = Regex.Replace(version, ".*[^0-9\\.]\\.", "");
            return string.Format("{0} {1}", plugin.GetName(), version);
        }
        public static string GetFullName(Plugin plugin, string version) {
            version = Regex.Replace(version, ".*[^0-9\\.]\\.", "");
            return string.Format("{0} {1}", plugin.GetName(), version);
        }

        public static bool SupportDataBase(Plugin plugin) {
            // ProjectManager_3 is not listed here, unlike in IsProjectManager.
            return plugin.HasAnyEnum(Plugin.ProjectManager, Plugin.MaterialsManager, Plugin.ModelsManager);
        }

        public static bool IsProjectManager(Plugin plugin) {
            return plugin == Plugin.ProjectManager || plugin == Plugin.ProjectManager_3;
        }
    }
}
