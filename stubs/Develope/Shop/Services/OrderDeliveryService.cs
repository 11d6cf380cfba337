// Stand-in for the Develope shop framework: deliveries and payments of the order config, offered to and chosen in the order model.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Develope.Shop.Configs;
using Develope.Shop.Models;

namespace Develope.Shop.Services
{
    public class OrderDeliveryService
    {
        protected readonly OrderService shopOrderService;

        public OrderDeliveryService(OrderService orderService)
        {
            shopOrderService = orderService;
        }

        public virtual IEnumerable<OrderDelivery> GetDeliveries(string siteName, string moduleKey)
            => shopOrderService.GetConfig(siteName, moduleKey).Deliveries ?? new List<OrderDelivery>();

        public virtual IEnumerable<PaymentMethod> GetPayments(string siteName, string moduleKey)
            => shopOrderService.GetConfig(siteName, moduleKey).Payments ?? new List<PaymentMethod>();

        public virtual OrderDelivery GetDelivery(int id, string siteName, string moduleKey)
            => GetDeliveries(siteName, moduleKey).FirstOrDefault(it => it.Id == id);

        public virtual PaymentMethod GetPayment(int id, string siteName, string moduleKey)
            => GetPayments(siteName, moduleKey).FirstOrDefault(it => it.Id == id);

        /// <summary>The allowed deliveries of the config, each with only the allowed payments it names.</summary>
        protected virtual IEnumerable<OrderDelivery> filterDeliveries<TModel>(TModel model) where TModel : IOrderModel
        {
            var payments = GetPayments(model.SiteName, model.ModuleKey).Where(it => it.Allowed).Select(it => it.Id).ToHashSet();
            foreach (var d in GetDeliveries(model.SiteName, model.ModuleKey).Where(it => it.Allowed))
            {
                var copy = d.Clone();
                copy.Payments = (copy.Payments ?? new List<OrderDeliveryPayment>()).Where(it => payments.Contains(it.PaymentId)).ToList();
                yield return copy;
            }
        }

        /// <summary>The payments the delivery allows, priced as the delivery says.</summary>
        public virtual IEnumerable<PaymentMethod> GetDeliveryPayments(IOrderModel model, OrderDelivery delivery)
        {
            if (delivery?.Payments == null) yield break;
            var all = GetPayments(model.SiteName, model.ModuleKey).ToList();
            foreach (var dp in delivery.Payments)
            {
                var p = all.FirstOrDefault(it => it.Id == dp.PaymentId);
                if (p == null) continue;
                var copy = p.Clone();
                if (dp.Price != null) copy.Price = dp.Price;
                yield return copy;
            }
        }

        /// <summary>Offers the model the deliveries for its basket and destination, keeping the chosen ones that are still offered.</summary>
        public virtual Task UpdateModelDeliveries<TModel>(TModel model) where TModel : IOrderModel
        {
            model.Deliveries = model.BasketModel?.Basket == null ? new List<OrderDelivery>() : filterDeliveries(model).ToList();
            var delivery = model.Deliveries.FirstOrDefault(it => it.Id == (model.CurrentDelivery?.Id ?? model.DeliveryId));
            model.CurrentDelivery = delivery;
            model.DeliveryId = delivery?.Id;
            var payment = delivery == null ? null : GetDeliveryPayments(model, delivery).FirstOrDefault(it => it.Id == (model.CurrentPayment?.Id ?? model.PaymentId));
            model.CurrentPayment = payment;
            model.PaymentId = payment?.Id;
            return Task.CompletedTask;
        }

        public virtual Task ResetDelivery<TModel>(TModel model) where TModel : IOrderModel
        {
            model.CurrentDelivery = null;
            model.CurrentPayment = null;
            model.DeliveryId = null;
            model.PaymentId = null;
            return Task.CompletedTask;
        }

        public virtual async Task SelectDelivery<TModel>(TModel model, int deliveryId) where TModel : IOrderModel
        {
            model.DeliveryId = deliveryId;
            model.CurrentDelivery = null;
            await UpdateModelDeliveries(model);
        }

        public virtual async Task SelectPayment<TModel>(TModel model, int paymentId) where TModel : IOrderModel
        {
            model.PaymentId = paymentId;
            model.CurrentPayment = null;
            await UpdateModelDeliveries(model);
        }
    }
}
