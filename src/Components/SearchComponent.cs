/*
 * Renders a search box with live autocomplete and a button that navigates to a results page.
 * Typing updates searchTerm. Once the term is longer than three characters, it queries
 * SearchService against a language-specific autocomplete index and rerenders the dropdown of
 * product links. Enter or the submit button builds the results URL from SearchUrl or, when
 * SearchPage resolves to a page, from that page. The two toggle links flip searchClass, which adds
 * the mobile class to the wrapper. OnInitializedAsync must run before any links render, because it
 * creates productConfig and loads both labels from site.
 */
using Develope.Contents;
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
using System.Net;
using System.Threading.Tasks;

namespace GarraRex.Components
{
    public class SearchComponent : FrontComponentBase
    {
        [Inject] private SearchService searchService { get; set; }
        /// <summary>
        /// The URL-encoded term is appended with no separator, so "shoe" becomes
        /// "/vysledky-hledani/shoe".
        /// </summary>
        [Parameter] public string SearchUrl { get; set; } = "/vysledky-hledani/";
        /// <summary>
        /// When set and resolvable to a page, this page's URL replaces SearchUrl and carries the
        /// term in the s query value.
        /// </summary>
        [Parameter] public string SearchPage { get; set; }
        protected ProductConfig productConfig;
        
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // The close link and the icon link at the bottom both toggle searchClass, which adds
            // search-box-mob here.
            builder.AddAttribute(1, "class", "search-box " + (searchClass ? "search-box-mob" : ""));
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "search-box-in");

            builder.OpenElement(4, "a");
            builder.AddAttribute(5, "href", "javascript:void(0);");
            builder.AddAttribute(6, "class", "search-close");
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toggleSearchClass));
            builder.CloseElement();
            builder.AddMarkupContent(8, "  \r\n    \r\n    ");

            builder.OpenElement(9, "input");
            builder.AddAttribute(10, "type", "text");
            builder.AddAttribute(11, "placeholder", whatSearchLabel);
            builder.AddAttribute(12, "class", "search-pole");
            // The value is bound one way, so text reaches searchTerm only through the oninput
            // callback.
            builder.AddAttribute(13, "value", searchTerm);
            builder.AddAttribute(14, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, autocomplete));
            builder.AddAttribute(15, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, keyUp));
            builder.CloseElement();

            // Both null results (after a short or cleared term) and an empty result set hide the
            // dropdown.
            if (results?.Any() ?? false) {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "search-autocomplete");
                // Sequence numbers stay the same for every item, as the render tree diff expects
                // for elements repeated in a loop.
                foreach (var product in results) {
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "search-result");
                    builder.OpenElement(20, "a");
                    builder.AddAttribute(21, "href", productConfig.GetUrl(product, site));
                    // The title is shown in the site language; if site is null, a null language is
                    // passed.
                    builder.AddContent(22, TranslationHelper.GetTranslated(product, it => it.Title, site?.Language));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.AddMarkupContent(23, "<div class=\"search-icon\"></div>\r\n    ");
            builder.OpenElement(24, "input");
            builder.AddAttribute(25, "type", "submit");
            builder.AddAttribute(26, "class", "search-btn fx");
            builder.AddAttribute(27, "value", searchLabel);
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, gotoSearch));
            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n    <div class=\"cl\"></div>");

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(30, "\r\n\r\n");

            builder.OpenElement(31, "a");
            builder.AddAttribute(32, "href", "javascript:void(0);");
            builder.AddAttribute(33, "class", "search-ico");
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toggleSearchClass));
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // A null site name falls back to "base", and the module key matches the one the
            // results component sets.
            productConfig = new ProductConfig() { ModuleKey = "katalog", SiteName = site.Name ?? "base" };
            whatSearchLabel = editableService.LabelValue("what-search", "Co potřebujete najít?", site.FullName, front: true);
            searchLabel = editableService.LabelValue("search", "HLEDAT", site.FullName, front: true);
        }
        protected async Task autocomplete(ChangeEventArgs e)
        {
            // Identical values are skipped, so repeated input events with unchanged text do not
            // query again.
            if (searchTerm != (string)e.Value) {
                searchTerm = (string)e.Value;
                
                // For example, "abc" clears results, while "abcd" fetches page 0 of the
                // autocomplete_{language} index.
                if (searchTerm.Length > 3) {
                    results = searchService.Search<Product>(searchTerm, $"autocomplete_{site.Language}", 0);
                }
                else {
                    results = null;
                }
                // InvokeAsync runs the rerender on the renderer's context after the search.
                await InvokeAsync(StateHasChanged);
            }
        }
        protected void keyUp(KeyboardEventArgs e)
        {
            // Main and keypad Enter both submit; any other key does nothing here, since typing is
            // handled by oninput.
            if (e.Code == "Enter" || e.Code == "NumpadEnter") {
                gotoSearch();
            }
        }
        protected void gotoSearch()
        {
            // WebUtility encodes spaces as "+", so "red shoe" gives "/vysledky-hledani/red+shoe";
            // the SearchPage branch uses Uri.EscapeDataString, which gives "%20" instead.
            var searchUrl = SearchUrl+WebUtility.UrlEncode(searchTerm);
            if (!string.IsNullOrWhiteSpace(SearchPage)) {
                var page = new Page(site, SearchPage).AsActual();
                // If the page is not found or yields no URL, the SearchUrl path built above is
                // kept.
                searchUrl = page?.GetPageUrl(site, new { s = Uri.EscapeDataString(searchTerm ?? "") }) ?? searchUrl;
            }
            // Passing true forces a full page load instead of in-app navigation.
            navigationManager.NavigateTo(searchUrl, true);
        }
        /// <summary>
        /// Starts false, so the mobile class is absent until a toggle link is clicked.
        /// </summary>
        bool searchClass = false;
        protected void toggleSearchClass ()
        {
            searchClass = !searchClass;
            StateHasChanged();
        }

            string whatSearchLabel, searchLabel;

        IEnumerable<Product> results;
        string searchTerm;
    }
}
