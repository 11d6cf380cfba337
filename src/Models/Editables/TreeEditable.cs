/*
 * Editable for this project's Tree type that builds on the web module's TreeEditable instance
 * passed to the base class.
 */
using System.Collections.Generic;
using System.Linq;
using Develope.Web.Models;
using GarraRex.Models.Contents;

namespace GarraRex.Models.Editables
{
    public class TreeEditable : EditableDescendantBase<Develope.WebModules.Models.Tree, Tree>
    {
        public TreeEditable() : base(new Develope.WebModules.Editables.TreeEditable())
        {

        }

        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            // Returns the base fields unchanged, copied into a list.
            return base.GetFields(context).ToList();
        }
    }
}
