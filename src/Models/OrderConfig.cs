/*
 * Extends the shop order configuration with an optional list of countries, each with a required
 * code and name, optional English and German names, and optional deliveries.
 */
using Develope.Shop.Configs;
using System.Collections.Generic;

namespace GarraRex.Models
{
    public class OrderConfig : Develope.Shop.Configs.OrderConfig
    {
        public List<OrderCountry>? Countries { get; set; }
    }

    public class OrderCountry
    {
        public string CountryCode { get; set; }

        public string CountryName { get; set; }
        
        public string? CountryNameEn { get; set; }
        public string? CountryNameDe { get; set; }
        
        public List<OrderDelivery>? Deliveries { get; set; }
    }
}
