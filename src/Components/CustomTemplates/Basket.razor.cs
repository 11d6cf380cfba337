/*
 * Renders a shop basket page as a custom template for a DevBasket component, using direct
 * RenderTreeBuilder calls instead of Razor markup. On initialization the template resolves the
 * current site and that site's front-end currency, and both render fragments format their prices
 * with that currency. TemplateContentRender lays out the page and picks one of four states from
 * the model: loading, not configured, empty, or a filled basket with totals and an order button.
 * In the filled state, each basket item is drawn by TemplateItemRender, whose quantity and remove
 * controls pass the item back to the DevBasket's ChangeCount and RemoveItem. Titles, stock texts,
 * product URLs and prices come from injected services or from the model's product configuration.
 */
using Develope.BlazorAdmin.Components.Front;
using Develope.Helpers;
using Develope.Shop.Components;
using Develope.Shop.Models;
using Develope.Shop.Services;
using Develope.Web.Components;
using Develope.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GarraRex.Components.CustomTemplates;

/// <summary>
/// Implements both the item and the content template interfaces, so one instance supplies the page
/// layout and the per-row layout; both methods expect the FrontComponentBase they receive to be a
/// DevBasket.
/// </summary>
public class Basket : TemplateContainer, IDevComponentTemplateItem<BasketItemModel>, IDevComponentTemplateContent<BasketModel>
{
    /// <summary>
    /// Injected properties are set by the Blazor container before OnInitializedAsync runs; the
    /// null! initializers only silence nullable warnings. This service builds the order-page URL
    /// used by the checkout button.
    /// </summary>
    [Inject] FrontHtmlService frontHtmlService { get; set; } = null!;

    [Inject] NavigationManager navigationManager { get; set; } = null!;

    /// <summary>
    /// Loads the currency in OnInitializedAsync and formats every price shown by both fragments.
    /// </summary>
    [Inject] FrontCurrencyService frontCurrencyService { get; set; } = null!;

    [Inject] FrontRequestInfoService frontRequestInfoService { get; set; } = null!;

    /// <summary>
    /// Supplies the full item title shown in each row, while the product service below supplies the
    /// stock CSS class and stock text.
    /// </summary>
    [Inject] BasketService basketService { get; set; } = null!;
    [Inject] GarraRex.Services.ProductService productService { get; set; } = null!;

    /// <summary>
    /// Site of the current request, resolved in OnInitializedAsync; its FullName selects the
    /// currency. The item fragment does not use this field: it takes the site from the model
    /// through a local variable of the same name.
    /// </summary>
    private Develope.Sites.Site site = null!;
    /// <summary>
    /// Front-end currency of that site; its Currency property is passed to every FormatFrontPrice
    /// call in this class.
    /// </summary>
    private FrontCurrency currency = null!;

    /// <summary>
    /// Adds whatever render() returns as the only content, at sequence 0; this override writes
    /// nothing else.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.AddContent(0, render());
    }

    protected async override Task OnInitializedAsync()
    {
        // The site is resolved first because the currency lookup is keyed by its FullName; base
        // initialization runs only after both fields are set.
        site = frontRequestInfoService.GetSite();
        currency = await frontCurrencyService.GetFrontCurrency(site.FullName!);
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Returns the page-level fragment. The component is cast to DevBasket as soon as this method
    /// is called, so passing any other component type throws InvalidCastException before anything
    /// renders. The fragment wraps every branch in the outer kosik-base div, which is opened first
    /// and closed last.
    /// </summary>
    public RenderFragment<BasketModel> TemplateContentRender(FrontComponentBase component)
    {
        DevBasket c = (DevBasket)component;

        return model => builder =>
        {
            // Sequence numbers are fixed literals from 1 to 117 here, and the item fragment
            // continues from 118, so each number appears once in the class; new elements need new
            // constant numbers, because the renderer diffs frames by sequence.
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "kosik-base");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "nav");
            builder.OpenElement(5, "a");
            builder.AddAttribute(6, "class", "nav-item symbol-home");
            builder.AddAttribute(7, "href", "/");
            builder.AddContent(8, c.RawLabelString("Domů", "front"));
            builder.CloseElement();
            // AddMarkupContent inserts the string as raw HTML, so the &nbsp; and &gt; entities are
            // not escaped and appear as spaces around a ">" breadcrumb separator.
            builder.AddMarkupContent(9, "<span class=\"nav-odd\">&nbsp;&gt;&nbsp;</span>\r\n            ");
            builder.AddContent(10, c.RawLabelString("NÁKUPNÍ KOŠÍK", "front"));
            builder.CloseElement();

            // The null-conditional check covers both a missing model and a model whose Basket is
            // not loaded yet; either case shows only the loading indicator.
            if (model?.Basket is null)
            {
                builder.AddContent(11, c.ContentLoading("basket-loading"));
            }
            else if (model.ProductConfig is null)
            {
                // Reached when the basket exists but ProductConfig is null; rows need
                // ProductConfig to build product URLs, so this check must stay ahead of the filled
                // branch. Unlike the other texts, this message is fixed markup and is not looked
                // up through RawLabelString.
                builder.AddMarkupContent(12, "<div class=\"kosik kosik-prazdny\">\r\n                    Nákupní košík není nakonfigurován\r\n                </div>");
            }
            else if (model.Basket.Count == 0)
            {
                // An empty basket shows a heading, a message and one button; Count is read only
                // after both null checks have passed.
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "kosik kosik-prazdny");
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "kosik-nadpis");
                builder.OpenElement(17, "h1");
                builder.AddContent(18, c.RawLabelString("Nákupní košík", "front"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(19, "\r\n                        ");
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "prazdny-txt");
                builder.AddContent(22, c.RawLabelString("Nákupní košík je prázdný...", "front"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(23, "\r\n                    ");
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "tlacitka prazdny-kos");
                builder.OpenElement(26, "button");
                builder.AddAttribute(27, "type", "button");
                builder.AddAttribute(28, "class", "calc");
                // This onclick is a plain string attribute, not an EventCallback, so the browser
                // runs the script itself and goes to the site root without a call back to the
                // component.
                builder.AddAttribute(29, "onclick", "location.href='/'");
                builder.AddMarkupContent(30, "<span class=\"small-arrow-left\"></span>");
                builder.AddContent(31, c.RawLabelString("Pokračovat v nákupu", "front"));
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Filled basket: a legend row, one row per item, the total weight, a contact
                // block, the price totals and the order button.
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "kosik");
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "kosik-nadpis");
                builder.OpenElement(36, "h1");
                builder.AddContent(37, c.RawLabelString("Nákupní košík", "front"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(38, "\r\n\r\n                        ");

                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "kosik-polozky");
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "kosik-legenda");
                builder.OpenElement(43, "span");
                builder.AddAttribute(44, "class", "leg-nazev");
                builder.AddContent(45, c.RawLabelString("NÁZEV PRODUKTU", "front"));
                builder.CloseElement();
                builder.AddMarkupContent(46, "\r\n                                ");
                builder.OpenElement(47, "span");
                builder.AddAttribute(48, "class", "leg-pocet");
                builder.AddContent(49, c.RawLabelString("POČET KUSŮ", "front"));
                builder.CloseElement();
                builder.AddMarkupContent(50, "\r\n                                ");
                builder.OpenElement(51, "span");
                builder.AddAttribute(52, "class", "leg-cena");
                builder.AddContent(53, c.RawLabelString("CELKOVÁ CENA", "front"));
                builder.CloseElement();
                builder.CloseElement();

                // Each row comes from TemplateItemRender, called with the same DevBasket and a new
                // BasketItemModel pairing the page model with the item. All rows share sequence 54
                // and carry no key, so the renderer can match old and new rows only by their order
                // in the loop.
                foreach (var item in model.Basket.Items)
                {
                    builder.AddContent(54, TemplateItemRender(c)(new BasketItemModel(model, item)));
                }

                // Closes kosik-polozky, the list opened before the legend; the legend and all rows
                // sit inside it.
                builder.CloseElement();
                builder.AddMarkupContent(55, "\r\n\r\n                        ");

                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "info-hmotnost");
                builder.AddContent(58, c.RawLabelString("Celková hmotnost zásilky:", "front"));
                builder.AddContent(59, " ");
                // Total weight is the sum of Count times Weight per item; an item whose product
                // does not cast to the GarraRex Product type adds 0. Example: 2 pieces at 1.25 kg
                // and 3 pieces at 0.5 kg give 2.5 + 1.5 = 4.0, which N1 formats with one decimal
                // place in the current culture before " kg" is appended.
                builder.AddContent(60, model.Basket.Items.Sum(it => it.Count * (ContentHelper.CastTo<GarraRex.Models.Contents.Product>(it.Product)?.Weight ?? 0)).ToString("N1"));
                builder.AddContent(61, " kg");
                builder.CloseElement();
                builder.AddMarkupContent(62, "\r\n                        \r\n                        ");

                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "id", "kosikLeft");
                builder.OpenElement(65, "h3");
                builder.AddContent(66, c.RawLabelString("Máte dotaz k nákupu?", "front"));
                builder.CloseElement();
                builder.AddMarkupContent(67, "\r\n                            ");
                builder.OpenElement(68, "span");
                builder.AddContent(69, c.RawLabelString("Kontaktujte nás, rádi Vám s výběrem poradíme...", "front"));
                builder.CloseElement();
                builder.AddMarkupContent(70, "\r\n                          ");
                builder.OpenElement(71, "div");
                // The nested DevHtmlBlock receives only its Name parameter, so the contact content
                // shown here comes from that component, not from this template.
                builder.OpenComponent<DevHtmlBlock>(72);
                builder.AddAttribute(73, "Name", "basket-kontakt");
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(74, "\r\n                        \r\n                        ");

                builder.OpenElement(75, "div");
                builder.AddAttribute(76, "id", "kosikRight");
                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "class", "basket-overall");
                builder.OpenElement(79, "table");

                builder.OpenElement(80, "tr");
                builder.AddAttribute(81, "class", "cena-bez-dane");
                builder.OpenElement(82, "td");
                builder.AddContent(83, c.RawLabelString("Celková cena bez daně:", "front"));
                builder.AddContent(84, "\u00A0\u00A0\u00A0");
                builder.CloseElement();
                builder.AddMarkupContent(85, "\r\n                                        ");
                builder.OpenElement(86, "td");
                builder.OpenElement(87, "span");
                builder.AddAttribute(88, "style", "font-weight:300; color:#b5b5b5;");
                // The positional true, true arguments are inclSymbol and inclVat, the names the
                // item fragment spells out. This row shows Basket.Price, followed by the " bez
                // DPH" label.
                builder.AddContent(89, frontCurrencyService.FormatFrontPrice(model.Basket.Price, currency.Currency, "base", true, true));
                builder.CloseElement();
                builder.AddContent(90, " ");
                builder.OpenElement(91, "span");
                builder.AddAttribute(92, "style", "color:#b5b5b5;font-weight:300;");
                builder.AddContent(93, c.RawLabelString(" bez DPH", "front"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(94, "\r\n                                    ");

                builder.OpenElement(95, "tr");
                builder.OpenElement(96, "td");
                builder.AddContent(97, c.RawLabelString("Celková cena košíku:", "front"));
                builder.AddContent(98, "\u00A0\u00A0\u00A0");
                builder.CloseElement();
                builder.AddMarkupContent(99, "\r\n                                        ");
                builder.OpenElement(100, "td");
                builder.OpenElement(101, "span");
                builder.AddAttribute(102, "style", "font-weight:700; color:#000;");
                // Same call for PriceWithVat, styled bold and black as the main total.
                builder.AddContent(103, frontCurrencyService.FormatFrontPrice(model.Basket.PriceWithVat, currency.Currency, "base", true, true));
                builder.CloseElement();
                builder.AddContent(104, " ");
                builder.OpenElement(105, "span");
                builder.AddAttribute(106, "style", "color:#b5b5b5;font-weight:700;");
                builder.AddContent(107, c.RawLabelString(" s DPH", "front"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.AddMarkupContent(108, "\r\n                                <div class=\"cl\"></div>");
                builder.CloseElement();
                builder.AddMarkupContent(109, "\r\n\r\n                            ");

                builder.OpenElement(110, "button");
                builder.AddAttribute(111, "type", "button");
                builder.AddAttribute(112, "class", "btn btn-ord");
                // The handler builds the URL of the "katalog/objednavka" page for the component's
                // request site and navigates with forceLoad true, so the browser does a full page
                // load instead of client-side routing. The callback's receiver is this template,
                // not the DevBasket.
                builder.AddAttribute(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => navigationManager.NavigateTo(frontHtmlService.PageUrl("katalog/objednavka", component.RequestInfo.GetSite(), null), true)));
                builder.AddContent(114, c.RawLabelString("POKRAČOVAT K OBJEDNÁVCE", "front"));
                builder.CloseElement();
                builder.AddMarkupContent(115, "\r\n                            <div class=\"cl\"></div>");
                builder.CloseElement();
                builder.AddMarkupContent(116, "\r\n\r\n\r\n                        <div class=\"cl\"></div>");
                builder.CloseElement();
                builder.AddMarkupContent(117, "\r\n                    <div class=\"cl\"></div>");
            }

            // Closes the outer kosik-base div for every branch, so each branch must leave its own
            // elements balanced for this call to close the right one.
            builder.CloseElement();
        };
    }

    /// <summary>
    /// Returns the per-row fragment. Like TemplateContentRender, it casts the component to
    /// DevBasket before returning, and the row's buttons call back into that same DevBasket
    /// instance.
    /// </summary>
    public RenderFragment<BasketItemModel> TemplateItemRender(FrontComponentBase component)
    {
        DevBasket c = (DevBasket)component;
        return model => builder =>
        {
            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "basketItem ");

            // This local site, taken from the page model, hides the site field inside the
            // fragment; product URLs and the stock text use it.
            var site = model.BasketModel.Site;
            // Both casts target GarraRex content types. A null product skips the whole row body,
            // but productVariant is not checked and goes to the stock helpers as it is.
            var product = ContentHelper.CastTo<GarraRex.Models.Contents.Product>(model.BasketItem.Product);
            var productVariant = ContentHelper.CastTo<GarraRex.Models.Contents.ProductVariant>(model.BasketItem.ProductVariant);

            var basketItem = model.BasketItem;

            // Without a castable product only the empty basketItem div is emitted, so the row has
            // no content and no controls.
            if (product is not null)
            {
                builder.OpenElement(120, "div");
                builder.AddAttribute(121, "class", "kosik-produkt");

                builder.OpenElement(122, "div");
                builder.AddAttribute(123, "class", "kosik-item-left");
                builder.OpenElement(124, "div");
                builder.AddAttribute(125, "class", "kosik-produkt-img");
                builder.OpenElement(126, "a");
                // When the row comes from TemplateContentRender, ProductConfig is non-null,
                // because that fragment stops at its ProductConfig check before building any rows.
                // The same URL is computed again for the title link.
                builder.AddAttribute(127, "href", model.BasketModel.ProductConfig.GetUrl(product, site));
                builder.AddContent(128, ImageTagHelper.Create(product.Image, 400, 400, product.Title, product.Title).SetTitle(product.Title).Render());
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(129, "\r\n                    ");

                builder.OpenElement(130, "div");
                builder.AddAttribute(131, "class", "kosik-item-right");
                builder.OpenElement(132, "div");
                builder.AddAttribute(133, "class", "kosik-produkt-nazev");
                builder.OpenElement(134, "a");
                builder.AddAttribute(135, "href", model.BasketModel.ProductConfig.GetUrl(product, site));
                // The link text comes from GetItemFullTitle for the basket item, not from
                // product.Title.
                builder.AddContent(136, basketService.GetItemFullTitle(basketItem));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(137, "\r\n                        ");

                builder.OpenElement(138, "div");
                builder.AddAttribute(139, "class", "kosik-produkt-kod");

                // The code span is emitted only when product.Code is neither null nor empty; the
                // surrounding kosik-product-kod div is rendered either way, so it may be empty.
                if (!String.IsNullOrEmpty(product.Code))
                {
                    builder.OpenElement(140, "span");
                    builder.AddAttribute(141, "class", "kosik-kod");
                    builder.AddContent(142, c.RawLabelString("Kód produktu:", "front"));
                    builder.AddContent(143, " ");
                    builder.AddContent(144, product.Code);
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.AddMarkupContent(145, "\r\n                        ");

                builder.OpenElement(146, "div");
                // The stock class from ProductService is appended after "dostupnost " with a
                // space, so both class names apply. The stock text call receives the site's
                // FullName and a false flag.
                builder.AddAttribute(147, "class", "dostupnost " + productService.StockClass(product, productVariant));
                builder.AddContent(148, productService.IsInStockText(product, productVariant, site.FullName, false));
                builder.CloseElement();
                builder.AddMarkupContent(149, "\r\n\r\n                        ");

                builder.OpenElement(150, "div");
                builder.AddAttribute(151, "class", "kosik-produkt-ceny");
                builder.OpenElement(152, "div");
                builder.AddAttribute(153, "class", "kosik-produkt-cena");
                builder.OpenElement(154, "span");
                // Unit price with VAT, followed by the " / ks" label; the row's line total comes
                // further down from basketItem.PriceWithVat.
                builder.AddContent(155, frontCurrencyService.FormatFrontPrice(basketItem.ItemPriceWithVat, currency.Currency, "base", inclSymbol: true, inclVat: true));
                builder.CloseElement();
                builder.AddContent(156, c.RawLabelString(" / ks", "front"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(157, "\r\n                    <div class=\"cl\"></div>\r\n\r\n                    ");

                builder.OpenElement(158, "div");
                builder.AddAttribute(159, "class", "kosik-item-bottom");

                builder.OpenElement(160, "div");
                builder.AddAttribute(161, "class", "basket-count kosik-pocet");
                builder.OpenElement(162, "div");
                builder.AddAttribute(163, "class", "input-group spinner");

                builder.OpenElement(164, "div");
                builder.AddAttribute(165, "class", "count-btn count-minus");
                builder.OpenElement(166, "a");
                builder.AddAttribute(167, "href", "javascript:void(0);");
                builder.AddAttribute(168, "class", "spin-down");
                builder.AddAttribute(169, "data-spin", "down");
                // The minus and plus links call ChangeCount with -1 and +1. The href
                // javascript:void(0) keeps the browser from following the link, so only the Blazor
                // handler acts.
                builder.AddAttribute(170, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => c.ChangeCount(basketItem, -1)));
                builder.AddContent(171, "-");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(172, "\r\n                                ");

                builder.OpenElement(173, "div");
                builder.AddAttribute(174, "class", "count-numb");
                builder.OpenElement(175, "input");
                builder.AddAttribute(176, "type", "text");
                builder.AddAttribute(177, "class", "pocet-ks form-control");
                builder.AddAttribute(178, "data-rule", "quantity");
                // The value is written through an explicit int cast; if Count has a non-integral
                // type, the cast truncates toward zero, so 2.5 would show as 2.
                builder.AddAttribute(179, "value", (int)basketItem.Count);
                // Typed quantities arrive through onchange, which a text input raises when the
                // edit is committed, not on each keystroke. ChangeCount gets 0 as the step,
                // together with the ChangeEventArgs that carries the entered value.
                builder.AddAttribute(180, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => c.ChangeCount(basketItem, 0, e)));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(181, "\r\n                                ");

                builder.OpenElement(182, "div");
                builder.AddAttribute(183, "class", "count-btn count-plus");
                builder.OpenElement(184, "a");
                builder.AddAttribute(185, "href", "javascript:void(0);");
                builder.AddAttribute(186, "class", "spin-up");
                builder.AddAttribute(187, "data-spin", "up");
                builder.AddAttribute(188, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => c.ChangeCount(basketItem, 1)));
                builder.AddContent(189, "+");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(190, "\r\n                                <div class=\"cl\"></div>");

                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(191, "\r\n                        ");

                builder.OpenElement(192, "div");
                builder.AddAttribute(193, "class", "basket-item-price");
                builder.OpenElement(194, "span");
                // Line total for the item including VAT, shown beside the quantity controls.
                builder.AddContent(195, frontCurrencyService.FormatFrontPrice(basketItem.PriceWithVat, currency.Currency, "base", inclSymbol: true, inclVat: true));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(196, "\r\n                        ");

                builder.OpenElement(197, "div");
                builder.AddAttribute(198, "class", "remove");
                builder.OpenElement(199, "a");
                builder.AddAttribute(200, "href", "javascript:void(0);");
                // Removal uses the parameterless Create overload; the captured basketItem belongs
                // to this row's model, so each row removes its own item.
                builder.AddAttribute(201, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => c.RemoveItem(basketItem)));
                builder.AddContent(202, c.RawLabelString("Odebrat produkt", "front"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(203, "\r\n                        <div class=\"cl\"></div>");

                builder.CloseElement();
                builder.AddMarkupContent(204, "\r\n\r\n                    <div class=\"cl\"></div>");

                builder.CloseElement();
            }

            // Closes the basketItem div opened at the start of the fragment, for rows with or
            // without a product.
            builder.CloseElement();
        };
    }
}
