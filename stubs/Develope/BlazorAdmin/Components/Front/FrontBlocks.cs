// Stand-in for the Develope admin framework: the front's editable texts (a site label, an HTML block), kept as site labels.
using System.Collections.Generic;
using System.Linq;
using Develope.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Develope.BlazorAdmin.Components.Front
{
    /// <summary>The site's label <see cref="Name"/> (HTML), created with <see cref="Value"/>; "{name}" placeholders are filled from FormatingParameters' properties.</summary>
    public class DevLabel : ComponentBase
    {
        [Parameter] public string Name { get; set; }
        [Parameter] public string Category { get; set; }
        [Parameter] public string Value { get; set; }
        [Parameter] public object FormatingParameters { get; set; }
        [Parameter] public string SiteName { get; set; }

        [Inject] protected EditableService editableService { get; set; }
        [Inject] protected FrontRequestInfoService requestInfoService { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var site = SiteName ?? requestInfoService.GetSite()?.FullName ?? "base";
            var text = editableService.LabelValue(Name, Value ?? Name, site, Category, true) ?? "";
            if (FormatingParameters != null)
                foreach (var p in FormatingParameters.GetType().GetProperties())
                    text = text.Replace("{" + p.Name + "}", p.GetValue(FormatingParameters)?.ToString() ?? "");
            builder.AddMarkupContent(0, text);
        }
    }

    /// <summary>A block of HTML edited in the admin, stored as the site label "HtmlBlock.&lt;Name&gt;".</summary>
    public class DevHtmlBlock : ComponentBase
    {
        [Parameter] public string Name { get; set; }
        [Parameter] public string SiteName { get; set; }

        [Inject] protected EditableService editableService { get; set; }
        [Inject] protected FrontRequestInfoService requestInfoService { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var site = SiteName ?? requestInfoService.GetSite()?.FullName ?? "base";
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "html-block html-block-" + Name);
            builder.AddMarkupContent(2, editableService.LabelValue("HtmlBlock." + Name, "", site, "html", true) ?? "");
            builder.CloseElement();
        }
    }
}
