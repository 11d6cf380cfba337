/*
 * Wraps the shop library's product editable with the Contents.Product content type and turns the
 * existing ProductAction field into a choice among the keys of ProductService.Actions.
 */
using Develope.Helpers;
using Develope.Shop.Models;
using Develope.Shop.Services;
using GarraRex.Services;
using System.Collections.Generic;
using System.Linq;
using Develope.Web.Models;
using Develope.Web.Components.Editable;

namespace GarraRex.Models.Editables
{
	public class ProductEditable : EditableDescendantBase<Product, Contents.Product>
	{
		protected ShopService shopService;

		public ProductEditable(ShopService shopService) : base(new Develope.Shop.Models.ProductEditable(shopService)) {
			this.shopService = shopService;
		}

		public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
		{
			var fields = base.GetFields(context).ToList();

			// First throws if no field is named ProductAction. The lambda builds its options from
			// the keys in ProductService.Actions and also allows null.
			fields.First(it => it.Name=="ProductAction").WithLookupEditor(()=>new StringLookupOptions(ProductService.Actions.Keys.ToArray()) { LookupType = LookupType.SelectOnlyValue, AllowNull = true });

			return fields;
		}
	}
}
