// Stand-in for the Develope CMS framework: a posted form (contact form): validation state, posting through PostedFormService, messages.
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Develope.Web.Components;
using Develope.WebModules.Models;
using Develope.WebModules.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Develope.WebModules.Components
{
    /// <summary>The combined state of a form's fields (same members as Blazorise's).</summary>
    public enum ValidationStatus { None, Success, Error }

    public abstract class FormPostedContentBase<T> : FrontComponentBase where T : FormPosted, new()
    {
        [Inject] protected PostedFormService postedFormService { get; set; }

        [Parameter] public string FormName { get; set; } = "contact";
        /// <summary>The MailConfig (UUID) the posted form is mailed with.</summary>
        [Parameter] public string MailConfigUUID { get; set; } = "Mail.FormPosted";
        [Parameter] public string SuccessMessage { get; set; } = "Děkujeme, Vaše zpráva byla odeslána.";

        public T FormModel { get; set; } = new T();
        public bool IsPosting { get; protected set; }
        public bool PostOk { get; protected set; }
        public string PostMessage { get; protected set; }
        public ValidationStatus ValidationStatus { get; set; } = ValidationStatus.None;

        protected virtual Task setValidationStatus(ValidationStatus status)
        {
            ValidationStatus = status;
            return Task.CompletedTask;
        }

        /// <summary>A phone number: digits, spaces, an optional leading +, 9 to 15 digits; empty is valid unless required.</summary>
        protected Blazorise.ValidationStatus phoneValidator(string value, bool required)
        {
            if (string.IsNullOrWhiteSpace(value)) return required ? Blazorise.ValidationStatus.Error : Blazorise.ValidationStatus.None;
            var digits = Regex.Replace(value, @"[\s\-/()]", "");
            return Regex.IsMatch(digits, @"^\+?\d{9,15}$") ? Blazorise.ValidationStatus.Success : Blazorise.ValidationStatus.Error;
        }

        /// <summary>Valid when the fields' combined state is Success and the edit context (if any) validates.</summary>
        protected virtual Task<bool> validate(EditContext context)
            => Task.FromResult(ValidationStatus == ValidationStatus.Success && (context?.Validate() ?? true));

        protected virtual async Task submitForm(EditContext context)
        {
            if (IsPosting || !await validate(context)) return;
            IsPosting = true;
            await InvokeAsync(StateHasChanged);
            // lets the "posting" state render before the (mostly synchronous) store and mail run
            await Task.Yield();
            try
            {
                FormModel.FormName ??= FormName;
                FormModel.SiteName ??= site?.FullName;
                FormModel.Url ??= rawUrl;
                await postedFormService.PostAsync(FormModel, MailConfigUUID);
                PostOk = true;
                PostMessage = SuccessMessage;
                FormModel = new T();
                ValidationStatus = ValidationStatus.None;
            }
            catch (Exception ex)
            {
                Develope.Helpers.ExceptionHelper.LogException<FormPosted>(ex);
                PostOk = false;
                PostMessage = "Formulář se nepodařilo odeslat.";
            }
            finally
            {
                IsPosting = false;
            }
            await InvokeAsync(StateHasChanged);
        }

        protected void closeMessage() => PostMessage = null;
    }
}
