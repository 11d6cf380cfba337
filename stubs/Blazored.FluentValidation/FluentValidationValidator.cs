// Stand-in for Blazored.FluentValidation: FluentValidationValidator checks an EditForm's model with a FluentValidation validator (the real library is unavailable).
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Blazored.FluentValidation
{
    /// <summary>
    /// Place inside an EditForm. On form validation and on every field change it validates the
    /// whole model and puts the errors into the EditContext's validation messages.
    /// </summary>
    public class FluentValidationValidator : ComponentBase, IDisposable
    {
        EditContext attached;
        ValidationMessageStore store;

        [CascadingParameter] EditContext CurrentEditContext { get; set; }

        [Inject] IServiceProvider ServiceProvider { get; set; }

        /// <summary>The validator to use. When null, IValidator&lt;ModelType&gt; is taken from DI (none there: the model is not checked).</summary>
        [Parameter] public IValidator Validator { get; set; }

        /// <summary>Accepted for the callers; this stand-in never scans assemblies, it only uses
        /// Validator or DI.</summary>
        [Parameter] public bool DisableAssemblyScanning { get; set; }

        protected override void OnParametersSet()
        {
            if (CurrentEditContext == null)
                throw new InvalidOperationException($"{nameof(FluentValidationValidator)} must be placed inside an EditForm.");
            if (CurrentEditContext == attached)
                return;

            Detach();
            attached = CurrentEditContext;
            store = new ValidationMessageStore(attached);
            attached.OnValidationRequested += OnValidationRequested;
            attached.OnFieldChanged += OnFieldChanged;
        }

        /// <summary>Validates the whole model now and shows the messages; true when valid.</summary>
        public bool Validate()
        {
            attached?.Validate();
            return attached != null && !attached.GetValidationMessages().Any();
        }

        void OnValidationRequested(object sender, ValidationRequestedEventArgs e)
        {
            store.Clear();
            if (GetValidator() is { } validator)
                AddErrors(validator.Validate(NewContext()), null);
            attached.NotifyValidationStateChanged();
        }

        void OnFieldChanged(object sender, FieldChangedEventArgs e)
        {
            // The whole model is validated, but only the changed field's messages are replaced,
            // so untouched fields do not light up while the user types.
            store.Clear(e.FieldIdentifier);
            if (GetValidator() is { } validator)
                AddErrors(validator.Validate(NewContext()), e.FieldIdentifier);
            attached.NotifyValidationStateChanged();
        }

        IValidationContext NewContext() => new ValidationContext<object>(attached.Model);

        /// <summary>The given validator, else IValidator&lt;ModelType&gt; from DI; none (nothing to check) when neither exists.</summary>
        IValidator GetValidator()
            => Validator ?? ServiceProvider.GetService(typeof(IValidator<>).MakeGenericType(attached.Model.GetType())) as IValidator;

        /// <summary>Adds the errors to the store; with onlyField, only the errors for that field.</summary>
        void AddErrors(ValidationResult result, FieldIdentifier? onlyField)
        {
            foreach (var error in result.Errors)
            {
                var field = ToFieldIdentifier(attached.Model, error.PropertyName ?? "");
                if (onlyField == null || field.Equals(onlyField.Value))
                    store.Add(field, error.ErrorMessage);
            }
        }

        /// <summary>
        /// Turns a FluentValidation property path such as "Address.Name" or "Items[2].Price" into
        /// the (owner object, property name) pair that Blazor inputs use. Falls back to the root
        /// model with the full path when the path cannot be followed.
        /// </summary>
        static FieldIdentifier ToFieldIdentifier(object model, string path)
        {
            var owner = model;
            var parts = path.Split('.');
            for (var i = 0; i < parts.Length - 1 && owner != null; i++)
                owner = Step(owner, parts[i]);

            var last = parts[^1];
            if (owner == null || owner.GetType().IsValueType || last.Contains('['))
                return new FieldIdentifier(model, path);
            return new FieldIdentifier(owner, last);
        }

        static object Step(object owner, string part)
        {
            var bracket = part.IndexOf('[');
            var name = bracket < 0 ? part : part[..bracket];
            var value = owner.GetType().GetProperty(name)?.GetValue(owner);
            if (bracket >= 0 && value is IEnumerable items
                && int.TryParse(part[(bracket + 1)..].TrimEnd(']'), out var index))
                value = items.Cast<object>().ElementAtOrDefault(index);
            return value;
        }

        void Detach()
        {
            if (attached == null)
                return;
            attached.OnValidationRequested -= OnValidationRequested;
            attached.OnFieldChanged -= OnFieldChanged;
            store.Clear();
            attached.NotifyValidationStateChanged();
            attached = null;
        }

        public void Dispose() => Detach();
    }
}
