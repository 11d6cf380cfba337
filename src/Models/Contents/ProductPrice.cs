/*
 * Shop product price with an added ImportId.
 */
using Develope.Contents;
using Develope.Shop.Models;
using Develope.WebModules.Models;

namespace GarraRex.Models.Contents
{
    public class ProductPrice : Develope.Shop.Models.ProductPrice
    {
        public string ImportId { get; set; }
    }
}
