/*
 * Shows paged product search results for SearchTerm under a heading built from a translatable
 * format label. OnInitializedAsync sets the module key, builds the title and registers a
 * breadcrumb inside withoutRender, then calls Reload. Reload goes through the overridden getData,
 * which asks SearchService for the page given by pageIndex or by the URL's page parameter.
 */
using Develope.Contents;
using Develope.Ecommerce;
using Develope.Helpers;
using Develope.Shop.Configs;
using Develope.Shop.Models;
using Develope.Web.Components;
using Develope.Web.Enums;
using Develope.Web.Helpers;
using Develope.Web.Models;
using Develope.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace GarraRex.Components
{
    public class SearchResultComponent : DevProducts
    {
        [Parameter]
        public string SearchTerm { get; set; }
        [Inject]
        private SearchService searchService { get; set; }
        string pageTitle;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "h1");
            builder.AddAttribute(1, "class", "nadpis");
            builder.AddContent(2, pageTitle);
            builder.CloseElement();
            builder.AddMarkupContent(3, "\r\n");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "search-results");
            // Null Data renders only the empty container, empty Data shows the empty-list message,
            // and anything else shows the items followed by paging.
            if (Data != null) {
                if (Data.Any()) {
                    foreach (var product in Data) {
                        builder.OpenElement(6, "div");
                        builder.AddAttribute(7, "class", "search-result");
                        builder.AddContent(8, RenderItem(product));
                        builder.CloseElement();
                    }
                    builder.AddContent(9, Paging(Data, "pages-products"));
                }
                else {
                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "empty-list");
                    builder.AddContent(12, Label("Products_empty", "Bohužel nebyl žádný produkt nalezen.", null));
                    builder.CloseElement();
                }
            }
            builder.AddMarkupContent(13, "<div class=\"cl\"></div>");
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            using (withoutRender ()) {
                ModuleKey = "katalog";
                await base.OnInitializedAsync();
                // The label holds a {0} placeholder that the next line fills with the decoded
                // term; for example, "red%20shoe" yields a title ending in 'red shoe'.
                pageTitle = RawLabelString("Výsledky hledání: '{0}'", front:true).ToString();
                pageTitle = string.Format(pageTitle, HttpUtility.UrlDecode(SearchTerm));

                // The breadcrumb URL is the current URL with the page parameter removed, so it
                // leads back to the first page of results.
                navigationService.AddNavigation("search_page",
                    pageTitle,
                    rawUrl.ChangeUrl(null, new Dictionary<string, object> { { "page", null } }),
                    0, "page");
            }
            // Reload loads Data through getData after the setup block has finished.
            await Reload();
        }
        protected override Task<PagedList<Product>> getData(Func<RepositoryDbContext, IQueryable<Product>, IQueryable<Product>> filter = null, bool? filterVisibility = true, int? pageIndex = default)
        {
            // An explicit pageIndex wins; otherwise the index is read from the URL parameter named
            // by Config.PageParamName, or "page", defaulting to 0.
            var index = pageIndex ?? rawUrl.GetParam<int>(Config.PageParamName ?? "page", 0);
            // Results come from SearchService's katalog_{language} index, and the synchronous
            // result is wrapped in a completed Task.
            return Task.FromResult(searchService.Search<Product>(SearchTerm, $"katalog_{site.Language}", index));
        }
    }
}
