// Stand-in for the Develope shop framework: the stored order, its lines and addresses, and the checkout model kept per visitor.
using System;
using System.Collections.Generic;
using NotMappedAttribute = System.ComponentModel.DataAnnotations.Schema.NotMappedAttribute;
using System.Linq;
using System.Text.Json.Serialization;
using Develope.Contents;
using Develope.Shop.Configs;

namespace Develope.Shop.Models
{
    public class Address : ContentBase
    {
        public Address() : base("Address") { Repository = "base"; }

        public string Name { get; set; }
        public string Surname { get; set; }
        public string Company { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string PostCode { get; set; }
        public string Country { get; set; }
        public string Phone { get; set; }

        [NotMapped]
        public string FullName => string.Join(" ", new[] { Name, Surname }.Where(it => !string.IsNullOrWhiteSpace(it)));

        /// <summary>A copy that is not (or no more) a stored address of its own.</summary>
        [NotMapped]
        public bool IsDummy { get; set; }

        /// <summary>Nothing filled but perhaps the country.</summary>
        [NotMapped, JsonIgnore]
        public bool IsEmpty => new[] { Name, Surname, Company, Street, City, PostCode, Phone }.All(string.IsNullOrWhiteSpace);

        public Address Clone()
        {
            var a = (Address)MemberwiseClone();
            a.UUID = null;
            return a;
        }
    }

    public class Order : ContentBase
    {
        public Order() : base("Order") { Repository = "base"; }

        public string Number { get; set; }
        public DateTime? Date { get; set; }
        public string OrderState { get; set; }
        public string OrderSite { get; set; }
        public string ModuleKey { get; set; }
        public string Currency { get; set; }
        public decimal? CurrencyRate { get; set; }
        public string MemberUUID { get; set; }
        public string Email { get; set; }
        public string FullName { get; set; }
        public string Description { get; set; }
        public string IC { get; set; }
        public string DIC { get; set; }
        public int? DeliveryId { get; set; }
        public int? PaymentId { get; set; }
        public decimal? DeliveryPrice { get; set; }
        public decimal? PaymentPrice { get; set; }
        public decimal? Price { get; set; }
        public decimal? PriceWithVat { get; set; }
        public decimal? PriceTotal { get; set; }
        /// <summary>The payment gateway's id of this order's payment.</summary>
        public string PaySystemCode { get; set; }
        public string AddressUUID { get; set; }
        public string DeliveryAddressUUID { get; set; }

        [ForeignKey("AddressUUID")]
        public Address Address { get; set; }

        [ForeignKey("DeliveryAddressUUID")]
        public Address DeliveryAddress { get; set; }

        [ForeignKey("OrderUUID", IsSingle = false)]
        public List<OrderItem> Items { get; set; }
    }

    public class OrderItem : ContentBase
    {
        public OrderItem() : base("OrderItem") { Repository = "base"; }

        public string OrderUUID { get; set; }
        public string ProductUUID { get; set; }
        public string ProductVariantUUID { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        public decimal? Amount { get; set; }
        public decimal? VatRate { get; set; }
        public decimal? ItemPrice { get; set; }
        public decimal? ItemPriceWithVat { get; set; }
        public decimal? PriceTotal { get; set; }

        [ForeignKey("ProductUUID")]
        public Product Product { get; set; }
    }

    /// <summary>A payment method of the order config.</summary>
    public class PaymentMethod
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public decimal? Price { get; set; }
        public bool Allowed { get; set; } = true;
        /// <summary>The key of the payment service handling it (e.g. "csob"), none for plain ones.</summary>
        public string PaymentServiceKey { get; set; }

        public PaymentMethod Clone() => (PaymentMethod)MemberwiseClone();
    }

    public class NewOrderOptions
    {
        public string OrderState { get; set; }
        public bool SendMails { get; set; } = true;
        public bool ClearBasket { get; set; } = true;
    }

    public interface IOrderModel
    {
        string SiteName { get; set; }
        string ModuleKey { get; set; }
        string MemberUUID { get; set; }
        string Email { get; set; }
        bool EmailValidated { get; set; }
        Address Address { get; set; }
        Address DeliveryAddress { get; set; }
        bool UseCompanyInfo { get; set; }
        bool UseDeliveryAddress { get; set; }
        string IC { get; set; }
        string DIC { get; set; }
        string Note { get; set; }
        bool ConditionAgreement { get; set; }
        int? DeliveryId { get; set; }
        int? PaymentId { get; set; }
        OrderDelivery CurrentDelivery { get; set; }
        PaymentMethod CurrentPayment { get; set; }
        List<OrderDelivery> Deliveries { get; set; }
        string RedirectUrl { get; set; }
        BasketModel BasketModel { get; set; }
        Basket Basket { get; }
    }

    /// <summary>The checkout in progress, kept per visitor between requests.</summary>
    public class OrderModel : IOrderModel, Develope.Web.Models.IComponentModel
    {
        public string SiteName { get; set; }
        public string ModuleKey { get; set; }
        public string MemberUUID { get; set; }
        public string Email { get; set; }
        public bool EmailValidated { get; set; }
        public Address Address { get; set; } = new Address { IsDummy = true };
        public Address DeliveryAddress { get; set; } = new Address { IsDummy = true };
        public bool UseCompanyInfo { get; set; }
        public bool UseDeliveryAddress { get; set; }
        public string IC { get; set; }
        public string DIC { get; set; }
        public string Note { get; set; }
        public bool ConditionAgreement { get; set; }
        public int? DeliveryId { get; set; }
        public int? PaymentId { get; set; }
        public OrderDelivery CurrentDelivery { get; set; }
        public PaymentMethod CurrentPayment { get; set; }
        public List<OrderDelivery> Deliveries { get; set; }
        public string RedirectUrl { get; set; }

        [JsonIgnore]
        public BasketModel BasketModel { get; set; }

        [JsonIgnore]
        public Basket Basket => BasketModel?.Basket;
    }
}

namespace Develope.Shop.Configs
{
    using Develope.Shop.Models;

    /// <summary>A payment allowed with a delivery, with its price there.</summary>
    public class OrderDeliveryPayment
    {
        public int PaymentId { get; set; }
        public decimal? Price { get; set; }
    }

    /// <summary>A delivery method of the order config.</summary>
    public class OrderDelivery
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public decimal? Price { get; set; }
        /// <summary>Above this basket price (with VAT) the delivery may be free (the shop decides).</summary>
        public decimal? ZeroPriceLimit { get; set; }
        public bool Allowed { get; set; } = true;
        public List<OrderDeliveryPayment> Payments { get; set; }

        public OrderDelivery Clone()
        {
            var d = (OrderDelivery)MemberwiseClone();
            d.Payments = Payments?.Select(it => new OrderDeliveryPayment { PaymentId = it.PaymentId, Price = it.Price }).ToList();
            return d;
        }
    }
}
