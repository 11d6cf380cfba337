// Stand-in for the Develope CMS framework: sites (cs, /en, /de) and their labels, kept as JSON under App_Data.
using Develope.Persistency;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Develope.Config;

namespace Develope.Sites
{
    /// <summary>A site of the web, stored in App_Data/sites.json under its FullName ("base", "base~en").</summary>
    public class Site : Persistable
    {
        public Site() { }
        public Site(string fullName) { FullName = fullName; }

        /// <summary>"base" or a child site "base~en".</summary>
        public string FullName { get; set; }
        /// <summary>The last part of the full name: "base", "en", "de".</summary>
        [JsonIgnore] public string Name => FullName?.Split('~').Last();
        public string Title { get; set; }
        /// <summary>Language code of the site's texts: "cs", "en", "de".</summary>
        public string Language { get; set; }
        public string Repository { get; set; } = "base";
        /// <summary>The URL prefix of the site: "" for the main site, "/en" for the English one.</summary>
        public string UrlPrefix { get; set; } = "";

        [JsonIgnore] public override string PersistKey => FullName;

        public override bool Equals(object obj) => obj is Site s && string.Equals(s.FullName, FullName, StringComparison.OrdinalIgnoreCase);
        public override int GetHashCode() => (FullName ?? "").ToLowerInvariant().GetHashCode();
        public override string ToString() => FullName;
    }

    /// <summary>A text of a site, created with its default text on first use (App_Data/labels.json, key "site:key").</summary>
    public class Label : Persistable
    {
        public Label() { }
        public Label(string siteName, string key, string defaultValue = null)
        {
            SiteName = siteName ?? "base";
            Key = key;
            Value = defaultValue;
        }
        public Label(Site site, string key, string defaultValue = null) : this(site?.FullName, key, defaultValue) { }

        public string SiteName { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public string Category { get; set; }

        [JsonIgnore] public override string PersistKey => $"{SiteName}:{Key}";
    }

    public interface ISiteManager
    {
        IReadOnlyList<Site> GetSites();
        Site GetSite(string fullName);
        /// <summary>The site whose URL prefix starts the path, else the main site.</summary>
        Site GetSiteByPath(string path, out string rest);
    }

    public class SiteManager : ISiteManager
    {
        public IReadOnlyList<Site> GetSites()
        {
            var file = new Site("base").PersistFile;
            return PersistableStore.ReadAll<Site>(file).Where(it => it?.FullName != null).ToList();
        }

        public Site GetSite(string fullName)
            => GetSites().FirstOrDefault(it => string.Equals(it.FullName, fullName ?? "base", StringComparison.OrdinalIgnoreCase))
               ?? new Site(fullName ?? "base") { Language = "cs" };

        public Site GetSiteByPath(string path, out string rest)
        {
            path = "/" + (path ?? "").Trim('/');
            foreach (var site in GetSites().Where(it => !string.IsNullOrEmpty(it.UrlPrefix?.Trim('/'))).OrderByDescending(it => it.UrlPrefix.Length))
            {
                var prefix = "/" + site.UrlPrefix.Trim('/');
                if (path.Equals(prefix, StringComparison.OrdinalIgnoreCase) || path.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase))
                {
                    rest = path.Substring(prefix.Length).Trim('/');
                    return site;
                }
            }
            rest = path.Trim('/');
            return GetSites().FirstOrDefault(it => string.IsNullOrEmpty(it.UrlPrefix?.Trim('/'))) ?? GetSite("base");
        }
    }
}

namespace Develope.Sites.Models
{
    /// <summary>Named by the shop's imports only.</summary>
    public class SiteUrl { }
}

namespace Develope.Sites.Services.Interfaces
{
    /// <summary>Named by the shop's imports only.</summary>
    public interface ISiteProvider { }
}
