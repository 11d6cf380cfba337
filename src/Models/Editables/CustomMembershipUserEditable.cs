/*
 * Pairs membership users with the CustomMembershipUser content type and adds no fields beyond
 * those the wrapped base editable supplies.
 */
using Develope.Membership.Models;
using Develope.Web.Models;

namespace GarraRex.Models.Editables
{
	public class CustomMembershipUserEditable : EditableDescendantBase<MembershipUser, Contents.CustomMembershipUser>
	{
		public CustomMembershipUserEditable(IEditable<MembershipUser> baseEditable) : base(baseEditable) {  }
	}
}
