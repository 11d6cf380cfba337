/*
 * Extends the shop's base order service with site-specific behaviour on top of the inherited
 * workflow. It supplies default order config, copies the checkout address into the member's stored
 * address, and calls the export service when an order is created or moved to certain states.
 * GetOrderModel and getSessionKey both pin the lookup to the "base" site, so every language site
 * shares one order model. The caller's SiteName is then written back onto the model, and
 * SaveNewOrder uses it to add a language prefix to the redirect URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Develope.Shop.Models;
using Microsoft.Extensions.Options;
using Develope.Shop.Configs;
using Develope.Shop.Services;
using Develope.Web.Services;
using Develope.Web.EventBus;
using Develope.Membership.Services;
using Develope.BlazorAdmin.ViewModels.MemberBlazorPortal;
using GarraRex.Models;
using Develope.WebModules;
using Develope.Web.Mapping;
using Develope.Contents;
using GarraRex.Models.Contents;
using System.Net.Http.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using Develope.Membership.Models;
using static System.Net.Mime.MediaTypeNames;
using System.Security.Policy;
using System.Web;
using NUglify.Helpers;
using System.Transactions;
using Develope.Membership.Services.ApiClient;
using Microsoft.EntityFrameworkCore;

namespace GarraRex.Services
{
    public class OrderService : Develope.Shop.Services.OrderService
    {
        public const string OrderState_New = "Nová";
        public const string OrderState_Open = "Otevřená";
        public const string OrderState_Confirmed = "Potvrzená";
        public const string OrderState_Storno = "Stornovaná";
        public const string OrderState_Completed = "Uzavřená";

        public const string OrderState_Abf = "ABF export";

        public const string OrderState_Paid = "Zaplacená";

        public const string OrderState_NotPaid = "Platba zrušena";


        MembershipService membershipService;
        ExportService exportService;
        public OrderService(
            IStateManager stateManager,
            BasketService basketService, IOptions<ShopOptions> opts,
            FrontCurrencyService frontCurrencyService,
            MessageService messageService,
            ShopService shopService,
            IScopedEventBus eventAggregator,
            MembershipService membershipService,
            ExportService exportService
            ) : base(stateManager, basketService, opts, frontCurrencyService, messageService, shopService, eventAggregator)
        {
            this.membershipService = membershipService;
            this.exportService = exportService;
        }

        /// <summary>
        /// Maps four numeric indexes to state names. New, ABF export, paid and payment-cancelled
        /// are not in this map.
        /// </summary>
        public static Dictionary<int, string> OrderStates = new Dictionary<int, string> { {0, OrderState_Open }, 
            { 1, OrderState_Confirmed}, 
            {2, OrderState_Storno }, 
            { 3, OrderState_Completed } };

        public override Develope.Shop.Configs.OrderConfig GetConfig(string siteName, string moduleKey)
        {
            // Reads the stored config for this site and module. If none exists, base.GetConfig is
            // called, its return value is discarded, and the lookup is repeated.
            var config = new GarraRex.Models.OrderConfig() { SiteName = siteName, ModuleKey = moduleKey }.AsActual();
            if (config is null)
            {
                base.GetConfig(siteName, moduleKey);
                config = new GarraRex.Models.OrderConfig() { SiteName = siteName, ModuleKey = moduleKey }.AsActual();
            }
            // With no countries configured, a single Czech entry is created that allows only
            // personal pickup at price 0. It is saved so later reads find the same default.
            if (config.Countries == null)
            {
                config.Countries = new List<GarraRex.Models.OrderCountry>() {new GarraRex.Models.OrderCountry() {CountryCode = "CZ", CountryName = "Česká republika", CountryNameEn = "Czechia", CountryNameDe = "Tschechien",
            Deliveries = new List<OrderDelivery>() {new OrderDelivery() { Id = (int)Deliveries.Osobni_odber, Price = 0, Allowed = true } } } };
                config.Save();
            }
            return config;
        }

        public override async Task<Order> SaveNewOrder(IOrderModel model, Action<NewOrderOptions> optionsConfigure = null)
        {
            var order = await base.SaveNewOrder(model, optionsConfigure);


            // The user is null when the model has no member UUID. Otherwise the result from the
            // membership service is cast to the site's user type.
            var user = (CustomMembershipUser)(string.IsNullOrEmpty(model.MemberUUID) ? null : membershipService.GetUser(model.MemberUUID));

            Address address = null;
            // Runs only when an address exists and is not already a dummy; a null address makes
            // the whole test false. This happens after base.SaveNewOrder has stored the order.
            if (!(model.Address?.IsDummy ?? true))
            {
                model.Address.UUID = null;
                model.Address.IsDummy = true;
            }

            if (!(model.DeliveryAddress?.IsDummy ?? true))
            {
                model.DeliveryAddress.UUID = null;
                model.DeliveryAddress.IsDummy = true;
            }

            if (user != null)
            {
                // Because of the null-conditional, this is true only when an address exists and
                // IsEmpty is false. A null address gives null, which becomes false.
                if (!model.Address?.IsEmpty ?? false)
                {
                    using (var db = RepositoryDbContext.Create("base"))
                    {
                        // Uses the member's first stored address. If there is none, a new one is
                        // built in the "base" repository under the users' address folder.
                        address = db.Set<Address>().Where(it => it.ParentUUID == model.MemberUUID).FirstOrDefault();
                        if (address is null)
                        {
                            address = new Address()
                            {
                                Repository = "base",
                                FolderName = "Membership~Users~Addresses",
                                ParentUUID = model.MemberUUID
                            };
                        }
                        // Uses overwrite mode: checkout values replace stored ones, but a null
                        // checkout field keeps the stored value.
                        UpdateAddress(model.Address, address, user, false);
                        db.Save(address, true);
                        db.SaveChanges();
                    }
                }
            }
            // Addresses are exported only when a member's address was loaded or created above. The
            // order itself is exported for guests too, with a null user.
            if(user != null && address != null)
            {
                exportService.ExportAddress(address, user);
            }
            exportService.ExportOrder(this, order, user);
            // Adds a language segment for the English and German sites. For example, "/thanks" on
            // "base~en" becomes "/en/thanks", and any other site keeps the URL unchanged.
            model.RedirectUrl = model.SiteName switch
            {
                "base~en" => "/en" + model.RedirectUrl,
                "base~de" => "/de" + model.RedirectUrl,
                _ => model.RedirectUrl
            };

            return order;
        }

        /// <summary>
        /// Does nothing when dst is null. In nullOnly mode, only fields that are null on dst are
        /// filled. Otherwise each non-null src field overwrites dst; for example, src City "Brno"
        /// replaces dst City "Praha", while a null src Phone keeps the dst Phone.
        /// </summary>
        public void UpdateAddress(Address src, Address dst, MembershipUser user, bool nullOnly = true)
        {
            if (dst is null)
            {
                return;
            }

            if (nullOnly)
            {
                dst.Company ??= src?.Company;
                dst.Street ??= src?.Street;
                dst.City ??= src?.City;
                dst.PostCode ??= src?.PostCode;
                dst.Country ??= src?.Country;
                dst.Phone ??= src?.Phone;

            }
            else
            {
                dst.Company = src?.Company ?? dst.Company;
                dst.Street = src?.Street ?? dst.Street;
                dst.City = src?.City ?? dst.City;
                dst.PostCode = src?.PostCode ?? dst.PostCode;
                dst.Country = src?.Country ?? dst.Country;
                dst.Phone = src?.Phone ?? dst.Phone;
            }

            if (user != null)
            {
                if (nullOnly)
                {
                    // Name fallbacks apply only when a user is given. In nullOnly mode, a null dst
                    // name takes the src name, then the user's first name.
                    dst.Name ??= src?.Name ?? user?.FirstName;
                    dst.Surname ??= src?.Surname ?? user?.Surname;
                }
                else
                {
                    // The order of preference is src, then the existing dst value, then the user
                    // profile. So the profile name is used only when both addresses lack one.
                    dst.Name = src?.Name ?? dst.Name ?? user?.FirstName;
                    dst.Surname = src?.Surname ?? dst.Surname ?? user?.Surname;
                }
            }
        }


        /// <summary>
        /// Reloads the order from its own repository with both addresses and the items with their
        /// products, so exports see the related data. Returns null if the UUID is not found.
        /// </summary>
        Order getOrderFromDB(Order order)
        {
            using (var db = RepositoryDbContext.Create(order.Repository))
            {
                return db.Set<Develope.Shop.Models.Order>()
                    .Include(it => it.Address)
                    .Include(it => it.DeliveryAddress)
                    .Include(it => it.Items)
                    .ThenInclude(it => it.Product)
                    .Where(it => it.UUID == order.UUID).FirstOrDefault();
            }
        }

        public override async Task ChangeOrderStateAsync(Order order, string orderState, bool sendMails = true)
        {
            // Setting the current state again returns at once, so there is no base call, no mails
            // and no repeated export.
            if (order.OrderState == orderState)
            {
                return;
            }
            await base.ChangeOrderStateAsync(order, orderState, sendMails);
            if (orderState == OrderState_Abf)
            {
                // The order is reloaded after the base state change so the export works on the
                // stored data with related entities included.
                order = getOrderFromDB(order);
                exportService.ExportOrder(this, order, (CustomMembershipUser)(string.IsNullOrEmpty(order.MemberUUID) ? null : membershipService.GetUser(order.MemberUUID)));
            }
            if (orderState == OrderState_Paid)
            {
                order = getOrderFromDB(order);
                exportService.OrderPayed(this, order);
            }
        }

        /// <summary>
        /// Always loads and stores the model as CustomOrderModel under the "base" site. The
        /// caller's initNewModel is wrapped through object casts, so T must be
        /// CustomOrderModel-compatible or the casts throw InvalidCastException.
        /// </summary>
        public override async Task<T> GetOrderModel<T>(string siteName, string moduleKey, bool createNewIfNotExist = true, Func<T, Task<T>> initNewModel = null)
        {
            var orderModel = await base.GetOrderModel<CustomOrderModel>("base", moduleKey, createNewIfNotExist,
                async (m) => initNewModel == null ? m : (CustomOrderModel)(object)await initNewModel((T)(object)m));
            if (orderModel != null)
            {
                orderModel.SiteName = siteName;
            }
            return (T)(object)orderModel;
        }

        public override Task StoreOrderModel<T>(T model)
        {
            // For company orders by a member, a blank IC or DIC is filled from the user's profile.
            // Values the customer entered are kept.
            if (model.UseCompanyInfo && !string.IsNullOrEmpty(model.MemberUUID))
            {    
                var user = (CustomMembershipUser)membershipService.GetUser(model.MemberUUID);
                model.IC = model.IC.IsNullOrWhiteSpace() ? user?.IC : model.IC;
                model.DIC = model.DIC.IsNullOrWhiteSpace() ? user?.DIC : model.DIC;
            }

            return base.StoreOrderModel(model);
        }

        protected override string getSessionKey(string siteName, string moduleKey)
        {
            // Ignores siteName, so every language site reads and writes the same session entry for
            // a module.
            return base.getSessionKey("base", moduleKey);
        }
    }
}
