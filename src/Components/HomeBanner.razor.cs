/*
 * Renders a banner list inside a clickable wrapper whose click reloads the data through the
 * inherited Reload. Each banner becomes a keyed div holding the edit menu and a clickable area
 * that navigates to the banner link. That area holds a cached preview image sized by the config,
 * plus a title and an HTML text block. The data query and config setup pass straight to the base
 * class, and the prerender cache key is null.
 */
using Develope.Contents;
using Develope.WebModules.Components;
using Develope.WebModules.Models;
using System;
using System.Linq;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Develope.Web;
using Develope.Web.Services;

namespace GarraRex.Components
{
    public class HomeBanner : DevBanner
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            // A click anywhere in the wrapper calls Onclick, which awaits Reload to fetch and
            // render the banners again.
            __builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Onclick));
            __builder.AddContent(2, this.RenderContent<BannerModel>(this.Model, renderComponent(), null));
            __builder.CloseElement();
        }

        private async Task Onclick(MouseEventArgs e)
        {
            await this.Reload();
        }

        protected override async Task<PagedList<Banner>> getData(Func<RepositoryDbContext, IQueryable<Banner>, IQueryable<Banner>> filter = null, bool? filterVisibility = true, int? pageIndex = null)
        {
            return await base.getData(filter, filterVisibility, pageIndex);
        }

        protected override void initConfig()
        {
            base.initConfig();
        }

        protected override string getPrerenderCacheKey() => null;

        protected override RenderFragment renderItem(Banner obj, int index) => __builder2 =>
        {
            __builder2.OpenElement(3, "div");
            __builder2.AddAttribute(4, "class", "fx " + GetItemClass(obj, index, "banner-") + " edit-hover");
            // Keying each banner div by its UUID lets Blazor's diff match elements to banners
            // across reloads, so a reordered banner keeps its DOM node instead of being rebuilt.
            __builder2.SetKey(obj.UUID);
            __builder2.AddContent(5, EditItemMenu(obj));
            __builder2.AddMarkupContent(6, "\r\n\r\n        ");

            __builder2.OpenElement(7, "div");
            __builder2.AddAttribute(8, "class", "banner-click");
            // The link is JavaScript-encoded before it goes into the single-quoted inline handler,
            // so a quote in it does not end the string literal. A null link becomes empty, and a
            // link of /a yields window.location.href='/a#'.
            __builder2.AddAttribute(9, "onclick", "window.location.href='" + JavaScriptEncoder.Default.Encode(obj.Link ?? string.Empty) + "#'");

            __builder2.OpenElement(10, "img");
            // The image service returns a cached URL for the banner image at the configured
            // preview width and height.
            __builder2.AddAttribute(11, "src", imageService.GetCachedImageUrl(obj.Image, this.Config.PreviewWidth, this.Config.PreviewHeight));
            __builder2.AddAttribute(12, "alt", obj.Name);
            __builder2.AddAttribute(13, "title", obj.Name);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(14, "\r\n\r\n            ");

            __builder2.OpenElement(15, "div");
            __builder2.AddAttribute(16, "class", "banner-info");
            __builder2.OpenElement(17, "div");
            __builder2.AddAttribute(18, "class", "banner-title");
            __builder2.AddContent(19, obj.Name);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(20, "\r\n                ");
            __builder2.OpenElement(21, "div");
            __builder2.AddAttribute(22, "class", "banner-text");
            // The text sits on the site-specific Banner subtype, reached through an as cast, and
            // MarkupString makes Blazor insert it as HTML rather than escaped text.
            __builder2.AddContent(23, (MarkupString)(obj as Models.Contents.Banner).Text);
            __builder2.CloseElement();
            __builder2.CloseElement();

            __builder2.CloseElement();
            __builder2.AddMarkupContent(24, "\r\n        <div class=\"cl\"></div>");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(25, "\r\n");
        };
    }
}
