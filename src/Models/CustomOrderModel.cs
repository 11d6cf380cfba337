/*
 * Extends the shop order with a delivery location kind and an optional location value.
 */
using GarraRex.Services;

namespace GarraRex.Models
{
    public class CustomOrderModel : Develope.Shop.Models.OrderModel
    {
        public DeliveryLocationType LocationType { get; set;}
        public string? DeliveryLocation { get; set; }
    }
}
