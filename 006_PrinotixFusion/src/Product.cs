/*
 * Maps plugin enum values to display names and builds product titles with a version and an
 * optional demo marker. Display names come from the Description attribute when present, otherwise
 * from the enum member name.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;
using Prinotix.Sweep;

namespace Prinotix.Fusion
{
    public static class Product
    {
        public static string GetName(Enum value)
        {
            var fieldInfo = value.GetType().GetField(value.ToString());

            if (Attribute.GetCustomAttribute(fieldInfo, typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
            {
                return attribute.Description;
            }

            return value.ToString();
        }

        public static string GetFullName(Plugin plugin, string version, int? windowInfo)
        {
            // Drops everything up to and including the last dot that follows a non-digit, non-dot
            // character, e.g. "Build.3.0.5" becomes "3.0.5" while "v1.2" is left unchanged.
            version = Regex.Replace(version, ".*[^0-9\\.]\\.", "");
            // A null windowInfo compares as not greater than zero, so it yields the plain title.
            if (windowInfo > 0) // demo
                return string.Format("{0} Demo {1}", GetName(plugin), version);

            return string.Format("{0} {1}", GetName(plugin), version);
        }

        public static bool SupportDataBase(Plugin plugin)
        {
            return plugin.HasAnyEnum(Plugin.ProjectManager, Plugin.MaterialsManager, Plugin.ModelsManager);
        }

        public enum Plugin
        {
            Unknown = 0,
            [Description("Project Manager")] ProjectManager = 1,
            /// <summary>
            /// Shares its display name with ProjectManager, and IsProjectManager treats both values
            /// alike.
            /// </summary>
            [Description("Project Manager")] ProjectManager_3 = 51,
            [Description("FilePathFinder PRO")] FilePathFinderPro = 2,
            [Description("Batch Render&Relink")] BatchRenderRelink = 5,
            [Description("FilePathFinder Light")] FilePathFinderLight = 9,
            [Description("Models Manager")] ModelsManager = 28,
            [Description("Materials Manager")] MaterialsManager = 30,
            [Description("Sweep Profile")] SweepProfile = 46,
            [Description("Fusion")] Fusion = 89,
        }

        public static bool IsProjectManager(Plugin plugin)
        {
            return plugin == Plugin.ProjectManager || plugin == Plugin.ProjectManager_3;
        }
    }
}
