/*
 * Adds a banner's own content to the editor: it takes the fields supplied by the wrapped base
 * editable and appends one text field.
 */
using Develope.Helpers;
using Develope.WebModules.Models;
using System.Collections.Generic;
using System.Linq;
using Develope.Web.Models;

namespace GarraRex.Models.Editables
{
	public class BannerEditable : EditableDescendantBase<Banner, Contents.Banner>
	{
		public BannerEditable(IEditable<Banner> baseEditable) : base(baseEditable) {  }

		public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
		{
			var fields = base.GetFields(context).ToList();

			// The text field reads Text from the Contents.Banner content with the key "base", sits
			// in the Text group and uses an HTML editor.
			var textField = EditableHelpers.ContentField<Contents.Banner>(this, it => it.Text, "base").WithGroup("Text").WithHtmlEditor();
			fields.Add(textField);

			return fields;
		}
	}
}
