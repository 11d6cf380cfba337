// Stand-in for the Develope CMS framework: names shared by the web modules.
namespace Develope.WebModules
{
    public static class WebModuleCategories
    {
        /// <summary>The category name linking products to their extra categories.</summary>
        public const string Catalog = "catalog";
    }
}

namespace Develope.WebModules.Implementations
{
    /// <summary>Named by the shop's imports only.</summary>
    public class EmptyTemplate { }
}
