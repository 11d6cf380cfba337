// Stand-in for the Develope payments: the ČSOB card gateway, answered locally (a pay id and a local page that shows the order unpaid; it never marks anything paid).
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Develope.Contents;
using Develope.Payments.CSOB.Contents;
using Develope.Shop.Models;
using Develope.Shop.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Develope.Payments
{
    public enum PaymentState { Unknown = 0, Unpaid = 1 }
}

namespace Develope.Payments.CSOB.Contents
{
    /// <summary>The gateway's record of one payment (App_Data/csobpayments.json).</summary>
    public class CSOBPayment : Develope.Config.Persistable
    {
        public string PayId { get; set; }
        public string OrderUUID { get; set; }
        public string OrderNumber { get; set; }
        public decimal Amount { get; set; }
        public string Currency { get; set; }
        public string Text { get; set; }
        public PaymentState State { get; set; } = PaymentState.Unpaid;

        [System.Text.Json.Serialization.JsonIgnore]
        public override string PersistKey => PayId;
    }
}

namespace Develope.Payments.CSOB.Services
{
    /// <summary>The local page standing in for the gateway's payment page.</summary>
    public static class CSOBGatewayPage
    {
        public const string PathPrefix = "/payments/csob/pay/";

        public static void Map(WebApplication app)
        {
            app.MapGet(PathPrefix + "{payId}", (string payId) =>
            {
                var p = new CSOBPayment { PayId = payId }.AsActual();
                var body = p == null
                    ? "<h1>Platba nenalezena</h1>"
                    : $"<h1>Platební brána (stand-in)</h1><p>{WebUtility.HtmlEncode(p.Text)}</p><p>Objednávka <b>{WebUtility.HtmlEncode(p.OrderNumber)}</b>, částka {p.Amount.ToString("N2", System.Globalization.CultureInfo.GetCultureInfo("cs-CZ"))} {WebUtility.HtmlEncode(p.Currency)}</p><p class=\"payment-state\">Stav: nezaplaceno</p>";
                return Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Platební brána</title></head><body>{body}<p><a href=\"/\">Zpět do obchodu</a></p></body></html>", "text/html; charset=utf-8");
            });
        }
    }
}

namespace Develope.Payments.CSOB
{
    public class CSOBPaymentService : IPaymentProvider
    {
        public string Key => "csob";

        /// <summary>The text the gateway shows with the payment.</summary>
        public string OrderText { get; set; }

        /// <summary>Registers the order's payment at the gateway: the order gets its pay id (PaySystemCode), stored when asked.</summary>
        public virtual Task NewOrder(Order order, bool save = true)
        {
            var payment = new CSOBPayment
            {
                PayId = Guid.NewGuid().ToString("N"),
                OrderUUID = order.UUID,
                OrderNumber = order.Number,
                // the order keeps its amounts in the default currency (CZK); the gateway is asked in the order's currency
                Amount = Math.Round((order.PriceTotal ?? 0) / (order.CurrencyRate is > 0 ? order.CurrencyRate.Value : 1), 2),
                Currency = order.Currency,
                Text = OrderText,
            };
            payment.Save();
            order.PaySystemCode = payment.PayId;
            if (save)
            {
                using var db = RepositoryDbContext.Create(order.Repository ?? "base");
                var stored = db.Set<Order>().FirstOrDefault(it => it.UUID == order.UUID);
                if (stored != null)
                {
                    stored.PaySystemCode = payment.PayId;
                    db.Save(stored);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>The (local) gateway page of the order's payment.</summary>
        public virtual Task<string> GetPayUrl(Order order)
        {
            if (string.IsNullOrEmpty(order.PaySystemCode) || new CSOBPayment { PayId = order.PaySystemCode }.AsActual() == null)
                throw new InvalidOperationException("Platba objednávky nebyla u brány založena.");
            return Task.FromResult(Develope.Payments.CSOB.Services.CSOBGatewayPage.PathPrefix + order.PaySystemCode);
        }
    }
}
