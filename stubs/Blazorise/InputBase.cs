// Stand-in for Blazorise: shared base of the text inputs (TextEdit, MemoEdit) that report their value to the enclosing Validation (the real library is paid).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace Blazorise
{
    public abstract class TextInputBase : ComponentBase
    {
        bool reported;

        /// <summary>The Validation this input belongs to, if any.</summary>
        [CascadingParameter] public Validation ParentValidation { get; set; }

        [Parameter] public string Text { get; set; }
        [Parameter] public EventCallback<string> TextChanged { get; set; }
        [Parameter] public Expression<Func<string>> TextExpression { get; set; }
        [Parameter] public string Placeholder { get; set; }
        [Parameter] public string Class { get; set; }

        /// <summary>Rendered after the input; normally a Feedback.</summary>
        [Parameter] public RenderFragment ChildContent { get; set; }

        /// <summary>Any other attributes (name, id, ...) go onto the HTML element.</summary>
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        protected string CurrentText { get; set; }

        /// <summary>Class plus is-valid / is-invalid from the enclosing Validation.</summary>
        protected string CssClass => ValidationCss.Combine(Class, ParentValidation);

        protected override void OnParametersSet()
        {
            CurrentText = Text;
            ParentValidation?.SetValue(Text, !reported);
            reported = true;
        }

        protected async Task OnInput()
        {
            await TextChanged.InvokeAsync(CurrentText);
            if (ParentValidation != null)
                await ParentValidation.ValueChanged(CurrentText);
        }
    }

    static class ValidationCss
    {
        public static string Combine(string cssClass, Validation validation)
        {
            var state = validation?.Status switch
            {
                ValidationStatus.Success => "is-valid",
                ValidationStatus.Error => "is-invalid",
                _ => null,
            };
            var result = string.Join(" ", new[] { cssClass, state }.Where(s => !string.IsNullOrWhiteSpace(s)));
            return result.Length == 0 ? null : result;
        }
    }
}
