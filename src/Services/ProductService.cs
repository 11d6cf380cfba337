/*
 * Works out stock state, stock labels, prices, discounts, badges and product links for products
 * and their variants. The stock check looks at the variant's amount, the product's amount and any
 * variant's amount before it falls back to the availability code, and the label and class methods
 * build on that same check. Prices come from dealer price lists loaded on demand or, for other
 * customers, from a dated action price list, then fall back to the list price and get GetRabat's
 * retail discount. The logged user, read through the membership service, sets the dealer level,
 * and GetRabat also reads the static ReleaseConfig.CurrentSystem, which must be set before a
 * non-dealer user is priced.
 */
#pragma warning disable

using Develope;
using Develope.Contents;
using Develope.Contents.CMS;
using Develope.Helpers;
using GarraRex.Models;
using GarraRex.Models.Contents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.Json;
#nullable enable

namespace GarraRex.Services;

    public class ProductService
    {
        public const string ActionNews = "novinky";
        public const string ActionAction = "akce";
        public const string ActionSale = "vyprodej";
        public const string ActionInPrepare = "priprava";
        /// <summary>
        /// Known ProductAction keys mapped to the badge labels GetSticks yields; any value not
        /// listed here gets no badge.
        /// </summary>
        public static Dictionary<string, string> Actions = new()
        {
            {ActionNews, "Novinka"},
            {ActionAction, "Akce"},
            {ActionSale, "Výprodej"},
            {ActionInPrepare, "Připravuje se"}
        };

        private CustomMembershipService membershipService;

        public ProductService(CustomMembershipService membershipService)
        {
            this.membershipService = membershipService;
        }

        /// <summary>
        /// Returns true as soon as any stock is counted, in this order: the variant's amount, the
        /// product's amount, then any variant of the product. For example, a variant amount of 0
        /// with a product amount of 3 is in stock. Only when there is no stock anywhere does the
        /// availability code decide.
        /// </summary>
        public bool IsInStock(Product? product, ProductVariant? variant)
        {
            if (variant?.Amount > 0)
                return true;

            if (product?.Amount > 0)
                return true;

            if (product?.Variants?.Any(it => it.Amount > 0) == true)
                return true;

            // Uses the variant's availability when it has one, else the product's; a missing value
            // becomes the enum's default.
            AvailabilityEnum availability = (AvailabilityEnum)(variant?.Availability ?? product.Availability).GetValueOrDefault();
            
            return availability == AvailabilityEnum.Instock;
        }

        /// <summary>
        /// Gives "instock" when IsInStock holds, otherwise "stock-" plus the lowercased
        /// availability name, so SoldOut gives "stock-soldout".
        /// </summary>
        public string StockClass(Product? product, ProductVariant? variant)
        {
            if (IsInStock(product, variant))
                return "instock";

            AvailabilityEnum availability = (AvailabilityEnum)(variant?.Availability ?? product.Availability).GetValueOrDefault();
            return $"stock-{availability.ToString().ToLower()}";
        }

        /// <summary>
        /// Builds the visible stock text and passes each Czech text through the site's labels, so
        /// it can differ per site.
        /// </summary>
        public string IsInStockText(Product? product, ProductVariant? variant, string siteName, bool forDetail = false)
        {
            string? str = null;
            var site = new Develope.Sites.Site(siteName).AsActual();

            if (IsInStock(product, variant))
            {
                if (forDetail)
                {
                    // The count comes from the variant when one is given, else the product, else
                    // 0. A count of 7 gives the over-5 label and 3 gives the formatted "3 ks"
                    // label, while 0 (in stock only through another variant or through
                    // availability) falls through to the plain label below.
                    var amount = variant?.Amount ?? product?.Amount ?? 0;
                    if (amount > 5)
                        str = ProjectHelper.RawLabelString(site, "SKLADEM více než 5 ks").ToString();
                    else if (amount > 0)
                        str = string.Format(ProjectHelper.RawLabelString(site, "SKLADEM {0:N0} ks").ToString(), amount);
                }
                
                str ??= ProjectHelper.RawLabelString(site, "SKLADEM").ToString();
            }
            else
            {
                AvailabilityEnum availability = (AvailabilityEnum)(variant?.Availability ?? product.Availability).GetValueOrDefault();
                
                // Instock never reaches this switch, because IsInStock already returned true for
                // it; any code not listed falls back to the in-stock text.
                str = availability switch
                {
                    AvailabilityEnum.PreOrder => "předobjednávka",
                    AvailabilityEnum.InPreparation => "není skladem",
                    AvailabilityEnum.SoldOut => "u výrobce momentálně vyprodáno",
                    AvailabilityEnum.OutOfStore => "není skladem",
                    AvailabilityEnum.UponRequest => "na dotaz",
                    _ => "SKLADEM"
                };

                str = ProjectHelper.RawLabelString(site, str).ToString();
            }

            return str;
        }

        /// <summary>
        /// Finds the price-list row for a dealer level. A value of -1 means the logged user's
        /// level, no user counts as 0, and level 0 gets no row. A null variant matches only rows
        /// whose VariantUUID is null.
        /// </summary>
        public PriceList? GetPrice(Product product, ProductVariant? variant, int dealer = -1)
        {
            if (dealer == -1)
            {
                var user = (CustomMembershipUser?)membershipService.GetLoggedUser();
                dealer = user?.Dealer ?? 0;
            }

            if (dealer == 0)
                return null;

            // Prices are loaded only when the collection is null or empty. A detached product gets
            // a fresh query result assigned, and a tracked one has its navigation loaded in place.
            if (product.Prices is not {Count:>0})
            {
                using var ctx = RepositoryDbContext.Create(product.Repository);
                var entry = ctx.Entry(product);

                if (entry.State == EntityState.Detached)
                    product.Prices = ctx.Set<PriceList>().Where(it => it.ProductUUID == product.UUID).ToList();
                else
                    entry.Collection(it => it.Prices).Load();
            }
            
            return product.Prices.FirstOrDefault(it=>it.Dealer == dealer && it.VariantUUID == variant?.UUID);
        }

        public decimal GetPrice(Product product, ProductVariant? variant, string? currency = null, bool withVat = true)
        {
            decimal _getPrice(Product product, ProductVariant? variant, bool withVat, CustomMembershipUser? user)
            {
                // Dealers 1–4 use their own price list and need both the net and the gross value
                // there. Everyone else gets the action price list, which counts only when both of
                // its dates are set.
                if ((user?.Dealer ?? 0) > 0 && (user?.Dealer ?? 0) < 5)
                {
                    PriceList? prices = GetPrice(product, variant, user!.Dealer);
                    if (prices != null && prices.PriceWithVat.HasValue && prices.Price.HasValue)
                        return !withVat ? prices.Price.Value : prices.PriceWithVat.Value;
                }
                else
                {
                    PriceList? action = GetPrice(product, variant, PriceList.DealerActionMo);
                    if (action != null)
                        if (action.ActionFrom.HasValue == true && action.ActionTo.HasValue == true)
                        {
                            var now = DateTime.Now;
                            // AddDays(1) keeps the action valid through its end day: an ActionTo
                            // of midnight on the 10th lasts until midnight on the 11th.
                            if (action.ActionFrom.Value <= now && action.ActionTo.Value.AddDays(1) >= now)
                                return !withVat ? action.Price!.Value : action.PriceWithVat!.Value;
                        }
                }

                // With no usable list price, the variant's price wins over the product's, and a
                // missing product price becomes 0.
                if (withVat)
                    return variant?.PriceWithVat ?? product.PriceWithVat.GetValueOrDefault();
                else
                    return variant?.Price ?? product.Price.GetValueOrDefault();
            }

            var user = (CustomMembershipUser?)membershipService.GetLoggedUser();
            decimal rabat = GetRabat(user, currency);
            var price = _getPrice(product, variant, withVat, user);

            // Math.Round rounds to whole units with ties to even: 1030 at 5 % gives 978.5, which
            // rounds to 978.
            if (rabat == 0)
                return price;
            else
                return Math.Round(price * (1 - rabat));
        }

        /// <summary>
        /// Yields badge key and label pairs lazily, so the checks run only as the caller
        /// enumerates. The free-shipping test uses the logged user's discounted gross price, so the
        /// badge can differ from user to user.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetSticks(Develope.Sites.Site site, Product product,
            ProductVariant? variant = null, bool detail = true)
        {
            // cena nad 2.500
            if (GetPrice(product, variant, "CZK", true) > 2500M && site.Name == "base")
                yield return new("doprava-zdarma", "Doprava zdarma");

            if (detail)
                // obsahuje video?
                if (product.Documents.Any(it => string.IsNullOrWhiteSpace(it.FileName))) // je-li FileName == null pak je to odkaz
                    yield return new("video", "Video");

            // The action may be stored with surrounding '|' characters (see GetSpecialTrees).
            var action = product.ProductAction?.Trim('|') ?? "";
            // Only an exact key match adds a badge, so an empty or unknown action value yields
            // none.
            if (Actions.ContainsKey(action))
            { // novinky, akce, vyprodej
                yield return Actions.First(it => it.Key == action);
            }
        }

        /// <summary>
        /// Lists the distinct non-empty action values with the '|' characters stripped; ToList runs
        /// the query before the context is disposed. Values that differ only by those characters,
        /// such as "akce" and "|akce|", appear twice.
        /// </summary>
        public IEnumerable<string> GetSpecialTrees()
        {
            using (var ctx = RepositoryDbContext.Create())
            {
                return ctx.GetQuery(
                            "select ProductAction, count(uuid) from [base.Product] where isnull(ProductAction,'') <> '' group by ProductAction",
                            (DbDataReader r) => new { Action = r.GetString(0).Trim('|'), Count = r.GetInt32(1) })
                        .Where(it => it.Count > 0).Select(it => it.Action).ToList();
            }
        }

        public IQueryable<Product> ActionFilter(RepositoryDbContext ctx, IQueryable<Product> query,
            string? ActionFilter)
        {
            return this.filterAction(ctx, query, ActionFilter);
        }

        /// <summary>
        /// An action such as "akce" matches only "akce" or "|akce|", never a longer value that
        /// merely contains it.
        /// </summary>
        private IQueryable<Product> filterAction(RepositoryDbContext ctx, IQueryable<Product> query, string? action)
        {
            // Compares the whole ProductAction value, bare or within the '|' characters it may be
            // stored with, so a null argument selects products with no action.
            return query.Where(it => it.ProductAction == action || it.ProductAction == "|" + action + "|");
        }

        /// <summary>
        /// Returns empty markup for an empty id or an unknown product, else the URL built by the
        /// "katalog" module config for that site. The product is always read from the default
        /// repository, whatever the site.
        /// </summary>
        public MarkupString GetProductUrl(string productId, string? siteName = "base")
        {
            if (string.IsNullOrEmpty(productId))
                return (MarkupString)"";
            var site = new Develope.Sites.Site(siteName).AsActual();

            using (var ctx = RepositoryDbContext.Create())
            {
                var product = ctx.Set<Product>().FirstOrDefault(it => it.UUID == productId);
                if (product == null)
                    return (MarkupString)"";

                return new Develope.Shop.Configs.ProductConfig() {SiteName = siteName, ModuleKey = "katalog"}
                            .AsActual()
                            .GetUrl(product, site);
            }
        }

        /// <summary>
        /// Retail discount as a fraction: 5 % for logged-in ordinary customers, none for anonymous
        /// users, dealers 1–4 or the Vlackovna system.
        /// </summary>
        public decimal GetRabat(CustomMembershipUser? user, string? currency)
        {
            // A null user returns 0 before the system check, so anonymous pricing works even when
            // CurrentSystem is unset.
            if (user == null || ((user?.Dealer ?? 0) > 0 && (user?.Dealer ?? 0) < 5))
                return 0;

            // Reads CurrentSystem.Value, so reaching this line with the static field unset throws
            // InvalidOperationException.
            if (ReleaseConfig.CurrentSystem.Value == AbfSystem.Vlackovna)
                return 0m;

            return 0.05M;
        }
    }
