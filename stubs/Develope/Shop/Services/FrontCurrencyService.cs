// Stand-in for the Develope shop framework: the front currency service (the site's currency, conversion from the default currency, price formatting).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Develope.Shop.Configs;
using Develope.Shop.Models;
using Develope.Web.Services;

namespace Develope.Shop.Services
{
    /// <summary>
    /// Every amount the shop keeps (catalogue, basket, order) is in the default currency (the first of
    /// ShopConfig base:eshop, CZK); the front shows it converted to the site's currency (amount / Rate).
    /// </summary>
    public class FrontCurrencyService
    {
        protected readonly IStateManager stateManager;
        protected readonly FrontRequestInfoService frontRequestInfoService;

        public FrontCurrencyService(IStateManager stateManager, FrontRequestInfoService frontRequestInfoService)
        {
            this.stateManager = stateManager;
            this.frontRequestInfoService = frontRequestInfoService;
        }

        public static readonly FrontCurrency CZK = new() { Currency = "CZK", Symbol = "Kč", Rate = 1, Decimals = 0, IsDefault = true };

        public virtual IReadOnlyList<FrontCurrency> GetCurrencies()
            => new ShopConfig { SiteName = "base", ModuleKey = "eshop" }.AsActual()?.Currencies ?? new List<FrontCurrency>();

        public virtual FrontCurrency DefaultCurrency
        {
            get
            {
                var all = GetCurrencies();
                return all.FirstOrDefault(it => it.IsDefault) ?? all.FirstOrDefault() ?? CZK;
            }
        }

        public virtual FrontCurrency GetCurrency(string currency)
        {
            if (string.IsNullOrEmpty(currency)) return DefaultCurrency;
            var def = DefaultCurrency;
            if (string.Equals(def.Currency, currency, StringComparison.OrdinalIgnoreCase)) return def;
            return GetCurrencies().FirstOrDefault(it => string.Equals(it.Currency, currency, StringComparison.OrdinalIgnoreCase))
                ?? new FrontCurrency { Currency = currency, Symbol = currency, Rate = 1, Decimals = 2 };
        }

        /// <summary>The currency prices are shown in on the site.</summary>
        public virtual Task<FrontCurrency> GetFrontCurrency(string siteName) => Task.FromResult(DefaultCurrency);

        /// <summary>An amount in the default currency converted to the currency, rounded to its decimals.</summary>
        public virtual decimal Convert(decimal price, FrontCurrency currency)
        {
            if (currency == null || currency.Rate == 0 || currency.Rate == 1) return price;
            return Math.Round(price / currency.Rate, currency.Decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>An amount in the default currency shown in the currency.</summary>
        public virtual string FormatFrontPrice(FrontCurrency currency, decimal price, bool inclSymbol = true)
        {
            currency ??= DefaultCurrency;
            return Develope.Ecommerce.PriceFormat.Format(Convert(price, currency), currency, inclSymbol);
        }

        /// <summary>An amount in the default currency shown in the site's currency.</summary>
        public virtual async Task<string> FormatFrontPrice(decimal price, bool inclSymbol, string siteName)
            => FormatFrontPrice(await GetFrontCurrency(siteName ?? "base"), price, inclSymbol);

        /// <summary>An amount in the default currency shown in the named currency.</summary>
        public virtual string FormatFrontPrice(decimal price, string currency, string siteName, bool inclSymbol = true, bool inclVat = true)
            => FormatFrontPrice(GetCurrency(currency), price, inclSymbol);
    }
}

namespace Develope.Ecommerce
{
    /// <summary>Number formatting of prices.</summary>
    public static class PriceFormat
    {
        public static string Format(decimal amount, Develope.Shop.Models.FrontCurrency currency, bool inclSymbol)
        {
            System.Globalization.CultureInfo culture;
            try { culture = System.Globalization.CultureInfo.GetCultureInfo(currency.Culture ?? "cs-CZ"); }
            catch (System.Globalization.CultureNotFoundException) { culture = System.Globalization.CultureInfo.InvariantCulture; }
            var number = amount.ToString("N" + Math.Max(0, currency.Decimals), culture);
            return inclSymbol ? string.Format(currency.Format ?? "{0} {1}", number, currency.Symbol ?? currency.Currency).Trim() : number;
        }
    }
}
