/*
 * Extends the shop's basket service for this site. Each basket fetched through GetBasketAsync gets
 * the current request's site name and is then updated, and that site name later picks the language
 * of item titles. Item titles are built once from the translated variant and product titles and
 * stored on the item. Prices come from ProductService unless the item has a special price.
 */
using Develope.Shop.Configs;
using Develope.Shop.Models;
using Develope.Shop.Services;
using Develope.Web.EventBus;
using Develope.Web.Helpers;
using Develope.Web.Services;
using GarraRex.Models.Contents;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;

namespace GarraRex.Services
{
    public class CustomBasketService : BasketService
    {
        private ProductService productService;
        private FrontCurrencyService frontCurrencyService;
        private IStateManager stateManager;
        /// <summary>
        /// Holds the request info from the latest GetBasketAsync call. When the state manager
        /// returns none, the basket's SiteName becomes null.
        /// </summary>
        private FrontRequestInfo requestState;

        public CustomBasketService(IScopedEventBus eventAggregator, IStateManager stateManager, FrontCurrencyService frontCurrencyService, IOptions<ShopOptions> options, ProductService productService) : base(eventAggregator, stateManager, frontCurrencyService, options)
        {
            this.productService = productService;
            this.frontCurrencyService = frontCurrencyService;
            this.stateManager = stateManager;
            // With this on, a variant title replaces the product title in GetItemFullTitle instead
            // of being added in parentheses.
            VariantTitleIsFullTitle = true;
        }

        public async override Task<Basket?> GetBasketAsync(string? moduleKey = null, bool createNewIfNotExist = true)
        {
            var basket = await base.GetBasketAsync(moduleKey, createNewIfNotExist);
            if (basket != null)
            {
                // The site name is set before UpdateBasketAsync runs. GetItemFullTitle reads its
                // title language from this same Basket.SiteName.
                requestState = stateManager.GetRequestState();
                basket.SiteName = requestState?.SiteName;
                await UpdateBasketAsync(basket);
            }
            return basket;
        }

        public async override Task<BasketItem> AddToBasketAsync(Basket basket, string productUUID, decimal count, string variantUUID = "", string variant = "")
        {
            return await base.AddToBasketAsync(basket, productUUID, count, variantUUID, variant);
        }

        public override string GetItemFullTitle(BasketItem item)
        {
            var lang = ProjectHelper.GetLang(item.Basket?.SiteName);
            // A stored non-empty title is returned as is, so once a title is set it is not
            // translated again for another language.
            if (!String.IsNullOrEmpty(item.Title))
                return item.Title;
            string info = "";
            if (item.ProductVariant != null)
                info += item.ProductVariant.GetTranslated(it => it.Title, lang);
            if (!string.IsNullOrEmpty(item.Variant))
                info += (String.IsNullOrEmpty(info) ? "" : ", ") + item.Variant;
            var title = item.Product?.GetTranslated(it => it.Title, lang);
            // Example: variant title "Red" and Variant "XL" give info "Red, XL", which becomes the
            // whole title. With the flag off it would be "Shirt (Red, XL)", and with no info it is
            // just the product title.
            if (VariantTitleIsFullTitle && !string.IsNullOrEmpty(info))
                title = info;
            else
                title = String.IsNullOrEmpty(info) ? title : String.Format("{0} ({1})", title, info);
            item.Title = title;
            return title;
        }


     

        public override decimal GetItemPrice(BasketItem item, bool withVat = false)
        {
            if(item.Product is null)
                return base.GetItemPrice(item, withVat);

            // A special price skips ProductService and is turned into a net or gross figure using
            // the item's own VAT rate.
            if (item.SpecialItemPrice != null)
                return getPrice((decimal)item.SpecialItemPrice, withVat, item.VatRate);

            // The casts expect the project's own product and variant types and throw
            // InvalidCastException for any other Product type. The price is given in the basket's
            // currency.
            return productService.GetPrice((GarraRex.Models.Contents.Product)item.Product, (GarraRex.Models.Contents.ProductVariant?)item.ProductVariant, item.Basket.Currency.Currency, withVat);
        }   
    }
}
