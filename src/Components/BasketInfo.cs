/*
 * Renders a shop basket summary and an "added to basket" popup by overriding the hooks of the
 * `DevBasketInfo` base component. When the basket changes, `basketChanged` formats the basket's
 * VAT-inclusive price into the cached `totalPrice` string, and `renderInfo` later shows that
 * string next to the item count. `renderPopup` draws the popup only while `addEvent` is set and
 * `ShowAddPopup` is true. Each close action in the popup sets `addEvent` back to null, so the
 * popup disappears on the next render.
 */
using Develope.Helpers;
using Develope.Payments.CSOB.Services;
using Develope.Products;
using Develope.Shop.Components;
using Develope.Shop.Services;
using Develope.Shop.Services.Interfaces;
using Develope.Sites.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Hosting;
using System.Threading.Tasks;

namespace GarraRex.Components
{
    public class BasketInfo : DevBasketInfo
    {
        /// <summary>
        /// Emits only what the base `renderComponent` produces, so the layout of this component is
        /// driven by the overridden `renderInfo` and `renderPopup` fragments.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddContent(0, renderComponent());
        }
        /// <summary>
        /// Holds the formatted price between renders. It stays empty until `basketChanged` first
        /// runs, and it is reset to empty whenever the basket is null.
        /// </summary>
        string totalPrice = "";

        protected override async Task basketChanged()
        {
            // The price is formatted before the base handler is awaited, so `totalPrice` already
            // holds the new value by the time the base call returns.
            totalPrice = basket == null ? "" : await frontCurrencyService.FormatFrontPrice(basket.PriceWithVat, true, site.FullName);
            await base.basketChanged();
        }

        protected override RenderFragment renderInfo()
        {
            // The sequence numbers are fixed per source position, which lets Blazor match elements
            // between renders. Keep them constant and unique within this fragment when editing.
            return (__builder2) =>
            {
                __builder2.OpenElement(1, "div");
                __builder2.AddAttribute(2, "class", "top-kosik");
                // Navigation happens through inline JavaScript on the outer div, so a click
                // anywhere in the summary goes to the URL built from "katalog/kosik" for the
                // current site.
                __builder2.AddAttribute(3, "onclick", "location.href='" + frontHtmlService.PageUrl("katalog/kosik", site) + "';");

                __builder2.OpenElement(4, "div");
                __builder2.AddAttribute(5, "class", "top-kosik-left");
                __builder2.OpenElement(6, "span");
                __builder2.AddAttribute(7, "class", "count");
                // "N0" adds group separators and drops decimals, so a count of 1234 shows as
                // "1,234" under an English culture.
                __builder2.AddContent(8, basket.Count.ToString("N0"));
                __builder2.CloseElement();
                __builder2.CloseElement();

                __builder2.OpenElement(9, "div");
                __builder2.AddAttribute(10, "class", "top-kosik-right");
                __builder2.AddContent(11, totalPrice);
                __builder2.CloseElement();

                __builder2.AddMarkupContent(12, "<div class=\"cl\"></div>");

                __builder2.OpenElement(13, "div");
                __builder2.AddAttribute(14, "class", "to-order");
                __builder2.OpenElement(15, "a");
                // This link navigates nowhere itself; the click bubbles up to the outer div's
                // onclick, which does the navigation.
                __builder2.AddAttribute(16, "href", "javascript:void(0);");
                __builder2.AddContent(17, RawLabel("go-to-order", "K OBJEDNÁVCE »"));
                __builder2.CloseElement();
                __builder2.CloseElement();

                __builder2.CloseElement();
            };
        }

        protected override RenderFragment renderPopup()
        {
            // Returns an empty fragment rather than null, so the caller can always render the
            // result.
            if (addEvent == null || !ShowAddPopup)
                return (__builder2) => { };

            // A caller-supplied template takes precedence and receives the same add event instead
            // of the built-in markup.
            if (PopupContent != null)
                return PopupContent(addEvent);
            return (__builder2) =>
            {
                // POPUP
                __builder2.OpenElement(1, "div");
                __builder2.AddAttribute(2, "class", "pop-over popped");
                // Because `EventCallback` is created with this component as receiver, the
                // component re-renders after the handler runs and `renderPopup` then returns the
                // empty fragment. DOM clicks inside the box also bubble up to this overlay
                // handler.
                __builder2.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => addEvent = null));

                __builder2.OpenElement(4, "div");
                __builder2.AddAttribute(5, "class", "pop-box pop-basket ");
                __builder2.OpenElement(6, "div");
                __builder2.AddAttribute(7, "class", "pop-container");

                __builder2.OpenElement(8, "a");
                __builder2.AddAttribute(9, "class", "close");
                __builder2.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => addEvent = null));
                __builder2.CloseElement();

                __builder2.OpenElement(11, "div");
                __builder2.AddAttribute(12, "class", "pop-kosik-nadpis");
                __builder2.OpenElement(13, "span");
                __builder2.AddContent(14, RawLabelString("Přidáno do košíku"));
                __builder2.CloseElement();
                __builder2.CloseElement();

                __builder2.OpenElement(15, "div");
                __builder2.AddAttribute(16, "class", "pop-kosik-item item");
                __builder2.OpenElement(17, "div");
                __builder2.AddAttribute(18, "class", "pop-kosik-img");
                // Builds the product thumbnail at 300 by 200, using the product title for both
                // text arguments and the title attribute.
                __builder2.AddContent(19, ImageTagHelper.Create(addEvent.Product.Image, 300, 200, addEvent.Product.Title, addEvent.Product.Title)
                    .SetTitle(addEvent.Product.Title).Render());
                __builder2.CloseElement();
                __builder2.OpenElement(20, "div");
                __builder2.AddAttribute(21, "class", "pop-kosik-txt");
                __builder2.OpenElement(22, "div");
                __builder2.AddAttribute(23, "class", "pop-kosik-name");
                __builder2.AddContent(24, addEvent.Product.Title);
                __builder2.CloseElement();
                __builder2.OpenElement(25, "div");
                __builder2.AddAttribute(26, "class", "pop-kosik-pocet");
                __builder2.AddContent(27, RawLabelString("Přidáno:"));
                __builder2.AddContent(28, " ");
                // Shows the amount just added, for example "Přidáno: 3 ks", and not the basket
                // total.
                __builder2.AddContent(29, addEvent.Amount.ToString("N0"));
                __builder2.AddContent(30, " ks");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(31, "<div class=\"cl\"></div>");
                __builder2.CloseElement();

                __builder2.AddMarkupContent(32, "<div class=\"pop-kosik-cara\"></div>");

                __builder2.OpenElement(33, "div");
                __builder2.AddAttribute(34, "class", "total");
                __builder2.OpenElement(35, "a");
                // The URL is cast to `MarkupString` and points to the same basket page that the
                // summary's onclick opens.
                __builder2.AddAttribute(36, "href", (MarkupString)frontHtmlService.PageUrl("katalog/kosik", site));
                __builder2.AddAttribute(37, "class", "btn-to-basket");
                __builder2.AddContent(38, RawLabelString("PŘEJÍT DO KOŠÍKU"));
                __builder2.CloseElement();
                __builder2.OpenElement(39, "a");
                __builder2.AddAttribute(40, "class", "pop-close");
                __builder2.AddAttribute(41, "href", "javascript:void(0);");
                __builder2.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => addEvent = null));
                __builder2.AddContent(43, RawLabelString("ZAVŘÍT"));
                __builder2.CloseElement();
                __builder2.CloseElement();

                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
            };
        }
    }
}
