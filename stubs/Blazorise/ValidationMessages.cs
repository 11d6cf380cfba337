// Stand-in for Blazorise: ValidationNone, ValidationSuccess and ValidationError show their content only while the enclosing Validation has that status (the real library is paid).
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise
{
    public abstract class ValidationStatusContent : ComponentBase
    {
        [CascadingParameter] public Validation ParentValidation { get; set; }

        [Parameter] public RenderFragment ChildContent { get; set; }

        protected abstract ValidationStatus ShownFor { get; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if ((ParentValidation?.Status ?? ValidationStatus.None) == ShownFor)
                builder.AddContent(0, ChildContent);
        }
    }

    public class ValidationNone : ValidationStatusContent
    {
        protected override ValidationStatus ShownFor => ValidationStatus.None;
    }

    public class ValidationSuccess : ValidationStatusContent
    {
        protected override ValidationStatus ShownFor => ValidationStatus.Success;
    }

    public class ValidationError : ValidationStatusContent
    {
        protected override ValidationStatus ShownFor => ValidationStatus.Error;
    }
}
