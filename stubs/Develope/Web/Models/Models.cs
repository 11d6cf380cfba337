// Stand-in for the Develope CMS framework: the front's models (pages, languages, translations, e-mail check).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Develope.Config;
using Develope.Contents;
using Develope.Sites;

namespace Develope.Web.Models
{
    /// <summary>A translated value of one property of one content (ObjectUUID) into one language.</summary>
    public class LangTranslation : ContentBase
    {
        public LangTranslation() : base("LangTranslation") { Repository = "base"; }

        public string ObjectUUID { get; set; }
        public string Language { get; set; }
        public string PropertyName { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A language the contents are translated into.</summary>
    public class Language : ContentBase
    {
        public Language() : base("Language") { Repository = "base"; }

        public string Code { get; set; }
        public string LanguageName { get; set; }
    }

    /// <summary>A model a front component renders (basket, order, ...).</summary>
    public interface IComponentModel { }

    /// <summary>
    /// A page of the front, stored in App_Data/pages.json under its FullName (the path, e.g. "katalog/kosik";
    /// "" is the home page, "_layout" holds the modules of every page).
    /// </summary>
    public class Page : Persistable
    {
        public const string LayoutName = "_layout";

        public Page() { }
        public Page(string siteName, string fullName) { SiteName = siteName; FullName = fullName ?? ""; }
        public Page(Site site, string fullName) : this(site?.FullName, fullName) { }

        /// <summary>The site the page was asked for (not stored: pages are shared by all sites).</summary>
        [JsonIgnore] public string SiteName { get; set; }
        public string FullName { get; set; } = "";
        public string Title { get; set; }
        /// <summary>Optional URL pattern instead of FullName, e.g. "produkt/{UserKey}" or "katalog/{*UserKey}".</summary>
        public string Route { get; set; }
        /// <summary>The sites the page exists on (their full names); none = all.</summary>
        public List<string> Sites { get; set; }
        public List<PageModule> Modules { get; set; } = new();

        [JsonIgnore] public override string PersistKey => FullName ?? "";

        public bool IsOnSite(Site site) => Sites == null || Sites.Count == 0 || site == null
            || Sites.Any(it => string.Equals(it, site.FullName, StringComparison.OrdinalIgnoreCase));

        public string GetPageUrl(Site site, object parameters = null) => Develope.Web.Helpers.PageHelper.GetPageUrl(this, site, parameters);
    }

    /// <summary>A module of a page: a component type, its parameters and the template rendered as its child content.</summary>
    public class PageModule
    {
        /// <summary>Type name: full or short, generic as "OrderCountry&lt;CustomOrderModel&gt;".</summary>
        public string Component { get; set; }
        public Dictionary<string, JsonElement> Parameters { get; set; }
        /// <summary>Type name of a TemplateContainer.</summary>
        public string Template { get; set; }
        /// <summary>header, left, content (default) or footer.</summary>
        public string Zone { get; set; }
        public string CssClass { get; set; }
        /// <summary>The sites the module shows on (their full names); none = all.</summary>
        public List<string> Sites { get; set; }
    }

    public static class EmailValidation
    {
        private static readonly System.Text.RegularExpressions.Regex regex =
            new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", System.Text.RegularExpressions.RegexOptions.Compiled);

        public static bool ValidateEmail(string email) => !string.IsNullOrWhiteSpace(email) && regex.IsMatch(email.Trim());
    }
}
