// Stand-in for the Develope CMS framework: the language switch (links to the current page on the other sites, from PageService.GetPageSitesUrls).
using System.Collections.Generic;
using System.Linq;
using Develope.Sites;
using Develope.Web.Models;
using Develope.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Develope.Web.Components
{
    public class DevLanguageSwitch : FrontComponentBase
    {
        [Inject] protected PageService pageService { get; set; }
        [Inject] protected ISiteManager siteManager { get; set; }

        /// <summary>The sites' links: the current page on each site (the home page where the page has none).</summary>
        public IEnumerable<KeyValuePair<Site, string>> GetLinks()
        {
            var info = RequestInfo;
            var page = info?.Page ?? pageService.GetPage("");
            var urls = page == null ? new Dictionary<Site, string>() : pageService.GetPageSitesUrls(page, info?.RouteValues ?? new());
            foreach (var s in siteManager.GetSites())
            {
                var url = urls.FirstOrDefault(it => it.Key?.FullName == s.FullName).Value;
                if (url == null && page != null && !string.IsNullOrEmpty(page.FullName))
                    url = pageService.GetPageUrl(pageService.GetPage("") ?? new Page(s, ""), s);
                if (url != null) yield return new KeyValuePair<Site, string>(s, url);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "ul");
            builder.AddAttribute(1, "class", "language-switch");
            foreach (var link in GetLinks())
            {
                builder.OpenElement(2, "li");
                builder.SetKey(link.Key.FullName);
                builder.AddAttribute(3, "class", "lang-" + link.Key.Language + (link.Key.FullName == site?.FullName ? " selected" : ""));
                builder.OpenElement(4, "a");
                builder.AddAttribute(5, "href", link.Value);
                builder.AddAttribute(6, "hreflang", link.Key.Language);
                builder.AddContent(7, (link.Key.Language ?? link.Key.Name).ToUpperInvariant());
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
