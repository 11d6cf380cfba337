/*
 * Price record in the "base" repository for a product or variant and an optional Dealer, holding
 * prices with and without VAT, an action code and an optional date window.
 */
using Develope.Contents;

#nullable disable

namespace GarraRex.Models.Contents
{
    public class PriceList : ContentBase
    {
        /// <summary>
        /// Two named negative Dealer values, so callers can use them without writing the bare
        /// numbers.
        /// </summary>
        public const int DealerActionVo = -1;
        public const int DealerActionMo = -2;

        public override int Priority => 2;

        public PriceList()
            : base("PriceList")
        {
            Repository = "base";
        }

        public virtual decimal? PriceWithVat { get; set; }

        public virtual decimal? Price { get; set; }

        public virtual int? Dealer { get; set; }

        public virtual string ProductUUID { get; set; }

        public virtual string VariantUUID { get; set; }
        public virtual string ActionCode { get; set; }
        public virtual System.DateTime? ActionFrom { get; set; }
        public virtual System.DateTime? ActionTo { get; set; }
    }
}
