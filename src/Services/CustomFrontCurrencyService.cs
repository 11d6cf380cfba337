/*
 * Sets the currency each site uses: the "base" site keeps the default currency and every other
 * site gets EUR. The EUR currency is loaded once from the base eshop configuration when the type
 * is first used.
 */
using Develope.Helpers;
using Develope.Shop.Configs;
using Develope.Shop.Models;
using Develope.Shop.Services;
using Develope.Web.Services;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GarraRex.Services
{
    public class CustomFrontCurrencyService : FrontCurrencyService
    {
        public static FrontCurrency EURCurrency;

        static CustomFrontCurrencyService()
        {
            var shopConfig = new ShopConfig() { SiteName = "base", ModuleKey = "eshop" }.AsActual();
            var eur = shopConfig?.Currencies?.FirstOrDefault(it => it.Currency == "EUR");
            // If the configuration has no EUR currency, the static constructor throws, and every
            // later use of the type fails with TypeInitializationException.
            if (eur == null) throw new Exception("Měna EUR nebyla nalezena.");
            EURCurrency = eur;
        }

        public CustomFrontCurrencyService(IStateManager stateManager, FrontRequestInfoService frontRequestInfoService) : base(stateManager, frontRequestInfoService)
        {
        }

        public override Task<FrontCurrency?> GetFrontCurrency(string siteName)
        {
            // The comparison ignores case: "BASE" gets DefaultCurrency, while "base~en" gets EUR.
            return Task.FromResult(siteName.ToLower() == "base" ? DefaultCurrency : EURCurrency);
        }
    }
}
