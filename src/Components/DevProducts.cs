/*
 * Renders a product catalog list with a sort bar and one card per product. On initialization it
 * resolves the front currency and the sort order, using the per-request value first, then the
 * cookie, then DefaultSort. It also hands customOrder to the base class as CustomDataSort.
 * customizeSet builds the product query with variants, translations and an optional action filter,
 * and getData stores each loaded page in Model. BuildRenderTree passes Model to RenderComponent,
 * which draws the sort buttons, each item through RenderItem or a template, paging and an optional
 * lightbox script. A sort click stores the choice and calls Reload.
 */
using System;
using System.Collections.Generic;
using Develope.WebModules.Components;
using Develope.Shop.Configs;
using Microsoft.AspNetCore.Components;
using Develope.Shop.Models;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;
using Develope.Web.Helpers;
using System.Linq;
using System.Linq.Expressions;
using Develope.Contents;
using GarraRex.Services;
using Develope.Shop.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Develope.WebModules.Models;
using Develope.Web.Components;
using Develope.Config;
using Develope.WebModules.Configs;
using Microsoft.AspNetCore.Components.Web;

namespace GarraRex.Components {

    public class DevProducts : FrontComponentContentBase<ProductConfig, Product> {

        /// <summary>
        /// None marks "nothing stored for this request" in OnInitializedAsync. customOrder has no
        /// case for None or Sequence, so both sort by Sequence.
        /// </summary>
        public enum SortType {
            None,
            Sequence,
            PriceAsc,
            PriceDesc,
            AlphaAsc,
            AlphaDesc,
            News
        }

        /// <summary>
        /// Supplies the action filter, the product sticks, stock state and prices used by the query
        /// and by RenderItem.
        /// </summary>
        [Inject] private Services.ProductService productService { get; set; }

        /// <summary>
        /// Replaced on each load by getData, which creates it when no model was passed in.
        /// </summary>
        [Parameter] public ProductModel Model { get; set; }
        /// <summary>
        /// Passed as the fallback to the cookie read when the request holds no sort value.
        /// </summary>
        [Parameter] public SortType DefaultSort { get; set; } = SortType.Sequence;
        /// <summary>
        /// When non-empty, customizeSet narrows the query through productService.ActionFilter.
        /// </summary>
        [Parameter] public string ActionFilter { get; set; }

        protected bool lightboxInitialized;
        /// <summary>
        /// Starts as Sequence but is overwritten in OnInitializedAsync before any data is loaded.
        /// </summary>
        protected SortType sortType = SortType.Sequence;
        [Inject] protected FrontCurrencyService frontCurrencyService { get; set; }
        [Inject] protected Services.CustomMembershipService membershipService { get; set; }
        /// <summary>
        /// Set in OnInitializedAsync. RenderItem reads currency.Currency, so item rendering depends
        /// on this being set first.
        /// </summary>
        protected FrontCurrency currency { get; set; }

        /// <summary>
        /// Gives the CSS class "selected" only to the button of the active sort. With sortType
        /// PriceDesc, the PriceDesc button gets "selected" and the other three get "".
        /// </summary>
        private string getSelectedSort(SortType sort) {
            if((sort != sortType))
                return "";
            return "selected";
        }
        /// <summary>
        /// The field is set before Reload so that customOrder, run through CustomDataSort, sees the
        /// new order. The value is stored as an int cookie for later visits and as a request value
        /// for other reads in the same request.
        /// </summary>
        private async Task setSort(SortType sort) {
            sortType = sort;
            await stateManager.SetCookieAsync<int>("Catalog.ProductsSort", (int)sortType);
            frontRequestInfoService.SetValue("Catalog.ProductsSort", sortType);
            await Reload();
        }
        
        /// <summary>
        /// Price sorts use PriceWithVat and News sorts by last modification time, newest first. Any
        /// other value falls through to Sequence order.
        /// </summary>
        private IQueryable<Product> customOrder(RepositoryDbContext ctx, IQueryable<Product> q) {            
            switch(sortType) {
                case SortType.AlphaAsc: return q.OrderBy(it => it.Title);
                case SortType.AlphaDesc: return q.OrderByDescending(it => it.Title);
                case SortType.PriceAsc: return q.OrderBy(it => it.PriceWithVat);
                case SortType.PriceDesc: return q.OrderByDescending(it => it.PriceWithVat);
                case SortType.News: return q.OrderByDescending(it => it.UtcLastModificationDate);
            }
            return q.OrderBy(it => it.Sequence);
        }

        protected override string getContentImage(Product content) {
            return content.Image;
        }

        /// <summary>
        /// The title is translated into the site language. When site is null, a null language is
        /// passed.
        /// </summary>
        protected override string getContentTitle(Product content) {
            return content.GetTranslated(it => it.Title, site?.Language);
        }

        public override string GetEditClasses() {            
            return "produkty " +  base.GetEditClasses();
        }

        /// <summary>
        /// Resolves the sort order in three steps. The first component in a request that finds no
        /// request value reads the cookie and writes the result back, so later reads in the same
        /// request reuse it. CustomDataSort and the list settings are assigned before the base
        /// initialization is awaited.
        /// </summary>
        protected override async Task OnInitializedAsync() {
            currency = await frontCurrencyService.GetFrontCurrency(site.FullName);
            sortType = frontRequestInfoService.GetValue<SortType>("Catalog.ProductsSort", SortType.None);
            if(sortType == SortType.None) {
                sortType = (SortType)(await stateManager.GetCookieAsync<int>("Catalog.ProductsSort", (int)DefaultSort));
                frontRequestInfoService.SetValue("Catalog.ProductsSort", sortType);
            }
                        
            CustomDataSort = customOrder;
            EditTitle = "Produkt";
            menuTitle = "Produkty";
            AllowList = true;
            await base.OnInitializedAsync();
            // Requests a re-render through the dispatcher once the asynchronous setup has
            // finished.
            await InvokeAsync(StateHasChanged);
        }

        

        /// <summary>
        /// Builds the query from the GarraRex product entity set, not from the given dbset, and
        /// forDetail changes nothing. Variants are always included. Translations are included only
        /// when the site name is not "base".
        /// </summary>
        protected override IQueryable<Product> customizeSet(RepositoryDbContext ctx, IQueryable<Product> dbset, bool forDetail) {
            var q = ctx.Set<GarraRex.Models.Contents.Product>().AsQueryable();
            q = q.Include(it => it.Variants);                
            if(site.Name != "base") {
                q = q.Include(it => it.Translations);
            }

            if(!string.IsNullOrEmpty(ActionFilter)) {
                q = productService.ActionFilter(ctx, q, ActionFilter);                
            }

            // Wraps the derived-type query so it can be returned as IQueryable<Product>.
            return new DescendantQueryable<Product, GarraRex.Models.Contents.Product>(q);
        }

        /// <summary>
        /// Keeps the loaded page in Model.Items as well as returning it, because RenderComponent
        /// reads the items from the model.
        /// </summary>
        protected override async Task<PagedList<Product>> getData(Func<RepositoryDbContext, IQueryable<Product>, IQueryable<Product>> filter = null, bool? filterVisibility = true, int? pageIndex = null) {
            Model ??= new ProductModel();
            Model.Items = await base.getData(filter, filterVisibility, pageIndex);
            return Model.Items;
        }

        /// <summary>
        /// When the config has a tree config, a new product gets the parent content UUID of that
        /// tree as its TreeUUID before the base initialization runs.
        /// </summary>
        protected override Task<Product> initNewItem(Product dummy, Func<Product, Product> init = null) {
            var tree = Config.GetTreeConfig();
            if (tree != null) {
                dummy.TreeUUID = moduleManager.GetParentContentUUID(tree.UUID);
            }
            return base.initNewItem(dummy, init);
        }

        protected override IEnumerable<KeyValuePair<int, bool>> getPages(IPagedList list) {                        
            return base.getPages(list);
        }


        protected override async Task OnAfterRenderAsync(bool firstRender) {            
                        
            // Runs the lightbox script once per component instance, and only where the list renders
            // its lightbox script tag: products without a detail page, the lightbox option on, no
            // admin. The flag is set before the await so a second render during the call does not
            // start it again.
            if(!lightboxInitialized && Config != null && !Config.HasDetail && Config.Lightbox && !isAdmin) {
                lightboxInitialized = true;
                // Uses the same data-lightbox selector, keyed by Config.UUID, as the inline script
                // written in RenderComponent.
                await jsRuntime.InvokeAsync<string>("lightbox", $"[data-lightbox=\"{Config.UUID}\"]");
            }
            

        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder) {
            __builder.AddContent(0, RenderContent<ProductModel>(Model, RenderComponent(), null));
        }

        /// <summary>
        /// itemRenderer is built once per call. customRender is given a template-based renderer and
        /// RenderItem as the two ways to draw an item.
        /// </summary>
        public virtual RenderFragment<ProductModel> RenderComponent() {            
            var itemRenderer = customRender<Product, IDevComponentTemplateItem<Product>>(
                    (c, t) => t.TemplateItemRender(c),
                    RenderItem
                );

            return (model) => {
                return __builder=> {
                    
				__builder.AddMarkupContent(1, "\r\n\r\n        \r\n        ");
                    
				// Offers only four sorts. Sequence and News have no button, so they can come only
				// from DefaultSort or a stored value.
				__builder.OpenElement(2, "div");
				__builder.AddAttribute(3, "class", "sort");
				__builder.OpenElement(4, "div");
				__builder.AddAttribute(5, "class", "sort-box");
				__builder.OpenElement(6, "button");
				__builder.AddAttribute(7, "class", getSelectedSort(SortType.PriceAsc));
           // Creating the callback with this as receiver lets the component re-render after
           // setSort finishes.
           __builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,  () => setSort(SortType.PriceAsc)));

				__builder.AddContent(9, RawLabelString("Nejlevnější", "front"));
				__builder.CloseElement();
				__builder.AddMarkupContent(10, "\r\n                ");
				__builder.OpenElement(11, "button");
				__builder.AddAttribute(12, "class", getSelectedSort(SortType.PriceDesc));
           __builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,  () => setSort(SortType.PriceDesc)));

				__builder.AddContent(14, RawLabelString("Nejdražší", "front"));
				__builder.CloseElement();
				__builder.AddMarkupContent(15, "\r\n                ");
				__builder.OpenElement(16, "button");
				__builder.AddAttribute(17, "class", getSelectedSort(SortType.AlphaAsc));
           __builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,  () => setSort(SortType.AlphaAsc)));

				__builder.AddContent(19, RawLabelString("A až Z", "front"));
				__builder.CloseElement();
				__builder.AddMarkupContent(20, "\r\n                ");
				__builder.OpenElement(21, "button");
				__builder.AddAttribute(22, "class", getSelectedSort(SortType.AlphaDesc));
           __builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,  () => setSort(SortType.AlphaDesc)));

				__builder.AddContent(24, RawLabelString("Z až A", "front"));
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.AddMarkupContent(25, "\r\n            <div class=\"cl\"></div>");
				__builder.CloseElement();

            // When Items is null, nothing appears below the sort bar. When it is empty, the
            // message shows, the loop does nothing and paging is still rendered.
            if (model?.Items != null) {
                if (!model.Items.Any()) {
                
				__builder.OpenElement(26, "div");
				__builder.AddAttribute(27, "class", "empty-list");
				__builder.AddContent(28, RawLabelString("Bohužel nebyl žádný produkt nalezen.", "front"));
				__builder.CloseElement();
                }
            
                foreach (var obj in model.Items) {
                
				// Every item shares sequence number 29. RenderItem keys each card by UUID so the
				// diff can track items when the order changes.
				__builder.AddContent(29, itemRenderer(obj));
                }
            
				__builder.AddContent(30, Paging(model.Items, "pages-products"));

                if (!Config.HasDetail && Config.Lightbox && !isAdmin) {
                
				__builder.AddContent(31, (MarkupString)($"<script >app.load('product-lightbox', function(event) {{ window.lightbox('[data-lightbox=\"{Config.UUID}\"]'); }}); </script>"));
                }

            }
            
			};
            };
        }


        public virtual RenderFragment RenderItem(Product obj) {
            // Relies on customizeSet producing GarraRex products, since the cast fails for any
            // other type.
            var product = (GarraRex.Models.Contents.Product)obj;
            var title = TranslationHelper.GetTranslated(obj, it => it.Title, site?.Language);
            var imageExists = imageService.ImageExist(obj.Image);
            return __builder2 => {
				__builder2.OpenElement(32, "div");
				// For a product without an image, the class becomes the item class, then "
				// edit-hover ", then "image-empty".
				__builder2.AddAttribute(33, "class", GetItemClass(obj, -1, "product-") + " edit-hover " + (imageExists ? "" : "image-empty"));
				__builder2.SetKey(obj.UUID);
         __builder2.AddContent(34, EditItemMenu(obj));

         if (Config.HasDetail) {

				__builder2.OpenElement(35, "a");
				__builder2.AddAttribute(36, "href", GetDetailUrl(obj, site));
				__builder2.AddAttribute(37, "class", "hover-detail-link");
				__builder2.CloseElement();
                                                             }

				__builder2.OpenElement(38, "div");
				__builder2.AddAttribute(39, "class", "product-sticks");
             // Each stick's Key becomes the CSS class and its Value the label text.
             foreach (var stick in productService.GetSticks(site, product)) {

				__builder2.OpenElement(40, "div");
				__builder2.AddAttribute(41, "class", stick.Key);
				__builder2.AddContent(42, RawLabelString(stick.Value, "front"));
				__builder2.CloseElement();
             }

				__builder2.AddMarkupContent(43, "<div class=\"cl\"></div>");
				__builder2.CloseElement();
				__builder2.AddMarkupContent(44, "\r\n\r\n        ");
				__builder2.OpenElement(45, "div");
				__builder2.AddAttribute(46, "class", "product-item-img");
				__builder2.AddContent(47, Image(obj));
				__builder2.CloseElement();
				__builder2.AddMarkupContent(48, "\r\n\r\n        ");
				__builder2.OpenElement(49, "div");
				__builder2.AddAttribute(50, "class", "product-item-info");
             // Only variants with a colour are shown. Grouping gives one swatch per colour, so
             // variants coloured red, red and blue give two swatches. Each swatch links to the
             // first variant's UUID as the URL fragment.
             var v = obj.Variants?.Cast<GarraRex.Models.Contents.ProductVariant>().Where(it => !string.IsNullOrEmpty(it.Colour));
             if(v != null && v.Any()) {

				__builder2.OpenElement(51, "div");
				__builder2.AddAttribute(52, "class", "variant-colours");
                 foreach(var vgroup in v.GroupBy(it => it.Colour)) {
                    var variantTitle = vgroup.First().GetTranslated(it => it.Title, site?.Language);

				__builder2.OpenElement(53, "a");
				__builder2.AddAttribute(54, "href", GetDetailUrl(obj) + "#" + vgroup.First().UUID);
				__builder2.AddAttribute(55, "class", "variant-colour");
				__builder2.AddAttribute(56, "style", "background-color: " + vgroup.Key);
				__builder2.AddAttribute(57, "title", variantTitle);
				__builder2.CloseElement();
                 }

				__builder2.CloseElement();
            }

				__builder2.OpenElement(58, "div");
				__builder2.AddAttribute(59, "class", "product-item-nazev");
             // Without a detail page, the title element stays empty.
             if (Config.HasDetail) {

				__builder2.OpenElement(60, "a");
				__builder2.AddAttribute(61, "href", GetDetailUrl(obj, site));
				__builder2.AddContent(62, title);
				__builder2.CloseElement();
            }

				__builder2.CloseElement();
				__builder2.AddMarkupContent(63, "\r\n\r\n            ");
				__builder2.OpenElement(64, "div");
				__builder2.AddAttribute(65, "class", "item-stock " + productService.StockClass(product, null));
				__builder2.AddContent(66, productService.IsInStockText(product, null, site.FullName));
				__builder2.CloseElement();
				__builder2.AddMarkupContent(67, "\r\n\r\n            ");
				__builder2.OpenElement(68, "div");
				__builder2.AddAttribute(69, "class", "product-item-txt");
				// ShortText is written as raw markup, not as encoded text.
				__builder2.AddContent(70, (MarkupString)(obj.GetTranslated(it => it.ShortText, site?.Language)));
				__builder2.CloseElement();
				__builder2.AddMarkupContent(71, "\r\n            ");
				__builder2.OpenElement(72, "div");
				__builder2.AddAttribute(73, "class", "product-item-price");
                 // When the product has variants, the price is prefixed with "od" and a
                 // non-breaking space.
                 if(obj.Variants?.Any() == true) {

				__builder2.OpenElement(74, "span");
				__builder2.AddAttribute(75, "class", "cena-od");
				__builder2.AddContent(76, RawLabelString("od", "front"));
				__builder2.AddContent(77, "\u00A0");
				__builder2.CloseElement();
                }
                 
				// The price is taken in the front currency with no variant selected, then
				// formatted for display.
				__builder2.AddContent(78, frontCurrencyService.FormatFrontPrice(currency, productService.GetPrice(product, null, currency.Currency)));
				__builder2.CloseElement();
				__builder2.AddMarkupContent(79, "\r\n            ");
				__builder2.OpenElement(80, "a");
				// The DETAIL link is rendered whether or not Config.HasDetail is set.
				__builder2.AddAttribute(81, "href", GetDetailUrl(obj, site));
				__builder2.AddAttribute(82, "class", "buy-btn fx");
				__builder2.AddContent(83, RawLabelString("DETAIL", "front"));
				__builder2.CloseElement();
				__builder2.AddMarkupContent(84, "\r\n            <div class=\"cl\"></div>");
				__builder2.CloseElement();
				__builder2.AddMarkupContent(85, "\r\n        <div class=\"cl\"></div>");
				__builder2.CloseElement();
				__builder2.AddMarkupContent(86, "\r\n");
            };
            }
    }
}
