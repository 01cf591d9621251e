/*
 * Builds the vendor's web addresses from the Protocol field plus constants that begin with "://",
 * so a value assigned to Protocol changes every address at once. The product, changelog and video
 * pages share the product-info page and differ only in the query key that carries the plugin
 * number.
 */
namespace Prinotix.Sweep.Settings
{
    public static class WebInfo
    {
        public const string HOST = "vendor.example";
        const string SITE = "://vendor.example/";
        const string PRODUCT_INFO = "://vendor.example/content/product-info.php";
        const string LOGIN_PAGE = "://vendor.example/my-account";
        const string REGISTRATION = "://vendor.example/content/plugins/license/license-update.php";

        public const string SALES_EMAIL = "sales@vendor.example";
        public const string SUPPORT_EMAIL = "support@vendor.example";

        public static string Site { get { return Protocol + SITE; } }
        public static string ProductInfo { get { return Protocol + PRODUCT_INFO; } }

        public static string GetProductPage(int plugin)
        {
            return ProductInfo + "?product=" + plugin.ToString();
        }
        public static string GetChangelogPage(int plugin)
        {
            return ProductInfo + "?changelog=" + plugin.ToString();
        }
        public static string GetVideo(int plugin)
        {
            return ProductInfo + "?video=" + plugin.ToString();
        }
        public static string LoginPage { get { return Protocol + LOGIN_PAGE; } }
        public static string Registration { get { return Protocol + REGISTRATION; } }
        /// <summary>
        /// The update-check address is the site root plus a path, so it follows Protocol through
        /// Site.
        /// </summary>
        public static string CheckUpdateUrl { get { return Site + "content/plugins/download/check-updates-2021.php"; } }

        /// <summary>
        /// A public static field rather than a constant, so it can be reassigned at run time.
        /// </summary>
        public static string Protocol = "https";
    }
}
