// Stand-in for the Develope shop framework: the catalogue module's settings (product list and detail), with the product's detail URL.
using Develope.Web.Components;

namespace Develope.Shop.Configs
{
    /// <summary>Stored in App_Data/productconfigs.json under its ModuleKey ("katalog"); DetailPage names the product detail page.</summary>
    public class ProductConfig : FrontComponentConfigBase<ProductConfig>
    {
        /// <summary>The stored config of the module, or a default one (not stored).</summary>
        public static ProductConfig Get(string siteName, string moduleKey)
            => new ProductConfig { SiteName = siteName ?? "base", ModuleKey = moduleKey ?? "katalog" }.AsActualOrDefault();
    }
}
