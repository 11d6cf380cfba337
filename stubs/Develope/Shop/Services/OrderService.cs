// Stand-in for the Develope shop framework: the order service (order config, the visitor's order model, saving a new order, order states).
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
    public class OrderService
    {
        protected readonly IStateManager stateManager;
        protected readonly BasketService basketService;
        protected readonly ShopOptions options;
        protected readonly FrontCurrencyService frontCurrencyService;
        protected readonly MessageService messageService;
        protected readonly ShopService shopService;
        protected readonly IScopedEventBus eventBus;

        public OrderService(IStateManager stateManager, BasketService basketService, IOptions<ShopOptions> opts, FrontCurrencyService frontCurrencyService,
            MessageService messageService, ShopService shopService, IScopedEventBus eventBus)
        {
            this.stateManager = stateManager;
            this.basketService = basketService;
            this.options = opts?.Value ?? new ShopOptions();
            this.frontCurrencyService = frontCurrencyService;
            this.messageService = messageService;
            this.shopService = shopService;
            this.eventBus = eventBus;
        }

        public BasketService BasketService => basketService;

        /// <summary>The stored order config of the site and module; a site without one gets a copy of the base site's (or an empty one), stored.</summary>
        public virtual OrderConfig GetConfig(string siteName, string moduleKey)
        {
            siteName ??= options.DefaultSiteName;
            moduleKey ??= options.DefaultModuleKey;
            var config = new OrderConfig { SiteName = siteName, ModuleKey = moduleKey }.AsActual();
            if (config != null) return config;
            config = (siteName != options.DefaultSiteName ? new OrderConfig { SiteName = options.DefaultSiteName, ModuleKey = moduleKey }.AsActual() : null)
                ?? new OrderConfig();
            config.SiteName = siteName;
            config.ModuleKey = moduleKey;
            config.Save();
            return config;
        }

        private readonly Dictionary<string, IOrderModel> loaded = new();

        protected virtual string getSessionKey(string siteName, string moduleKey) => $"order-{siteName}-{moduleKey}";

        /// <summary>The visitor's order model (with its basket), a new one when none is kept.</summary>
        public virtual async Task<T> GetOrderModel<T>(string siteName, string moduleKey, bool createNewIfNotExist = true, Func<T, Task<T>> initNewModel = null)
            where T : class, IOrderModel
        {
            moduleKey ??= options.DefaultModuleKey;
            var visitor = await basketService.GetVisitorIdAsync();
            var key = getSessionKey(siteName, moduleKey);
            // one instance per scope (request or circuit), shared by the checkout's components
            var model = loaded.TryGetValue(key, out var m) && m is T cached ? cached : ShopStateStore.Get<T>(visitor, key);
            if (model == null)
            {
                if (!createNewIfNotExist) return null;
                model = Activator.CreateInstance<T>();
                model.SiteName = siteName;
                model.ModuleKey = moduleKey;
                model.Address ??= new Address { IsDummy = true };
                model.DeliveryAddress ??= new Address { IsDummy = true };
                if (initNewModel != null) model = await initNewModel(model);
            }
            model.SiteName ??= siteName;
            model.ModuleKey ??= moduleKey;
            model.BasketModel = await GetBasketModel(model.SiteName, moduleKey);
            loaded[key] = model;
            return model;
        }

        public virtual async Task<BasketModel> GetBasketModel(string siteName, string moduleKey)
        {
            var config = GetConfig(siteName, moduleKey);
            var basketConfig = new BasketConfig { SiteName = siteName, ModuleKey = config.BasketModuleKey ?? moduleKey }.AsActual()
                ?? new BasketConfig { SiteName = siteName, ModuleKey = config.BasketModuleKey ?? moduleKey };
            return new BasketModel
            {
                Basket = await basketService.GetBasketAsync(config.BasketModuleKey ?? moduleKey),
                Config = basketConfig,
                ProductConfig = ProductConfig.Get(siteName, basketConfig.ProductModuleKey),
                Site = new Develope.Sites.Site(siteName).AsActual() ?? new Develope.Sites.Site(siteName),
            };
        }

        /// <summary>Keeps the model for the visitor and tells the order components.</summary>
        public virtual async Task StoreOrderModel<T>(T model) where T : class, IOrderModel
        {
            var visitor = await basketService.GetVisitorIdAsync();
            ShopStateStore.Set(visitor, getSessionKey(model.SiteName, model.ModuleKey ?? options.DefaultModuleKey), model);
            if (eventBus != null) await eventBus.PublishAsync(new OrderUpdateEvent(model));
        }

        public virtual async Task ClearOrderModel(IOrderModel model)
        {
            var visitor = await basketService.GetVisitorIdAsync();
            var key = getSessionKey(model.SiteName, model.ModuleKey ?? options.DefaultModuleKey);
            loaded.Remove(key);
            ShopStateStore.Set(visitor, key, null);
        }

        /// <summary>Basket with VAT plus the delivery and the payment, in the default currency.</summary>
        public virtual decimal GetTotalPrice(IOrderModel model)
            => (model?.Basket?.PriceWithVat ?? 0) + (model?.CurrentDelivery?.Price ?? 0) + (model?.CurrentPayment?.Price ?? 0);

        /// <summary>Saves the order from the model and its basket (items, addresses, delivery, payment, number), empties the basket, mails the confirmation and sets the model's RedirectUrl.</summary>
        public virtual async Task<Order> SaveNewOrder(IOrderModel model, Action<NewOrderOptions> optionsConfigure = null)
        {
            var opts = new NewOrderOptions();
            optionsConfigure?.Invoke(opts);
            var config = GetConfig(model.SiteName, model.ModuleKey);
            var basket = model.Basket ?? (model.BasketModel = await GetBasketModel(model.SiteName, model.ModuleKey)).Basket;
            if (basket == null || basket.Items.Count == 0) throw new InvalidOperationException("The basket is empty.");

            Order order;
            using (var db = RepositoryDbContext.Create(options.RepositoryName))
            {
                var address = storeAddress(db, model.Address);
                var deliveryAddress = model.UseDeliveryAddress && !(model.DeliveryAddress?.IsEmpty ?? true) ? storeAddress(db, model.DeliveryAddress) : null;
                order = new Order
                {
                    Repository = options.RepositoryName,
                    FolderName = "Shop~Orders",
                    Number = db.GetNextSequence<Order>(config.OrderNumberPrefix ?? "", it => it.Number),
                    Date = DateTime.Now,
                    OrderState = opts.OrderState ?? config.NewOrderState,
                    OrderSite = model.SiteName,
                    ModuleKey = model.ModuleKey,
                    Currency = basket.Currency?.Currency ?? frontCurrencyService.DefaultCurrency.Currency,
                    CurrencyRate = basket.Currency?.Rate,
                    MemberUUID = string.IsNullOrEmpty(model.MemberUUID) ? null : model.MemberUUID,
                    Email = model.Email,
                    FullName = address?.FullName,
                    Description = model.Note,
                    IC = model.UseCompanyInfo ? model.IC : null,
                    DIC = model.UseCompanyInfo ? model.DIC : null,
                    DeliveryId = model.CurrentDelivery?.Id ?? model.DeliveryId,
                    PaymentId = model.CurrentPayment?.Id ?? model.PaymentId,
                    DeliveryPrice = model.CurrentDelivery?.Price ?? 0,
                    PaymentPrice = model.CurrentPayment?.Price ?? 0,
                    Price = basket.Price,
                    PriceWithVat = basket.PriceWithVat,
                    PriceTotal = GetTotalPrice(model),
                    AddressUUID = address?.UUID,
                    DeliveryAddressUUID = deliveryAddress?.UUID,
                };
                db.Save(order);
                order.Items = new List<OrderItem>();
                foreach (var line in basket.Items)
                {
                    var item = new OrderItem
                    {
                        Repository = order.Repository,
                        FolderName = "Shop~Orders~Items",
                        OrderUUID = order.UUID,
                        ProductUUID = line.ProductUUID,
                        ProductVariantUUID = line.ProductVariantUUID,
                        Code = line.Code ?? line.ProductVariant?.Code ?? line.Product?.Code,
                        Title = basketService.GetItemFullTitle(line),
                        Amount = line.Count,
                        VatRate = line.VatRate,
                        ItemPrice = line.ItemPrice,
                        ItemPriceWithVat = line.ItemPriceWithVat,
                        PriceTotal = line.PriceWithVat,
                    };
                    db.Save(item);
                    order.Items.Add(item);
                }
            }
            order = GetOrder(order.UUID, order.Repository) ?? order;

            if (opts.ClearBasket) await basketService.ClearBasketAsync(basket);
            await ClearOrderModel(model);
            model.RedirectUrl = string.Format(config.ConfirmationUrl ?? "/", order.UUID);
            if (opts.SendMails) await sendOrderMail(order, config.NewOrderMailUUID);
            return order;
        }

        private Address storeAddress(RepositoryDbContext db, Address src)
        {
            var a = (src ?? new Address()).Clone();
            a.UUID = null;
            a.ParentUUID = null;
            a.IsDummy = false;
            a.Repository = options.RepositoryName;
            a.FolderName = "Shop~Orders~Addresses";
            db.Save(a);
            return a;
        }

        /// <summary>The order with its addresses, items and their products, or null.</summary>
        public virtual Order GetOrder(string uuid, string repository = null)
        {
            using var db = RepositoryDbContext.Create(repository ?? options.RepositoryName);
            return db.Set<Order>().AsNoTracking()
                .Include(it => it.Address).Include(it => it.DeliveryAddress)
                .Include(it => it.Items).ThenInclude(it => it.Product)
                .FirstOrDefault(it => it.UUID == uuid);
        }

        /// <summary>Stores the new state and mails the customer about it.</summary>
        public virtual async Task ChangeOrderStateAsync(Order order, string orderState, bool sendMails = true)
        {
            using (var db = RepositoryDbContext.Create(order.Repository ?? options.RepositoryName))
            {
                var stored = db.Set<Order>().FirstOrDefault(it => it.UUID == order.UUID)
                    ?? throw new InvalidOperationException($"Order '{order.UUID}' not found.");
                stored.OrderState = orderState;
                db.Save(stored);
            }
            order.OrderState = orderState;
            if (sendMails)
            {
                var config = GetConfig(order.OrderSite, order.ModuleKey ?? options.DefaultModuleKey);
                await sendOrderMail(order, config.OrderStateMailUUID);
            }
        }

        /// <summary>Sends the order mail of the MailConfig (when one is set up for the site) to the customer.</summary>
        protected virtual async Task sendOrderMail(Order order, string mailUUID)
        {
            if (string.IsNullOrEmpty(mailUUID) || messageService == null) return;
            var mail = new Develope.Web.Config.MailConfig { SiteName = order.OrderSite ?? options.DefaultSiteName, UUID = mailUUID }.AsActual()
                ?? new Develope.Web.Config.MailConfig { SiteName = options.DefaultSiteName, UUID = mailUUID }.AsActual();
            if (mail == null) return;
            await messageService.SendMessage(mail, order, order.Email);
        }
    }
}
