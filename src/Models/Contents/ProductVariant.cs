/*
 * Product variant with an ImportId, weight, texts and colour, plus a typed view of its
 * availability.
 */
using Develope.Contents;
using Develope.WebModules.Models;
using System.ComponentModel.DataAnnotations.Schema;

namespace GarraRex.Models.Contents
{
    public class ProductVariant : Develope.Shop.Models.ProductVariant
    {
        public override int Priority => base.Priority + 1;
        public virtual string ImportId { get; set; }

        public virtual decimal? Weight { get; set; }

        public string Text { get; set; }

        public string ShortText { get; set; }

        public string Colour { get; set; }

        /// <summary>
        /// A null Availability becomes 0 before the cast to AvailabilityEnum.
        /// </summary>
        public AvailabilityEnum AvailabilityEnum => (AvailabilityEnum)this.Availability.GetValueOrDefault();
    }
}
