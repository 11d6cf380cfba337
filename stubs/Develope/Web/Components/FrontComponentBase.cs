// Stand-in for the Develope CMS framework: the base of every front component (site, labels, templates, fields, services).
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Security.Claims;
using System.Threading.Tasks;
using Develope.Helpers;
using Develope.Sites;
using Develope.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

namespace Develope.Web.Components
{
    /// <summary>The editor of a field, for RenderField and the admin's forms (Default: by the property's type).</summary>
    public enum FieldEditorType { Default, Text, TextArea, Html, Lookup, Checkbox, Number, Date, Password, Email, Hidden }

    /// <summary>Renders a template's fragments in place of a component's own (content, item, detail).</summary>
    public interface IDevComponentTemplateContent<T>
    {
        RenderFragment<T> TemplateContentRender(FrontComponentBase component);
    }

    public interface IDevComponentTemplateItem<T>
    {
        RenderFragment<T> TemplateItemRender(FrontComponentBase component);
    }

    public interface IDevComponentTemplateDetail<T>
    {
        RenderFragment<T> TemplateDetailRender(FrontComponentBase component);
    }

    /// <summary>A template: given as a module's child content, it registers with the module, which then renders through it.</summary>
    public class TemplateContainer : ComponentBase
    {
        private bool registered;

        [CascadingParameter] public FrontComponentBase ParentComponent { get; set; }

        protected virtual RenderFragment render() => builder => { };

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            await base.SetParametersAsync(parameters);
            if (!registered && ParentComponent != null)
            {
                registered = true;
                ParentComponent.SetTemplate(this);
            }
        }
    }

    public abstract class FrontComponentBase : ComponentBase
    {
        private Site _site;
        private int noRender;

        [Inject] protected FrontRequestInfoService frontRequestInfoService { get; set; }
        [Inject] protected IStateManager stateManager { get; set; }
        [Inject] protected FrontHtmlService frontHtmlService { get; set; }
        [Inject] protected EditableService editableService { get; set; }
        [Inject] protected NavigationManager navigationManager { get; set; }
        [Inject] protected DevJSRuntime jsRuntime { get; set; }
        [Inject] protected ModalService modalService { get; set; }
        [Inject] protected NavigationService navigationService { get; set; }
        [Inject] protected ContextService contextService { get; set; }
        [Inject] protected ModuleManager moduleManager { get; set; }
        [Inject] protected ImageService imageService { get; set; }
        [Inject] protected IHttpContextAccessor httpContextAccessor { get; set; }
        [Inject] protected IConfiguration configuration { get; set; }

        /// <summary>The module's template (a TemplateContainer) and anything else given inside it.</summary>
        [Parameter] public RenderFragment ChildContent { get; set; }

        public TemplateContainer Template { get; private set; }

        public FrontRequestInfo RequestInfo => frontRequestInfoService?.RequestInfo;

        protected Site site
        {
            get => _site ??= frontRequestInfoService?.GetSite();
            set => _site = value;
        }

        protected string rawUrl => frontRequestInfoService?.GetRawUrl() ?? navigationManager?.Uri;

        /// <summary>A signed-in member whose e-mail is in the setting Develope:AdminEmails.</summary>
        protected bool isAdmin
        {
            get
            {
                var user = httpContextAccessor?.HttpContext?.User;
                if (user?.Identity?.IsAuthenticated != true) return false;
                return Develope.Membership.Services.MembershipService.IsAdminEmail(configuration, user.FindFirst(ClaimTypes.Email)?.Value ?? user.Identity.Name);
            }
        }

        internal void SetTemplate(TemplateContainer template)
        {
            Template = template;
            StateHasChanged();
        }

        protected override bool ShouldRender() => noRender == 0;

        /// <summary>Holds back renders until disposed.</summary>
        protected IDisposable withoutRender()
        {
            noRender++;
            return new Release(() => noRender--);
        }

        private sealed class Release : IDisposable
        {
            private Action action;
            public Release(Action action) { this.action = action; }
            public void Dispose() { action?.Invoke(); action = null; }
        }

        public virtual Task Reload() => InvokeAsync(StateHasChanged);

        public virtual string GetEditClasses() => "dev-module " + StringHelper.FormatAsClassname(GetType().Name);

        protected virtual string getPrerenderCacheKey() => null;

        #region templates
        /// <summary>The module's wrapper: its template (child content), then the content through the template when it has one.</summary>
        public RenderFragment RenderContent<TModel>(TModel model, RenderFragment<TModel> render, RenderFragment<TModel> preRender = null) => builder =>
        {
            builder.OpenComponent<CascadingValue<FrontComponentBase>>(0);
            builder.AddComponentParameter(1, "Value", this);
            builder.AddComponentParameter(2, "IsFixed", true);
            builder.AddComponentParameter(3, "ChildContent", ChildContent);
            builder.CloseComponent();
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", GetEditClasses());
            if (preRender != null) builder.AddContent(6, preRender(model));
            builder.AddContent(7, getCustomContentRender(render)(model));
            builder.CloseElement();
        };

        protected virtual RenderFragment<TModel> getCustomContentRender<TModel>(RenderFragment<TModel> render)
            => customRender<TModel, IDevComponentTemplateContent<TModel>>((c, t) => t.TemplateContentRender(c), render);

        /// <summary>The template's fragment when the template implements TTemplate and gives one, else the fallback.</summary>
        protected RenderFragment<TModel> customRender<TModel, TTemplate>(Func<FrontComponentBase, TTemplate, RenderFragment<TModel>> templateRender, RenderFragment<TModel> fallback)
            => model => Template is TTemplate t && templateRender(this, t) is { } custom ? custom(model) : (fallback?.Invoke(model) ?? (b => { }));
        #endregion

        #region labels
        protected string labelValue(string key, string text, string group = "front")
            => editableService.LabelValue(key, text, site?.FullName ?? "base", group ?? "front", true);

        /// <summary>A label of the site (created with the text on first use), as HTML.</summary>
        public MarkupString Label(string key, string text, string group = null) => (MarkupString)(labelValue(key, text, group) ?? "");

        public MarkupString LabelWithLink(string url, string cssClass, string key, string text, string group = null)
            => (MarkupString)$"<a href=\"{WebUtility.HtmlEncode(url ?? "#")}\" class=\"{WebUtility.HtmlEncode(cssClass ?? "")}\">{labelValue(key, text, group)}</a>";

        public MarkupString RawLabel(string key, string text, string group = "front") => (MarkupString)(labelValue(key, text, group) ?? "");

        /// <summary>A label keyed by its own text.</summary>
        public MarkupString RawLabelString(string text, string group = "front", bool front = true)
            => (MarkupString)(labelValue(StringHelper.FormatAsClassname(text ?? ""), text, group) ?? "");
        #endregion

        public RenderFragment ContentLoading(string cssClass = null) => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "content-loading " + (cssClass ?? ""));
            builder.AddContent(2, RawLabelString("Načítám..."));
            builder.CloseElement();
        };

        /// <summary>A labelled editor of the model's property (nested ones too), with the EditForm's validation messages.</summary>
        public RenderFragment RenderField<T>(T model, Expression<Func<T, object>> property, string title, string name = "", string prefix = "", FieldEditorType editorType = default, bool usePlaceholder = false) => builder =>
        {
            builder.OpenComponent<FieldEditor>(0);
            builder.AddComponentParameter(1, nameof(FieldEditor.Model), model);
            builder.AddComponentParameter(2, nameof(FieldEditor.Property), property);
            builder.AddComponentParameter(3, nameof(FieldEditor.Title), string.IsNullOrEmpty(title) ? "" : RawLabelString(title).Value);
            builder.AddComponentParameter(4, nameof(FieldEditor.Name), name);
            builder.AddComponentParameter(5, nameof(FieldEditor.Prefix), prefix);
            builder.AddComponentParameter(6, nameof(FieldEditor.EditorType), editorType);
            builder.AddComponentParameter(7, nameof(FieldEditor.UsePlaceholder), usePlaceholder);
            builder.CloseComponent();
        };
    }
}
