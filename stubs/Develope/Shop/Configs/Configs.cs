// Stand-in for the Develope shop framework: the shop's settings (currencies, order settings, basket), kept as JSON under App_Data.
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Develope.Shop.Models;

namespace Develope.Shop.Configs
{
    /// <summary>Settings of one shop module of one site, stored under the key "site:module" (no site: the default site "base").</summary>
    public abstract class ShopConfigBase : Develope.Config.Persistable
    {
        public string SiteName { get; set; }
        public string ModuleKey { get; set; }

        [JsonIgnore]
        public override string PersistKey => $"{SiteName ?? "base"}:{ModuleKey}";
    }

    /// <summary>The shop module's settings (site "base", module "eshop"): the currencies, the first one the default.</summary>
    public class ShopConfig : ShopConfigBase
    {
        public List<FrontCurrency> Currencies { get; set; } = new();
        /// <summary>The repository the shop's contents live in.</summary>
        public string RepositoryName { get; set; } = "base";
    }

    /// <summary>The checkout's settings: deliveries, payments, numbering, states and pages.</summary>
    public class OrderConfig : ShopConfigBase
    {
        public List<OrderDelivery> Deliveries { get; set; } = new();
        public List<PaymentMethod> Payments { get; set; } = new();
        /// <summary>Order numbers are this prefix and six digits.</summary>
        public string OrderNumberPrefix { get; set; } = "";
        public string NewOrderState { get; set; } = "Nová";
        public List<string> OrderStates { get; set; }
        /// <summary>The confirmation page's path; "{0}" is replaced by the order's UUID.</summary>
        public string ConfirmationUrl { get; set; } = "/katalog/objednavka/dokonceni?OrderUUID={0}";
        /// <summary>The basket module the order is made from.</summary>
        public string BasketModuleKey { get; set; } = "eshop";
        /// <summary>UUIDs of the MailConfigs of the order confirmation and of a state change.</summary>
        public string NewOrderMailUUID { get; set; } = "Mail.NewOrder";
        public string OrderStateMailUUID { get; set; } = "Mail.OrderState";
    }

    /// <summary>The basket module's settings.</summary>
    public class BasketConfig : ShopConfigBase
    {
        /// <summary>The module key of the product config whose URLs the lines link to.</summary>
        public string ProductModuleKey { get; set; } = "katalog";
    }

    /// <summary>Application-wide shop options.</summary>
    public class ShopOptions
    {
        public string DefaultModuleKey { get; set; } = "eshop";
        public string RepositoryName { get; set; } = "base";
        public string DefaultSiteName { get; set; } = "base";
    }
}
