/*
 * Adjusts the per-site URLs offered for a page across the "base", "base~en" and "base~de" sites.
 * Blog article detail pages are separate pages for each of these sites. For each detail page, the
 * links to the other two sites point to that site's "clanky-blog" page instead of to an article.
 * All other pages keep the URLs from the base service.
 */
using System.Collections.Generic;
using System.Linq;
using Develope.Web.Models;
using Microsoft.Extensions.Options;
using Develope.Web.Configs;
using Develope.Sites;
using Develope.Web.EventBus;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using Develope.Web.Services;
using Develope.Contents;
using Develope.WebModules.Services;
using Develope.Persistency;
using Develope.Helpers;

namespace GarraRex.Services
{
    public class CustomPageService : PageService
    {
        public CustomPageService(ISiteManager siteManager) : base(siteManager)
        {
        }

        public override string GetPageUrl(Page page, Site site, object parameters) 
        {
            return base.GetPageUrl(page, site, parameters);
        }

        public override Dictionary<Site, string?> GetPageSitesUrls(Page page, Dictionary<string, object> routeValues, string RootSite = null, bool notNullOnly = true)
        {
            // Null URLs are requested (notNullOnly false) so all three language sites are present
            // to be overwritten; the caller's notNullOnly filters the result at the end.
            var urls = base.GetPageSitesUrls(page, routeValues, RootSite, false);

            // Each lookup finds a site by its full name, and the matching keys are reused when
            // entries are overwritten.
            var enSiteUrl = urls.FirstOrDefault(it => it.Key.FullName == "base~en");
            var deSiteUrl = urls.FirstOrDefault(it => it.Key.FullName == "base~de");
            var csSiteUrl = urls.FirstOrDefault(it => it.Key.FullName == "base");

            // On each detail page only the other two sites are rewritten; the page's own site
            // keeps the URL the base service computed.
            if (page.FullName == "clanky-blog/article-detail")
            {
                // A new Page named "clanky-blog" is built for that site, and its URL uses the same
                // route values as the article.
                urls[deSiteUrl.Key] = GetPageUrl(new Page(deSiteUrl.Key, "clanky-blog").AsActual(), deSiteUrl.Key, routeValues);
                urls[enSiteUrl.Key] = GetPageUrl(new Page(enSiteUrl.Key, "clanky-blog").AsActual(), enSiteUrl.Key, routeValues);
            }

            // Example: for "clanky-blog/article-detail-en", the "base" and "base~de" entries
            // become the "clanky-blog" page URLs on those sites, while "base~en" keeps the
            // article's own URL.
            if (page.FullName == "clanky-blog/article-detail-en")
            {
                urls[csSiteUrl.Key] = GetPageUrl(new Page(csSiteUrl.Key, "clanky-blog").AsActual(), csSiteUrl.Key, routeValues);
                urls[deSiteUrl.Key] = GetPageUrl(new Page(deSiteUrl.Key, "clanky-blog").AsActual(), deSiteUrl.Key, routeValues);
            }

            if (page.FullName == "clanky-blog/article-detail-de")
            {
                urls[csSiteUrl.Key] = GetPageUrl(new Page(csSiteUrl.Key, "clanky-blog").AsActual(), csSiteUrl.Key, routeValues);
                urls[enSiteUrl.Key] = GetPageUrl(new Page(enSiteUrl.Key, "clanky-blog").AsActual(), enSiteUrl.Key, routeValues);
            }

            // Filtering comes last, so entries that are still null are dropped only when the
            // caller asked for non-null URLs.
            return notNullOnly ? urls.Where(it => it.Value != null).ToDictionary(it => it.Key, it => it.Value) : urls;
        }
    }
}
