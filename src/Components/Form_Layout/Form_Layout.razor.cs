/*
 * Code-behind for a Blazor form component based on FormPostedContentBase<FormPosted>. On
 * initialization it looks up the current site. It also supplies Blazorise validator callbacks for
 * a checkbox and a phone field, and renders labels through the editable service as raw markup. On
 * submit it runs every Blazorise validation and sets ValidationStatus before handing off to the
 * base validate.
 */
using Develope.Web.Services;
using Develope.WebModules.Components;
using Develope.WebModules.Models;
using Develope.WebModules.Services;
using Develope.Sites;
using Develope.Helpers;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using System;
using Blazorise;
using Develope.Exceptions;
using Microsoft.AspNetCore.Components.Forms;
using System.Linq.Expressions;

namespace GarraRex.Components.Form_Layout
{
    public partial class Form_Layout : FormPostedContentBase<FormPosted>
    {
        #region Properties
        [Inject]
        private FrontHtmlService frontHtmlService { get; set; }
        [Inject]
        private EditableService editableService { get; set; }

        [Inject]
        private PostedFormService formService { get; set; }
        Site site;
        #endregion Properties

        bool? isCheckValid;

        Validations validations;
        #region Methods

        protected override async Task OnInitializedAsync()
        {
            // RawLabelString reads site.FullName, so site is set here, before the base
            // initialization runs.
            site = base.frontRequestInfoService.GetSite(null);
            await base.OnInitializedAsync();
        }

        protected void checkBoxValid(ValidatorEventArgs e)
        {
            // A non-bool value throws on this cast; isCheckValid stays null until the first check
            // runs.
            isCheckValid = (bool)e.Value;
            e.Status = (bool)e.Value ? Blazorise.ValidationStatus.Success : Blazorise.ValidationStatus.Error;

        }

        private void phoneValid(ValidatorEventArgs e)
        {
            e.Status = base.phoneValidator((string)e.Value, false);
        }

        protected MarkupString RawLabelString(string value)
        {
            // The label key is the value formatted as a classname, and the value itself is passed
            // as the text.
            return (MarkupString)editableService.LabelValue(StringHelper.FormatAsClassname(value), value, site.FullName, "front", true);
        }

        protected override Task<bool> validate(EditContext context)
        {
            // If ValidateAll returns false, ValidationStatus becomes Error; base.validate then
            // runs in either case.
            ValidationStatus = validations.ValidateAll() ? Develope.WebModules.Components.ValidationStatus.Success : Develope.WebModules.Components.ValidationStatus.Error;

            return base.validate(context);
        }
        #endregion Methods
    }
}
