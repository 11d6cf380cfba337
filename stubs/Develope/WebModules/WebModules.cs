// Stand-in for the Develope CMS framework: names shared by the web modules, and an empty template.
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
    /// <summary>A template that changes nothing: the module renders its own markup.</summary>
    public class EmptyTemplate : Develope.Web.Components.TemplateContainer { }
}
