// Stand-in for the Develope CMS framework: pages from App_Data/pages.json, their URLs on each site and the page of a path.
using Develope.Persistency;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Develope.Config;
using Develope.Sites;
using Develope.Web.Helpers;
using Develope.Web.Models;

namespace Develope.Web.Services
{
    public class PageService
    {
        protected readonly ISiteManager siteManager;

        public PageService(ISiteManager siteManager)
        {
            this.siteManager = siteManager;
        }

        public IReadOnlyList<Page> GetPages()
            => PersistableStore.ReadAll<Page>(new Page("base", "").PersistFile).Where(it => it != null).ToList();

        public Page GetPage(string fullName) => GetPages().FirstOrDefault(it => string.Equals(it.FullName, fullName, StringComparison.OrdinalIgnoreCase));

        /// <summary>The modules shown on every page.</summary>
        public Page GetLayout() => GetPage(Page.LayoutName);

        /// <summary>The URL of the page on the site: the site's prefix and the page's route filled from the parameters.</summary>
        public virtual string GetPageUrl(Page page, Site site, object parameters = null)
            => PageHelper.GetPageUrl(page, site, parameters);

        /// <summary>The URL of the page on every site (null where the page is not on the site, left out when notNullOnly).</summary>
        public virtual Dictionary<Site, string> GetPageSitesUrls(Page page, Dictionary<string, object> routeValues, string RootSite = null, bool notNullOnly = true)
        {
            var result = new Dictionary<Site, string>();
            foreach (var site in siteManager.GetSites())
            {
                if (RootSite != null && !(site.FullName == RootSite || site.FullName.StartsWith(RootSite + "~"))) continue;
                var url = page != null && page.IsOnSite(site) ? GetPageUrl(page, site, routeValues) : null;
                if (url != null || !notNullOnly) result[site] = url;
            }
            return result;
        }

        /// <summary>The page of a path (without the site prefix): an exact FullName first, then the routes, most specific first.</summary>
        public virtual Page ResolvePage(string path, Site site, out Dictionary<string, object> routeValues)
        {
            routeValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            path = (path ?? "").Trim('/');
            var pages = GetPages().Where(it => it.FullName != Page.LayoutName && it.IsOnSite(site)).ToList();
            var exact = pages.FirstOrDefault(it => string.Equals((it.FullName ?? "").Trim('/'), path, StringComparison.OrdinalIgnoreCase));
            if (exact != null) return exact;
            foreach (var page in pages.Where(it => !string.IsNullOrEmpty(it.Route))
                         .OrderByDescending(it => it.Route.Split('/').Count(s => !s.StartsWith("{")))
                         .ThenByDescending(it => it.Route.Split('/').Length))
            {
                var values = PageHelper.MatchRoute(page.Route, path);
                if (values != null)
                {
                    routeValues = values;
                    return page;
                }
            }
            return null;
        }
    }
}
