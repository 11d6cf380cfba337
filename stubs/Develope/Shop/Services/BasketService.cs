// Stand-in for the Develope shop framework: the basket service (one basket per visitor and module, kept across requests, priced in the default currency).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Develope.Contents;
using Develope.Shop.Configs;
using Develope.Shop.EventBus;
using Develope.Shop.Models;
using Develope.Web.EventBus;
using Develope.Web.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Develope.Shop.Services
{
    public class BasketService : Develope.Shop.Services.Interfaces.IBasketService
    {
        public const string VisitorCookie = "Develope.Shop.Visitor";

        protected readonly IScopedEventBus eventBus;
        protected readonly IStateManager stateManager;
        protected readonly FrontCurrencyService frontCurrencyService;
        protected readonly ShopOptions options;
        private string visitorId;

        public BasketService(IScopedEventBus eventBus, IStateManager stateManager, FrontCurrencyService frontCurrencyService, IOptions<ShopOptions> options)
        {
            this.eventBus = eventBus;
            this.stateManager = stateManager;
            this.frontCurrencyService = frontCurrencyService;
            this.options = options?.Value ?? new ShopOptions();
        }

        /// <summary>With a variant, the line's title is the variant's alone.</summary>
        public bool VariantTitleIsFullTitle { get; set; }

        /// <summary>The visitor's id, kept in a cookie (and in this scoped service, for the rest of the circuit).</summary>
        public virtual async Task<string> GetVisitorIdAsync()
        {
            if (!string.IsNullOrEmpty(visitorId)) return visitorId;
            string id = null;
            try { id = await stateManager.GetCookieAsync<string>(VisitorCookie, null); } catch (Exception) { }
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString("N");
                try { await stateManager.SetCookieAsync<string>(VisitorCookie, id); } catch (Exception) { }
            }
            return visitorId = id;
        }

        protected static string basketKey(string moduleKey) => "basket-" + moduleKey;

        public virtual async Task<Basket> GetBasketAsync(string moduleKey = null, bool createNewIfNotExist = true)
        {
            moduleKey ??= options.DefaultModuleKey;
            var visitor = await GetVisitorIdAsync();
            var basket = ShopStateStore.Get<Basket>(visitor, basketKey(moduleKey));
            if (basket == null)
            {
                if (!createNewIfNotExist) return null;
                basket = new Basket { Id = visitor, ModuleKey = moduleKey, SiteName = options.DefaultSiteName };
            }
            foreach (var item in basket.Items) item.Basket = basket;
            await loadContents(basket);
            return basket;
        }

        /// <summary>Loads each line's product and variant (lines whose product is gone are dropped).</summary>
        protected virtual Task loadContents(Basket basket)
        {
            var ids = basket.Items.Select(it => it.ProductUUID).Distinct().ToList();
            var variantIds = basket.Items.Where(it => !string.IsNullOrEmpty(it.ProductVariantUUID)).Select(it => it.ProductVariantUUID).Distinct().ToList();
            if (ids.Count == 0) return Task.CompletedTask;
            using var ctx = RepositoryDbContext.Create(options.RepositoryName);
            var products = ctx.Set<Product>().AsNoTracking().Include(it => it.Variants).Where(it => ids.Contains(it.UUID)).ToList();
            var variants = ctx.Set<ProductVariant>().AsNoTracking().Where(it => variantIds.Contains(it.UUID)).ToList();
            foreach (var item in basket.Items)
            {
                item.Product = products.FirstOrDefault(it => it.UUID == item.ProductUUID);
                item.ProductVariant = variants.FirstOrDefault(it => it.UUID == item.ProductVariantUUID);
            }
            basket.Items.RemoveAll(it => it.Product == null);
            return Task.CompletedTask;
        }

        public virtual async Task<BasketItem> AddToBasketAsync(Basket basket, string productUUID, decimal count, string variantUUID = "", string variant = "")
        {
            variantUUID = string.IsNullOrEmpty(variantUUID) ? null : variantUUID;
            variant = string.IsNullOrEmpty(variant) ? null : variant;
            if (count <= 0) count = 1;
            var item = basket.Items.FirstOrDefault(it => it.ProductUUID == productUUID && it.ProductVariantUUID == variantUUID && it.Variant == variant);
            if (item == null)
            {
                item = new BasketItem { ProductUUID = productUUID, ProductVariantUUID = variantUUID, Variant = variant, Basket = basket };
                basket.Items.Add(item);
                await loadContents(basket);
                if (item.Product == null) throw new InvalidOperationException($"Product '{productUUID}' not found.");
            }
            item.Count += count;
            await UpdateBasketAsync(basket);
            await publish(new BasketItemAddedEvent { Basket = basket, Item = item, Product = item.Product, ProductVariant = item.ProductVariant, Amount = count });
            return item;
        }

        /// <summary>Sets the line's count (0 or less removes it).</summary>
        public virtual async Task ChangeCountAsync(Basket basket, BasketItem item, decimal count)
        {
            var line = find(basket, item);
            if (line == null) return;
            if (count <= 0) basket.Items.Remove(line);
            else line.Count = count;
            await UpdateBasketAsync(basket);
        }

        public virtual async Task RemoveItemAsync(Basket basket, BasketItem item)
        {
            var line = find(basket, item);
            if (line != null) basket.Items.Remove(line);
            await UpdateBasketAsync(basket);
        }

        public virtual async Task ClearBasketAsync(Basket basket)
        {
            basket.Items.Clear();
            await UpdateBasketAsync(basket);
        }

        private static BasketItem find(Basket basket, BasketItem item)
            => item == null ? null : basket.Items.FirstOrDefault(it => it == item || it.Id == item.Id);

        /// <summary>Sets the basket's currency, prices every line and the totals, stores the basket and tells the listeners.</summary>
        public virtual async Task UpdateBasketAsync(Basket basket)
        {
            basket.Currency = await frontCurrencyService.GetFrontCurrency(basket.SiteName ?? options.DefaultSiteName) ?? frontCurrencyService.DefaultCurrency;
            foreach (var item in basket.Items)
            {
                item.Basket = basket;
                item.VatRate ??= item.Product?.VatRate;
                item.Code = item.ProductVariant?.Code ?? item.Product?.Code;
                item.ItemPrice = GetItemPrice(item, false);
                item.ItemPriceWithVat = GetItemPrice(item, true);
                item.Price = item.ItemPrice * item.Count;
                item.PriceWithVat = item.ItemPriceWithVat * item.Count;
            }
            basket.Price = basket.Items.Sum(it => it.Price);
            basket.PriceWithVat = basket.Items.Sum(it => it.PriceWithVat);
            ShopStateStore.Set(basket.Id ?? await GetVisitorIdAsync(), basketKey(basket.ModuleKey ?? options.DefaultModuleKey), basket);
            await publish(new BasketChangedEvent(basket));
        }

        public virtual string GetItemFullTitle(BasketItem item)
        {
            if (!string.IsNullOrEmpty(item.Title)) return item.Title;
            var info = item.ProductVariant?.Title ?? "";
            if (!string.IsNullOrEmpty(item.Variant)) info += (info.Length == 0 ? "" : ", ") + item.Variant;
            var title = item.Product?.Title;
            title = string.IsNullOrEmpty(info) ? title : VariantTitleIsFullTitle ? info : $"{title} ({info})";
            item.Title = title;
            return title;
        }

        /// <summary>The unit price in the default currency: the special price, else the variant's, else the product's.</summary>
        public virtual decimal GetItemPrice(BasketItem item, bool withVat = false)
        {
            if (item.SpecialItemPrice != null) return getPrice(item.SpecialItemPrice.Value, withVat, item.VatRate);
            if (withVat)
                return item.ProductVariant?.PriceWithVat ?? item.Product?.PriceWithVat ?? getPrice(item.ProductVariant?.Price ?? item.Product?.Price ?? 0, true, item.VatRate);
            return item.ProductVariant?.Price ?? item.Product?.Price ?? 0;
        }

        /// <summary>A price without VAT, with the VAT added when asked (rate as a fraction).</summary>
        protected decimal getPrice(decimal price, bool withVat, decimal? vatRate)
            => withVat ? Develope.Products.Vat.Add(price, vatRate) : price;

        protected async Task publish<T>(T e)
        {
            if (eventBus != null) await eventBus.PublishAsync(e);
        }
    }
}

namespace Develope.Shop.Services.Interfaces
{
    public interface IBasketService
    {
        Task<Develope.Shop.Models.Basket> GetBasketAsync(string moduleKey = null, bool createNewIfNotExist = true);
        Task UpdateBasketAsync(Develope.Shop.Models.Basket basket);
    }
}

namespace Develope.Products
{
    public static class Vat
    {
        /// <summary>The price with the VAT (rate as a fraction, 0.21) added, to hundredths.</summary>
        public static decimal Add(decimal price, decimal? rate) => System.Math.Round(price * (1 + (rate ?? 0)), 2);
    }
}
