/*
 * Extends the shop's delivery service for this site. filterDeliveries narrows and prices the
 * delivery options for an order by destination type, basket weight, oversize items and basket
 * price. The other methods turn delivery and payment ids into titles and export item codes. The
 * constructor keeps the order service cast to the project's type, and GetDeliveryCountries reads
 * its config through that field. filterDeliveries works on clones of the base deliveries, so it
 * changes prices and payment lists only on those copies.
 */
using Develope.BlazorAdmin;
using Develope.Contents;
using Develope.Helpers;
using Develope.Shop.Configs;
using Develope.Shop.Models;
using Develope.Shop.Services;
using Develope.Sites;

using GarraRex.Models;
using GarraRex.Models.Contents;

using Microsoft.AspNetCore.Http;


using Product = GarraRex.Models.Contents.Product;
using OrderConfig = GarraRex.Models.OrderConfig;

namespace GarraRex.Services
{
	public class OrderDeliveryService : Develope.Shop.Services.OrderDeliveryService
	{
		public const string DefaultModuleKey = "eshop";
		public OrderDeliveryService(Develope.Shop.Services.OrderService _orderService)
			: base(_orderService)
		{
			// Throws InvalidCastException unless the injected service is the project's
			// OrderService.
			this.orderService = (OrderService)_orderService;
		}

		[Obsolete("Use CountryService")]
		public Dictionary<string, string> GetDeliveryCountries(string siteName = "base")
		{
			// Picks the name by site: base~en and base~de pass their localized name with
			// CountryName as the fallback argument, and every other site uses CountryName.
			// ToDictionary throws on duplicate country codes.
			return ((OrderConfig)orderService.GetConfig(siteName, DefaultModuleKey)).Countries.ToDictionary(it => it.CountryCode, it => siteName switch
			{
				"base~en" => it.CountryNameEn.IsNullOrEmpty(it.CountryName),
				"base~de" => it.CountryNameDe.IsNullOrEmpty(it.CountryName),
				_ => it.CountryName
			});
		}

		public const string CountryCodeCZ = "CZ";
		public const string CountryCodeOutsideUE = "OutOfEU";
		private readonly OrderService orderService;

		protected override IEnumerable<OrderDelivery> filterDeliveries<TModel>(TModel model)
		{
			// The model must be a CustomOrderModel, or this cast throws.
			var customModel = (CustomOrderModel)(object)model!;
			// An order with no location is treated as CZ.
			customModel.DeliveryLocation ??= CountryCodeCZ;
			var deliveries = base.filterDeliveries(model).Select(it => it.Clone()).AsEnumerable().ToList();

			foreach (var item in model.BasketModel.Basket.Items)
			{
				// Each basket item's product is replaced by its project Product form, which later
				// reads of Weight and OverSize rely on.
				item.Product = item.Product.CastTo<Product>();
			}
			// A missing weight counts as zero. For example, three items of weight 1.2 sum to 3.6.
			var weight = model.BasketModel.Basket.Items.Sum(it => it.Count * it.Product.CastTo<Product>().Weight.GetValueOrDefault());
			// Throws if the base filter removed PPL. Because ppl is the same clone held in
			// deliveries, the prices set below reach the returned list.
			var ppl = deliveries.First(it => it.Id == (int)Deliveries.PPL);

			// All four post deliveries are removed for any non-Czech location.
			if (customModel.LocationType != DeliveryLocationType.Czech)
			{
				deliveries = deliveries.Where(it => it.Id != (int)Deliveries.Ceska_posta && it.Id != (int)Deliveries.Ceska_posta_nadrozmer &&
													 it.Id != (int)Deliveries.Ceska_posta_na_postu && it.Id != (int)Deliveries.Ceska_posta_na_postu_nadrozmer).ToList();
				if (customModel.LocationType == DeliveryLocationType.EU)
				{
					// EU orders keep only PPL, without the Dobirkou payment.
					deliveries = deliveries.Where(it => it.Id == (int)Deliveries.PPL).ToList();
					deliveries.First().Payments = deliveries.First().Payments!.Where(it => it.PaymentId != (int)Payments.Dobirkou).ToList();
					// Flat price tiers by total weight, with a price per started 31.5 above that.
					// For example, weight 40 gives ceil(40 / 31.5) = 2, so 2 × 506 = 1012.
					if (weight <= 2)
						ppl.Price = 322.0M;
					else if (weight <= 5)
						ppl.Price = 345.0M;
					else if (weight <= 10)
						ppl.Price = 414.0M;
					else if (weight <= 20)
						ppl.Price = 460.0M;
					else if (weight <= 31.5M)
						ppl.Price = 506.0M;
					else
						ppl.Price = Math.Ceiling(weight / 31.5M) * 506.0M;

				}
				else
				{
					// Any non-EU, non-Czech location keeps only Mimo_EU.
					deliveries = deliveries.Where(it => it.Id == (int)Deliveries.Mimo_EU).ToList();
					// Outside the EU only the one delivery remains, limited to transfer
					// payment.
					deliveries.First().Payments = deliveries.First().Payments!.Where(it => it.PaymentId == (int)Payments.Prevodem).ToList();
				}
			}
			else
			{
				deliveries = deliveries.Where(it => it.Id != (int)Deliveries.Mimo_EU).ToList();
				// One oversize item is enough to switch the basket to the oversize post variants;
				// otherwise only the normal variants remain.
				if (model.BasketModel!.Basket!.Items.Any(it => it.Product.CastTo<Product>().OverSize == true))
				{
					deliveries = deliveries.Where(it => it.Id != (int)Deliveries.Ceska_posta && it.Id != (int)Deliveries.Ceska_posta_na_postu).ToList();
				}
				else
				{
					deliveries = deliveries.Where(it => it.Id != (int)Deliveries.Ceska_posta_nadrozmer && it.Id != (int)Deliveries.Ceska_posta_na_postu_nadrozmer).ToList();
				}
				// Czech PPL tiers work the same way. For example, 12 gives 120, and 70 gives
				// ceil(70 / 31.5) = 3, so 3 × 150 = 450.
				if (weight <= 10)
				{
					ppl.Price = 99;
				}
				else if (weight <= 20)
				{
					ppl.Price = 120;
				}
				else if (weight <= 31.5M)
				{
					ppl.Price = 150;
				}
				else
				{
					ppl.Price = Math.Ceiling(weight / 31.5M) * 150;
				}
				foreach (var postDelivery in deliveries.Where(it => it.Id == (int)Deliveries.Ceska_posta || it.Id == (int)Deliveries.Ceska_posta_na_postu))
				{
					// Post is free only when the price with VAT is strictly above ZeroPriceLimit;
					// an equal price still pays.
					if (postDelivery.ZeroPriceLimit < model.BasketModel.Basket.PriceWithVat)
					{
						postDelivery.Price = 0.0M;
					}
				}
			}

			return deliveries.ToList();
		}

		public string GetDeliveryExport(int? deliveryId, string siteName)
		{
			// A null id and a null title both give an empty string.
			if (deliveryId == null)
				return "";

			var delivery = GetDelivery(deliveryId.Value, siteName, DefaultModuleKey);
			return delivery.Title ?? "";
		}

		public string GetPaymentExport(int? paymentId, string siteName)
		{
			if (paymentId == null)
				return "";

			var payment = GetPayment(paymentId.Value, siteName, DefaultModuleKey);
			return payment.Title ?? "";
		}

		/// <summary>
		/// Maps a delivery and payment pair to an export item code. Osobni_odber and Mimo_EU ignore
		/// the payment. For the post and PPL deliveries, Hotove throws as an invalid pair, and an
		/// unlisted payment or delivery throws as unknown.
		/// </summary>
		public string GetExportItemCode(int deliveryId, int paymentId)
		{
			switch ((Deliveries)deliveryId)
			{
				case Deliveries.Osobni_odber:
					return "700000000001";
				case Deliveries.Ceska_posta:
				case Deliveries.Ceska_posta_nadrozmer:
					switch ((Payments)paymentId)
					{
						case Payments.Hotove:
							throw new Exception($"neplatná kombinace dopravy: {deliveryId} 'Česká pošta' a platby: {paymentId} 'Hotově'");
						case Payments.Dobirkou:
							return "700000000007";
						case Payments.Prevodem:
						case Payments.Kartou:
							return "700000000004";
						default:
							throw new Exception($"Neznámý kód platby: {paymentId}");
					}
				case Deliveries.Ceska_posta_na_postu:
				case Deliveries.Ceska_posta_na_postu_nadrozmer:
					switch ((Payments)paymentId)
					{
						case Payments.Hotove:
							throw new Exception($"neplatná kombinace dopravy: {deliveryId} 'Česká pošta na poštu' a platby: {paymentId} 'Hotově'");
						case Payments.Dobirkou:
							return "700000000006";
						case Payments.Prevodem:
						case Payments.Kartou:
							return "700000000003";
						default:
							throw new Exception($"Neznámý kód platby: {paymentId}");
					}
				case Deliveries.PPL:
					switch ((Payments)paymentId)
					{
						case Payments.Hotove:
							throw new Exception($"neplatná kombinace dopravy: {deliveryId} 'PPL' a platby: {paymentId} 'Hotově'");
						case Payments.Dobirkou:
							return "700000000009";
						case Payments.Prevodem:
						case Payments.Kartou:
							return "700000000008";
						default:
							throw new Exception($"Neznámý kód platby: {paymentId}");
					}
				case Deliveries.Mimo_EU:
					return "700000000020";
				default:
					throw new Exception($"Neznámý kód dopravy: {deliveryId}");
			}
		}

		public string GetDeliveryAndPaymentTitle(int deliveryId, int paymentId, string siteName)
		{
			// The site's OrderItem_Delivery label supplies the pattern, whose default has two
			// placeholders. A null title formats as empty text.
			return string.Format(new Label(new Site(siteName), "OrderItem_Delivery", "Doprava: {0}, platba: {1}").AsActualOrCreate()!.Value!,
				GetDeliveryTitle(deliveryId, siteName),
				GetPaymentTitle(paymentId, siteName));
		}

		public string? GetDeliveryTitle(int deliveryId, string siteName)
		{
			// Returns null when no delivery is found for the id.
			return GetDelivery(deliveryId, siteName, DefaultModuleKey)?.Title;
		}

		public string? GetPaymentTitle(int paymentId, string siteName)
		{
			return GetPayment(paymentId, siteName, DefaultModuleKey)?.Title;
		}
	}
}
