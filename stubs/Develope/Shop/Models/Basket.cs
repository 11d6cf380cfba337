// Stand-in for the Develope shop framework: the visitor's basket, its lines, the models the basket templates get, and a front currency.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Develope.Shop.Models
{
    /// <summary>A currency the front shows prices in: the rate says how many CZK one unit costs.</summary>
    public class FrontCurrency
    {
        public string Currency { get; set; }
        public string Symbol { get; set; }
        public decimal Rate { get; set; } = 1;
        public int Decimals { get; set; }
        /// <summary>Format of the number with the symbol, {0} the number and {1} the symbol.</summary>
        public string Format { get; set; } = "{0} {1}";
        public string Culture { get; set; } = "cs-CZ";
        public bool IsDefault { get; set; }

        public FrontCurrency Clone() => (FrontCurrency)MemberwiseClone();
    }

    public class Basket
    {
        public string Id { get; set; }
        public string ModuleKey { get; set; }
        public string SiteName { get; set; }
        public FrontCurrency Currency { get; set; }
        public List<BasketItem> Items { get; set; } = new();

        /// <summary>Totals, computed by the basket service on each update.</summary>
        public decimal Price { get; set; }
        public decimal PriceWithVat { get; set; }

        [JsonIgnore]
        public decimal Count => Items.Sum(it => it.Count);
    }

    public class BasketItem
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string ProductUUID { get; set; }
        public string ProductVariantUUID { get; set; }
        /// <summary>A free-text variant (e.g. a size), part of the line's identity.</summary>
        public string Variant { get; set; }
        public decimal Count { get; set; }
        public string Title { get; set; }
        public string Code { get; set; }
        public decimal? VatRate { get; set; }
        /// <summary>A fixed unit price (without VAT) replacing the catalogue one.</summary>
        public decimal? SpecialItemPrice { get; set; }

        /// <summary>Unit and line prices in the basket's currency, computed by the basket service.</summary>
        public decimal ItemPrice { get; set; }
        public decimal ItemPriceWithVat { get; set; }
        public decimal Price { get; set; }
        public decimal PriceWithVat { get; set; }

        [JsonIgnore]
        public Basket Basket { get; set; }
        [JsonIgnore]
        public Product Product { get; set; }
        [JsonIgnore]
        public ProductVariant ProductVariant { get; set; }
    }

    /// <summary>What the basket component and its template render.</summary>
    public class BasketModel : Develope.Web.Models.IComponentModel
    {
        public Basket Basket { get; set; }
        public Develope.Shop.Configs.BasketConfig Config { get; set; }
        public Develope.Shop.Configs.ProductConfig ProductConfig { get; set; }
        public Develope.Sites.Site Site { get; set; }
    }

    public class BasketItemModel
    {
        public BasketItemModel(BasketModel basketModel, BasketItem basketItem)
        {
            BasketModel = basketModel;
            BasketItem = basketItem;
        }

        public BasketModel BasketModel { get; }
        public BasketItem BasketItem { get; }
    }
}
