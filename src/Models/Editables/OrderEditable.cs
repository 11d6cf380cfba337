/*
 * Extends the shop library's order editor with site, currency, delivery, payment and
 * billing-country fields, appended after the inherited ones. The delivery and payment fields show
 * a title looked up through the delivery service for the order's site, not the stored id.
 */
using Develope.Helpers;
using Develope.Shop.Models.Editables;
using Develope.Shop.Services;
using GarraRex.Models.Contents;
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;
using Order = Develope.Shop.Models.Order;
using Develope.Web.Models;

namespace GarraRex.Models.Editables
{
	public class OrderEditable : Develope.Shop.Models.Editables.OrderEditable
	{
		private OrderService orderService;
		private OrderDeliveryService orderDeliveryService;

		public OrderEditable(OrderService orderService, OrderDeliveryService orderDeliveryService) : base(orderService)
		{
			this.orderService = orderService;
			this.orderDeliveryService = orderDeliveryService;

		}
		public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
		{
			var fields = base.GetFields(context).ToList();

			fields.Add(EditableHelpers.Field<Order>(this, it => it.OrderSite).WithTitle("Site").WithEditor());
			// Currency also appears as a grid column, with 5 passed to WithGrid together with an
			// integer column type.
			fields.Add(EditableHelpers.Field<Order>(this, it => it.Currency).WithTitle("Měna").WithEditor().WithGrid(5, GridFieldType.Integer));
			var deliveryField = EditableHelpers.Field<Order>(this, it => it.DeliveryId).WithTitle("Doprava").WithEditor();
			// The lookup uses the order's site and "eshop"; a null DeliveryId is passed as 0, and
			// when no delivery comes back the cell shows "????" rather than failing on null.
			deliveryField.DisplayTemplate = new Func<Order, string>((Order order) => orderDeliveryService.GetDelivery(order.DeliveryId ?? 0, order.OrderSite, "eshop")?.Title ?? "????");
			fields.Add(deliveryField);
			var paymentField = EditableHelpers.Field<Order>(this, it => it.PaymentId).WithTitle("Platba").WithEditor();
			// Payment works the same way: a null PaymentId becomes 0, and a missing payment shows
			// as "????".
			paymentField.DisplayTemplate = new Func<Order, string>((Order order) => orderDeliveryService.GetPayment(order.PaymentId ?? 0, order.OrderSite, "eshop")?.Title ?? "????");
			fields.Add(paymentField);
			fields.Add(EditableHelpers.Field<Order>(this, it => it.Address.Country).WithTitle("Stát").WithGroup("Fakturační adresa").WithEditor());			
			return fields;
		}
	}
}
