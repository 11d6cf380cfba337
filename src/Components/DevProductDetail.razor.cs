/*
 * Renders a shop product detail page as a Blazor component, with the markup built by hand in a
 * RenderTreeBuilder. OnInitializedAsync does the setup before the first real render. It loads the
 * product from the route's user key if none is set yet, and wraps it in Model. It resolves the
 * front currency, sets SEO and navigation, and picks the active variant from the URL fragment,
 * falling back to the first variant. The render lambda then reads the shared fields product,
 * variant, amount, selectedTab and currency, so these must be filled before it runs. Event
 * handlers (variant picks, tab clicks, quantity buttons, AddToBasket) change those fields and
 * trigger re-renders. OnAfterRenderAsync starts the JavaScript lightbox once per variant
 * selection.
 */
using Develope.Config;
using Develope.Contents;
using Develope.Extensions;
using Develope.Helpers;
using Develope.Shop.Configs;
using Develope.Shop.Models;
using Develope.Shop.Services;
using Develope.Web.Components;
using Develope.Web.Helpers;
using Develope.WebModules.Components;
using Develope.WebModules.Configs;
using Develope.WebModules.Models;
using GarraRex.Models;
using GarraRex.Models.Contents;
using GarraRex.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Product = Develope.Shop.Models.Product;
using ProductVariant = GarraRex.Models.Contents.ProductVariant;
using Tree = Develope.WebModules.Models.Tree;

namespace GarraRex.Components
{
    /// <summary>
    /// Detail-mode front component for products: listing and adding are turned off in
    /// OnInitializedAsync, and getData exposes only the single current product.
    /// </summary>
    public class DevProductDetail : FrontComponentContentBase<ProductConfig, Product>
    {
        /// <summary>
        /// Although it is a parameter, OnInitializedAsync always replaces it with a new
        /// ProductModel built around the resolved product, so any value a parent passes in is
        /// overwritten.
        /// </summary>
        [Parameter] public ProductModel Model { get; set; }
        [Inject] protected FrontCurrencyService frontCurrencyService { get; set; }
        [Inject] protected CustomMembershipService membershipService { get; set; }
        protected override string getContentImage(Product content) => content.Image;
        protected override string getContentTitle(Product content) => content.Title;
        /// <summary>
        /// Resolved once per component in OnInitializedAsync for site.FullName; every price in the
        /// render reads currency.Currency from it.
        /// </summary>
        protected FrontCurrency currency { get; set; }

        /// <summary>
        /// Adds " image-empty " when imageService reports that the current product's image does not
        /// exist; with no Model or no Current only "product-detail " is prefixed to the base
        /// classes. Example: missing image gives "product-detail  image-empty " followed by the
        /// base classes.
        /// </summary>
        public override string GetEditClasses()
        {
            string imageEmptyClass = "";
            if (Model?.Current != null) imageEmptyClass = imageService.ImageExist(Model.Current.Image) ? "" : " image-empty ";
            return "product-detail " + imageEmptyClass + base.GetEditClasses();
        }

        /// <summary>
        /// All setup runs inside the withoutRender() scope, and one render is requested only after
        /// that scope is disposed, so the detail is first drawn with product, variant, currency and
        /// galleryConfig already set.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            using (withoutRender())
            {
                await base.OnInitializedAsync();
                EditTitle = "Produkt";
                menuTitle = "Produkty";
                AllowList = false;
                AllowAdd = false;
                currency = await frontCurrencyService.GetFrontCurrency(site.FullName);
                // Only looks up the product from the URL user key when the field is still empty;
                // the result is cast to the GarraRex product type that the render and tab code
                // rely on.
                if (product == null)
                {
                    product = (GarraRex.Models.Contents.Product)getFromUrlUserKey();
                }
                // Built even when no product was found; Current is then null, and renderComponent
                // skips the whole detail block.
                Model = new ProductModel()
                {
                    Current = product,
                    IsDetail = true
                };

                // An unknown user key signals a 404 through contextService, naming the key taken
                // from the "UserKey" route value.
                if (product == null)
                {
                    var userKey = frontRequestInfoService.GetRouteValue<string>("UserKey");
                    contextService.NotFound404($"Produkt '{userKey}' nebyl nalezen.");
                }

                if (product != null)
                {
                    await frontHtmlService.SetSeoForModel(product);
                    productTree = product.Tree;
                    Config.GetTreeConfig()?.AddNavigation(navigationService, site, productTree);
                    Config.AddNavigation(navigationService, site, product);
                    galleryConfig = Config.GetGalleryConfig();
                    // A fragment selects the initial variant, compared case-insensitively with
                    // variant UUIDs: for ".../item#AbC-1", Split('#')[1] gives "abc-1", which
                    // matches a variant whose UUID lowercases to "abc-1".
                    var url = navigationManager.Uri?.ToString() ?? "";
                    if (url.Contains("#"))
                    {
                        url = url.Split('#')[1].ToLower();
                        variant = (ProductVariant)product.Variants?.FirstOrDefault(it => it.UUID.ToLower() == url);
                    }
                    // With no fragment or no match the first variant becomes active; a product
                    // without variants leaves variant null.
                    if (variant == null) variant = (ProductVariant)product.Variants?.FirstOrDefault();
                }
                moduleManager.SetParentContentUUID(Config.UUID, product.UUID);
            }
            await InvokeAsync(StateHasChanged);
        }
        #region VARIANTS
        /// <summary>
        /// Switching variants changes the shown image, so lightboxInitialized is cleared to make
        /// OnAfterRenderAsync call the lightbox script again after this re-render.
        /// </summary>
        protected async Task selectVariant(ProductVariant _variant)
        {
            variant = _variant;
            lightboxInitialized = false;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Handler for the variant &lt;select&gt;: e.Value is the chosen option's value, which is a
        /// variant UUID, matched here case-sensitively; when nothing matches, variant becomes null
        /// and the basket block is hidden.
        /// </summary>
        protected Task selectVariant(ChangeEventArgs e) => selectVariant((ProductVariant)product.Variants.FirstOrDefault(it => it.UUID == (string)e.Value));
        #endregion
        #region RENDERS
        /// <summary>
        /// Quantity sent to the basket; starts at 1, goes back to 1 after each AddToBasket, and the
        /// minus button never takes it below 1.
        /// </summary>
        protected int amount { get; set; } = 1;
        [Inject] GarraRex.Services.ProductService productService { get; set; }
        [Inject] BasketService basketService { get; set; }
        #endregion
        #region GETDATAS 
        /// <summary>
        /// Eager-loads every navigation the render reads (tree, variants, documents, related
        /// products with their target, parameter values with their parameter), so rendering does
        /// not depend on lazy loading.
        /// </summary>
        protected override IQueryable<Product> customizeSet(RepositoryDbContext ctx, IQueryable<Product> dbset, bool forDetail)
        {
            return ctx.Set<GarraRex.Models.Contents.Product>()
                .Include(it => it.Tree)
                .Include(it => it.Variants)
                .Include(it => it.Documents)
                .Include(it => it.RelatedProducts).ThenInclude(it => it.Related)
                .Include(it => it.ParameterValues)
                .ThenInclude(it => it.Parameter);
        }

        /// <summary>
        /// Bypasses querying: the filter and paging arguments are not applied, and the list holds
        /// either nothing or exactly Model.Current.
        /// </summary>
        protected override Task<PagedList<Product>> getData(
                Func<RepositoryDbContext, IQueryable<Product>, IQueryable<Product>> filter = null,
                bool? filterVisibility = true,
                int? pageIndex = null)
        {

            if (Model?.Current == null) return Task.FromResult(new PagedList<Product>());
            return Task.FromResult(new PagedList<Product>(new Product[] { Model.Current }, 0, 0, 1));
        }
        #endregion
        #region ADD   
        /// <summary>
        /// Adds the chosen amount of the product, with the active variant's UUID or null when there
        /// is none, to the visitor's basket, then resets the quantity to 1. The finally block hides
        /// the loading overlay even when adding throws; the exception still propagates to the
        /// caller.
        /// </summary>
        public virtual async Task AddToBasket()
        {
            try
            {
                await modalService.ShowSystemLoading();
                var basket = await basketService.GetBasketAsync();
                await basketService.AddToBasketAsync(
                    basket,
                    product.UUID,
                    amount,
                    variant?.UUID);
                amount = 1;
                await InvokeAsync(StateHasChanged);
            }
            finally
            {
                await modalService.HideSystemLoading();
            }
        }
        #endregion
        #region TABS
        /// <summary>
        /// Guards OnAfterRenderAsync so the lightbox JavaScript runs once after initialization and
        /// once after each variant selection, not on every render.
        /// </summary>
        protected bool lightboxInitialized = false;
        protected Develope.WebModules.Configs.GalleryConfig galleryConfig;
        /// <summary>
        /// Starts at the TabType default value; changed only by selectTab.
        /// </summary>
        protected TabType selectedTab;

        protected GarraRex.Models.Contents.Product product;
        private ProductVariant variant;
        private Tree productTree;

        /// <summary>
        /// Returns "empty-tabs" only when the text tab is the sole tab and the product text is
        /// blank. Example: no parameter values, no documents and Text "   " gives one tab and blank
        /// text, so the class is applied. It is used on both the "more info" link and the tabs
        /// block.
        /// </summary>
        protected string tabsClass()
        {
            if (getTabs().Count() != 1) return "";
            if (!string.IsNullOrWhiteSpace(product.Text)) return "";
            return "empty-tabs";
        }

        /// <summary>
        /// Lazy iterator that is re-run on every call: the text tab always comes first. Documents
        /// with a file name make the Files tab, and documents without one make the Videos tab, so
        /// one product can show both.
        /// </summary>
        protected IEnumerable<KeyValuePair<TabType, string>> getTabs()
        {
            yield return new KeyValuePair<TabType, string>(TabType.Text, "Popis produktu");
            if (product.ParameterValues.Any()) yield return new KeyValuePair<TabType, string>(TabType.Parameters, "Parametry");
            if (product.Documents.Any(it => !string.IsNullOrWhiteSpace(it.FileName))) yield return new KeyValuePair<TabType, string>(TabType.Files, "Soubory ke stažení");
            if (product.Documents.Any(it => string.IsNullOrWhiteSpace(it.FileName))) yield return new KeyValuePair<TabType, string>(TabType.Videos, "Videa");
        }

        protected void selectTab(TabType tab)
        {
            selectedTab = tab;
            StateHasChanged();
        }
        #endregion
        #region RENDERS    

        /// <summary>
        /// The detail markup is produced by renderComponent() and passed to the base RenderContent
        /// together with Model.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder) =>
                                                                   __builder.AddContent(0, RenderContent(Model, renderComponent()));



        /// <summary>
        /// Heading rendered before the gallery through DevGallery's PreComponent; the tuple
        /// argument is not read.
        /// </summary>
        protected virtual RenderFragment<Tuple<FrontComponentConfigBase<GalleryConfig>, object>> getRenderGalleryMenu()
                            => (t) => b =>
                               {
                                   b.OpenElement(1, "h2");
                                   b.AddContent(2, RawLabelString("Další fotografie"));
                                   b.CloseElement();
                               };


        /// <summary>
        /// Sequence numbers are fixed constants per source position, as Blazor diffing requires.
        /// Elements inside loops reuse the same numbers on each pass, and any newly added element
        /// needs its own unique number. Most values come from the product and variant fields rather
        /// than from model.
        /// </summary>
        protected virtual RenderFragment<ProductModel> renderComponent() => (model) => (builder) =>
        {
            if (model?.Current != null)
            {
                // The variant's translated title wins; the product's translated title is used when
                // there is no variant or the variant translation is null.
                var title = (variant == null ? null : TranslationHelper.GetTranslated(variant, (it) => it.Title, site.Language)) ?? TranslationHelper.GetTranslated(product, (it) => it.Title, site.Language);

                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "detail-produktu edit-hover");
                builder.AddContent(5, base.EditItemMenu(model.Current));
                builder.AddMarkupContent(6, @"

                ");

                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "product-img");
                // A variant without its own image falls back to the product image; both go into
                // the gallery config's lightbox group when there is one.
                if (string.IsNullOrWhiteSpace(variant?.Image)) builder.AddContent(9, Image(model.Current, true, galleryConfig?.UUID));
                else builder.AddContent(10, Image(variant.Image, title, title, null, true, galleryConfig?.UUID));
                builder.OpenElement(11, "a");
                builder.AddAttribute(12, "href", "https://www.facebook.com/sharer/sharer.php?u=" + rawUrl);
                builder.AddAttribute(13, "target", "blank");
                builder.AddAttribute(14, "class", "share-fb fx");

                builder.AddContent(15, RawLabelString("Sdílet na Facebook"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(16, @"

                ");
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "product-detail-head");
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "product-name");
                builder.OpenElement(21, "h1");
                builder.AddContent(22, title);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(23, @"

                    ");

                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "kod");
                builder.AddContent(26, "Artikl: ");
                // The article code follows the same rule as the title: variant first, product as
                // fallback.
                builder.AddContent(27, variant?.Code ?? model.Current.Code);
                builder.CloseElement();
                builder.AddMarkupContent(28, @"

                    ");

                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "detail-sticks");
                // Each stick pair renders as a div, using the key as its CSS class and the value
                // as its label.
                foreach (var s in productService.GetSticks(site, product, variant, true))
                {
                    builder.OpenElement(31, "div");
                    builder.AddAttribute(32, "class", s.Key);
                    builder.AddContent(33, RawLabelString(s.Value));
                    builder.CloseElement();
                }
                builder.AddMarkupContent(34, @"<div class=""cl""></div>");
                builder.CloseElement();
                builder.AddMarkupContent(35, @"
                    <div class=""cl""></div>

                    ");
                // PEREX
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "product-perex");
                // The translated short text is cast to MarkupString, so it is inserted as HTML
                // instead of encoded text.
                builder.AddContent(38, (MarkupString)TranslationHelper.GetTranslated(model.Current, (it) => it.ShortText, site.Language));
                builder.AddMarkupContent(39, @"
                        ");
                builder.OpenElement(40, "a");
                // Points to the "more-text" anchor on the tabs block below, replacing any existing
                // fragment: ".../item#abc" becomes ".../item#more-text".
                builder.AddAttribute(41, "href", rawUrl.Split("#")[0] + "#more-text");
                builder.AddAttribute(42, "class", "more-info " + tabsClass());

                builder.AddContent(43, RawLabelString("Více informací..."));
                builder.CloseElement();
                builder.CloseElement();
                //VARIANTY   
                if (product.Variants.Any())
                {
                    var variants = product.Variants.Select(it => it.CastTo<ProductVariant>());
                    builder.OpenElement(44, "div");
                    builder.AddAttribute(45, "class", "detail-varianta");
                    // Colour swatches are shown when at least one variant has a colour; otherwise
                    // a plain <select> lists the variants.
                    if (variants.Any(it => !string.IsNullOrEmpty(it.Colour)))
                    {
                        builder.OpenElement(46, "div");
                        builder.AddAttribute(47, "class", "variant-colour-nad");
                        builder.AddContent(48, RawLabelString("Vyberte barvu:"));
                        builder.CloseElement();
                        foreach (var v in variants)
                        {
                            builder.OpenElement(49, "div");
                            builder.AddAttribute(50, "class", "variant-colour " + (variant.UUID == v.UUID ? "selected" : ""));
                            builder.AddAttribute(51, "title", TranslationHelper.GetTranslated(v, (it) => it.Title, site.Language));
                            // The foreach variable v is fresh in each iteration, so each swatch's
                            // click handler selects its own variant.
                            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async e => await selectVariant(v)));
                            builder.OpenElement(53, "div");
                            builder.AddAttribute(54, "class", "colour-box");
                            builder.AddAttribute(55, "style", "background-color:" + v.Colour);
                            builder.CloseElement();
                            builder.AddMarkupContent(56, @"
                                        ");
                            builder.OpenElement(57, "span");
                            builder.AddContent(58, TranslationHelper.GetTranslated(v, (it) => it.Title, site.Language));
                            builder.AddContent(59, " (");
                            builder.AddContent(60, v.Code);
                            builder.AddContent(61, ")");
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                    }
                    else
                    {
                        builder.OpenElement(62, "select");
                        builder.AddAttribute(63, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, selectVariant));
                        // The placeholder option appears only while no variant is chosen, which
                        // for a product with variants happens after the select matched nothing.
                        if (variant == null)
                        {
                            builder.OpenElement(64, "option");
                            builder.AddContent(65, RawLabelString("- Zvolte variantu -", "front", false));
                            builder.CloseElement();
                        }
                        foreach (var v in product.Variants)
                        {
                            builder.OpenElement(66, "option");
                            builder.AddAttribute(67, "value", v.UUID);
                            builder.AddContent(68, TranslationHelper.GetTranslated(v, (it) => it.Title, site.Language));
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                // DOSTUPNOST               
                builder.OpenElement(69, "div");
                // The stock CSS class and text are both computed for the active variant when there
                // is one.
                builder.AddAttribute(70, "class", "dostupnost " + productService.StockClass(product, variant));
                builder.AddContent(71, productService.IsInStockText(product, variant, site.FullName, true));
                builder.CloseElement();
                builder.AddMarkupContent(72, @"

                    ");

                //CENA 
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "cena-a-kosik");
                builder.OpenElement(75, "div");
                builder.AddAttribute(76, "class", "product-price");
                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "class", "nase-cena");

                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "ceny");
                builder.OpenElement(81, "span");
                builder.AddAttribute(82, "class", "price");
                // Price with VAT; the call below passes an extra false to GetPrice for the figure
                // shown beside the " bez DPH" label.
                builder.AddContent(83, frontCurrencyService.FormatFrontPrice(currency, productService.GetPrice(product, variant, currency.Currency), true));
                builder.CloseElement();
                builder.AddMarkupContent(84, @"
                                    ");
                builder.OpenElement(85, "span");
                builder.AddAttribute(86, "class", "dph");
                builder.AddContent(87, RawLabelString(" s DPH"));
                builder.CloseElement();
                builder.AddMarkupContent(88, @"
                                    ");
                builder.OpenElement(89, "span");
                builder.AddAttribute(90, "class", "bez-dph");
                builder.AddContent(91, frontCurrencyService.FormatFrontPrice(currency, productService.GetPrice(product, variant, currency.Currency, false), true));
                builder.AddMarkupContent(92, @"
                                        ");
                builder.OpenElement(93, "span");
                builder.AddAttribute(94, "class", "dph");
                builder.AddContent(95, RawLabelString(" bez DPH"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(96, @"
                            ");
                builder.AddMarkupContent(97, @"<div class=""sleva"">
                                ZLEVNĚNO -5%
                            </div>");
                builder.CloseElement();


                // The quantity and buy controls render for products without variants, or once a
                // variant is active; a product with variants but no active variant shows none.
                if (!product.Variants.Any() || variant != null)
                {
                    builder.OpenElement(98, "div");
                    builder.AddAttribute(99, "class", "do-kosiku to-basket");
                    builder.OpenElement(100, "div");
                    builder.AddAttribute(101, "class", "do-kosiku-odkazy");
                    // Out-of-stock items show a WatchDogComponent instead of nothing; the buy
                    // button is still rendered below.
                    if (!productService.IsInStock(product, variant))
                    {
                        builder.OpenComponent<WatchDogComponent>(102);
                        // The watchdog is attached to the variant when the product has variants,
                        // and to the product itself otherwise; keyed by it, so a variant change
                        // loads that variant's alert.
                        builder.SetKey(product.Variants.Any() ? variant?.UUID : product.UUID);
                        builder.AddAttribute(103, "ParentUUID", product.Variants.Any() ? variant?.UUID : product.UUID);
                        builder.CloseComponent();
                    }
                    builder.AddMarkupContent(104, @"<a href=""#"" class=""dotaz"">Dotaz k produktu</a>");
                    builder.CloseElement();
                    builder.AddMarkupContent(105, @"
                                <div class=""cl""></div>

                                ");
                    builder.OpenElement(106, "div");
                    builder.AddAttribute(107, "class", "count");
                    builder.AddAttribute(108, "data-trigger", "spinner");
                    builder.OpenElement(109, "input");
                    builder.AddAttribute(110, "type", "text");
                    builder.AddAttribute(111, "class", "count-nr");
                    builder.AddAttribute(112, "data-rule", "quantity");
                    // Manual two-way binding: amount is formatted into value, and the onchange
                    // binder parses the input back into amount. SetUpdatesAttributeName tells the
                    // renderer that the browser changes "value", which keeps diffing in sync.
                    builder.AddAttribute(113, "value", BindConverter.FormatValue(amount));
                    builder.AddAttribute(114, "onchange", EventCallback.Factory.CreateBinder(this, __value => amount = __value, amount));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.AddMarkupContent(115, @"
                                    ");
                    builder.OpenElement(116, "div");
                    builder.AddAttribute(117, "class", "plus-minus");
                    builder.OpenElement(118, "div");
                    builder.AddAttribute(119, "class", "plus");
                    builder.AddAttribute(120, "data-spin", "up");
                    // Plus has no upper bound; the spinner's data-spin attributes are for
                    // client-side script.
                    builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => amount++));
                    builder.AddContent(122, "+");
                    builder.CloseElement();
                    builder.AddMarkupContent(123, @"
                                        ");
                    builder.OpenElement(124, "div");
                    builder.AddAttribute(125, "class", "minus");
                    builder.AddAttribute(126, "data-spin", "down");
                    // Subtracts 1 only while amount is above 1: 3 becomes 2, and 1 stays 1.
                    builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => amount -= amount > 1 ? 1 : 0));
                    builder.AddContent(128, "-");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(129, @"

                                ");
                    builder.OpenElement(130, "input");
                    builder.AddAttribute(131, "type", "button");
                    builder.AddAttribute(132, "class", "tobasket-btn");
                    builder.AddAttribute(133, "value", RawLabelString("KOUPIT"));
                    builder.AddAttribute(134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddToBasket));
                    builder.CloseElement();
                    builder.AddMarkupContent(135, @"

                                <div class=""cl""></div>");
                    builder.CloseElement();
                }

                builder.AddMarkupContent(136, @"<div class=""cl""></div>");
                builder.CloseElement();
                builder.AddMarkupContent(137, @"

                    ");

                builder.OpenElement(138, "div");
                builder.AddAttribute(139, "class", "product-galerie");
                // The embedded gallery gets a module key and folder name derived from this
                // component's own, with the "-Gallery" and "~Gallery" suffixes. It is tied to this
                // config through ParentConfig, and it is hidden when it has no images.
                builder.OpenComponent<DevGallery>(140);
                builder.AddAttribute(141, "ModuleKey", ModuleKey + "-Gallery");
                builder.AddAttribute(142, "FolderName", Config.FolderName + $"~Gallery");
                builder.AddAttribute(143, "ParentConfig", Config.UUID);
                builder.AddAttribute(144, "HideOnEmpty", true);
                builder.AddAttribute(145, "PreComponent", getRenderGalleryMenu());
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(146, @"

                <div class=""cl""></div>");
                if (product.RelatedProducts.Any())
                {
                    builder.OpenElement(147, "div");
                    builder.AddAttribute(148, "class", "related-products");
                    builder.OpenElement(149, "h2");
                    builder.AddContent(150, RawLabelString("Mohli byste potřebovat"));
                    builder.CloseElement();
                    builder.AddMarkupContent(151, @"
                        ");
                    builder.OpenElement(152, "div");
                    builder.AddAttribute(153, "class", "related-products-o");
                    foreach (var rp in product.RelatedProducts)
                    {
                        // Relations whose target did not load or no longer exists are skipped.
                        if (rp.Related != null)
                        {
                            builder.OpenElement(154, "div");
                            builder.AddAttribute(155, "class", "related-item");
                            // The whole tile navigates through inline JavaScript, and the name
                            // inside is also a normal link to the same URL.
                            builder.AddAttribute(156, "onclick", @"javascript:location.href='" + Config.GetUrl(rp.Related, site) + "'");
                            builder.AddContent(157, Image(rp.Related));
                            builder.AddMarkupContent(158, @"
                                        ");
                            builder.OpenElement(159, "a");
                            builder.AddAttribute(160, "href", Config.GetUrl(rp.Related, site));
                            builder.AddAttribute(161, "class", "related-name");
                            builder.AddContent(162, TranslationHelper.GetTranslated(rp.Related, (it) => it.Title, site.Language));
                            builder.CloseElement();
                            builder.AddMarkupContent(163, @"
                                        ");
                            builder.OpenElement(164, "span");
                            builder.AddAttribute(165, "class", "related-price");
                            // Related products are priced without a variant, in the page's
                            // currency.
                            builder.AddContent(166, frontCurrencyService.FormatFrontPrice(currency, productService.GetPrice((GarraRex.Models.Contents.Product)rp.Related, null, currency.Currency), true));
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // VLASTNOSTI   
                builder.OpenElement(167, "div");
                builder.AddAttribute(168, "class", "vlastnosti " + tabsClass());
                builder.AddAttribute(169, "id", "more-text");
                builder.OpenElement(170, "ul");
                builder.AddAttribute(171, "class", "tabs");

                // The click lambda captures the per-iteration kvp, so each tab selects its own
                // key.
                foreach (var kvp in getTabs())
                {
                    builder.OpenElement(172, "li");
                    builder.AddAttribute(173, "class", selectedTab == kvp.Key ? "selected" : "");
                    builder.AddAttribute(174, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => selectTab(kvp.Key)));
                    builder.AddContent(175, RawLabelString(kvp.Value));
                    builder.CloseElement();
                }

                builder.CloseElement();


                // Only the selected tab's content is rendered; switching tabs re-renders this
                // block instead of toggling visibility on the client.
                switch (selectedTab)
                {
                    case TabType.Text:
                        builder.OpenElement(176, "div");
                        builder.AddAttribute(177, "class", "tab-content product-text");
                        builder.AddContent(178, (MarkupString)TranslationHelper.GetTranslated(product, (it) => it.Text, site.Language));
                        builder.CloseElement();
                        break;
                    case TabType.Parameters:
                        builder.OpenElement(179, "div");
                        builder.AddAttribute(180, "class", "tab-content product-parameters");
                        foreach (var p in product.ParameterValues)
                        {
                            builder.OpenElement(181, "div");
                            builder.AddAttribute(182, "class", "param-row");
                            builder.OpenElement(183, "div");
                            builder.AddAttribute(184, "class", "param-name");
                            builder.AddContent(185, TranslationHelper.GetTranslated(p.Parameter, (it) => it.Name, site.Language));
                            builder.CloseElement();
                            builder.AddMarkupContent(186, @"
                                        ");
                            builder.OpenElement(187, "div");
                            builder.AddAttribute(188, "class", "param-value");
                            builder.AddContent(189, TranslationHelper.GetTranslated(p, (it) => it.Value, site.Language));
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        break;
                    case TabType.Files:
                        builder.OpenElement(190, "div");
                        builder.AddAttribute(191, "class", "tab-content product-parameters");
                        // Only documents with a file name are listed here, linked directly by that
                        // file name.
                        foreach (var d in product.Documents.Where(it => !string.IsNullOrWhiteSpace(it.FileName)))
                        {
                            builder.OpenElement(192, "div");
                            builder.AddAttribute(193, "class", "file-row");
                            builder.OpenElement(194, "a");
                            builder.AddAttribute(195, "href", d.FileName);
                            builder.AddAttribute(196, "class", "param-name");
                            builder.AddContent(197, d.GetFileName());
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        break;
                    case TabType.Videos:
                        builder.OpenElement(198, "div");

                        builder.AddAttribute(199, "class", "tab-content product-parameters");
                        // Documents without a file name are treated as videos, and their Text is
                        // emitted as raw HTML markup.
                        foreach (var d in product.Documents.Where(it => string.IsNullOrWhiteSpace(it.FileName)))
                        {
                            builder.OpenElement(200, "div");
                            builder.AddAttribute(201, "class", "video-row");
                            builder.AddContent(202, (MarkupString)d.Text);
                            builder.CloseElement();
                        }
                        builder.CloseElement();

                        break;
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            // Outside admin mode an inline script registers a "product-lightbox" loader with
            // app.load, targeting elements whose data-lightbox equals this component's
            // Config.UUID.
            if (!isAdmin) builder.AddMarkupContent(203, $"<script >app.load('product-lightbox', function(event) {{ window.lightbox('[data-lightbox=\"{Config.UUID}\"]'); }}); </script>");

        };

        /// <summary>
        /// Custom content rendering goes through customRender with templates of type
        /// IDevComponentTemplateDetail, calling their TemplateDetailRender; the default render is
        /// passed along with them.
        /// </summary>
        protected override RenderFragment<TModel> getCustomContentRender<TModel>(RenderFragment<TModel> render)
        {
            return customRender<TModel, IDevComponentTemplateDetail<TModel>>((c, t) => t.TemplateDetailRender(c), render);
        }

        /// <summary>
        /// Runs after every render but acts only when the gallery config enables Lightbox and the
        /// flag is clear. It then calls the JavaScript "lightbox" function for the gallery's
        /// data-lightbox selector. galleryConfig stays null when no product was found, so nothing
        /// is called then.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!lightboxInitialized && galleryConfig != null && galleryConfig.Lightbox)
            {
                lightboxInitialized = true;
                await jsRuntime.InvokeAsync<string>("lightbox", $"[data-lightbox=\"{galleryConfig.UUID}\"]");
            }
        }

        #endregion
    }
}
