/*
 * Shop product with an ImportId, weight and oversize flag, and related lists of parameter values,
 * documents, price records and language translations. Each list is linked through the foreign-key
 * column named in its attribute. AvailabilityEnum is a read-only typed view over the base
 * Availability value.
 */
using System.Collections.Generic;
using Develope.WebModules.Models;
using GarraRex.Controllers;
using GarraRex.Services;
using Develope.Contents;
using Develope.Web.SmartContents;
using System.Text.Json;
using Develope.Web.Services;
using Develope.Web.Models;

#nullable disable

namespace GarraRex.Models.Contents
{
    public class Product : Develope.Shop.Models.Product, ITranslatedContent
    {
        public override int Priority => base.Priority + 1;
        public string ImportId { get; set; }

        public decimal? Weight { get; set; }

        public bool? OverSize { get; set; }

        [ForeignKey("ParentUUID", IsSingle = false)]
        public List<ParameterValue> ParameterValues { get; set; }

        [ForeignKey("ParentUUID", IsSingle = false)]
        public List<Document> Documents { get; set; }

        /// <summary>
        /// Matches PriceList.ProductUUID, so this list holds the price records belonging to this
        /// product.
        /// </summary>
        [ForeignKey("ProductUUID", IsSingle = false)]
        public List<PriceList> Prices { get; set; }

        /// <summary>
        /// A null Availability becomes 0 before the cast.
        /// </summary>
        public AvailabilityEnum AvailabilityEnum => (AvailabilityEnum)this.Availability.GetValueOrDefault();

        [ForeignKey("ObjectUUID", IsSingle = false)]
        public List<LangTranslation> Translations { get; set; }
    }
}
