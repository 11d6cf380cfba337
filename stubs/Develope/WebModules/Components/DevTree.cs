// Stand-in for the Develope CMS framework: the category tree (menu) and the current category's detail.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Develope.Contents;
using Develope.Web.Components;
using Develope.Web.Helpers;
using Develope.WebModules.Configs;
using Develope.WebModules.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Develope.WebModules.Components
{
    /// <summary>All categories of the tree; the current one is the route's UserKey (its UUID).</summary>
    public class DevTree : FrontComponentContentBase<TreeConfig, Tree>
    {
        [Parameter] public TreeModel Model { get; set; }
        [Parameter] public bool RenderSubTree { get; set; } = true;

        protected override void initConfig()
        {
            ModuleKey ??= "katalog-tree";
            base.initConfig();
        }

        protected override async Task<PagedList<Tree>> getData(Func<RepositoryDbContext, IQueryable<Tree>, IQueryable<Tree>> filter = null, bool? filterVisibility = true, int? pageIndex = null)
        {
            var data = await base.getData(filter, filterVisibility, 0);
            var key = frontRequestInfoService.GetRouteValue<string>("UserKey");
            Model = new TreeModel { Items = data.ToList() };
            Model.Current = string.IsNullOrEmpty(key) ? null : Model.Items.FirstOrDefault(it => it.UUID == key);
            if (Model.Current != null) moduleManager.SetParentContentUUID(Config.UUID, Model.Current.UUID);
            return data;
        }

        /// <summary>The tree has no parent filter of its own.</summary>
        protected override string getParentUUID(RepositoryDbContext ctx) => null;

        /// <summary>The children of the category, or the root categories for null.</summary>
        public IEnumerable<Tree> GetSubItems(Tree parent)
        {
            var items = Model?.Items ?? new List<Tree>();
            var ids = new HashSet<string>(items.Select(it => it.UUID));
            return items.Where(it => parent == null
                    ? string.IsNullOrEmpty(it.ParentTreeUUID) || !ids.Contains(it.ParentTreeUUID)
                    : it.ParentTreeUUID == parent.UUID)
                .OrderBy(it => it.Sequence ?? int.MaxValue).ThenBy(it => it.Title).ToList();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
            => builder.AddContent(0, RenderContent<TreeModel>(Model, RenderComponent));

        public virtual RenderFragment RenderComponent(TreeModel model) => builder =>
        {
            builder.OpenElement(0, "ul");
            builder.AddAttribute(1, "class", "tree");
            foreach (var item in GetSubItems(null)) builder.AddContent(2, renderItem(item));
            builder.CloseElement();
        };

        protected virtual RenderFragment renderItem(Tree item) => builder =>
        {
            var children = GetSubItems(item).ToList();
            builder.OpenElement(0, "li");
            builder.SetKey(item.UUID);
            builder.AddAttribute(1, "class", GetItemClass(item, 0, "tree-") + (Model.IsExpanded(item) ? " expanded" : "") + (Model.IsCurrent(item) ? " current" : ""));
            builder.OpenElement(2, "a");
            builder.AddAttribute(3, "href", GetDetailUrl(item));
            builder.AddContent(4, item.GetTranslated(it => it.Title, site?.Language));
            builder.CloseElement();
            if (children.Count > 0 && (RenderSubTree || Model.IsExpanded(item)))
            {
                builder.OpenElement(5, "ul");
                builder.AddAttribute(6, "class", "subtree");
                foreach (var child in children) builder.AddContent(7, renderItem(child));
                builder.CloseElement();
            }
            builder.CloseElement();
        };
    }

    /// <summary>The current category (title, image, text, subcategories) or the root categories; templates give IDevComponentTemplateDetail.</summary>
    public class DevTreeDetail : DevTree
    {
        protected override RenderFragment<TModel> getCustomContentRender<TModel>(RenderFragment<TModel> render)
            => customRender<TModel, IDevComponentTemplateDetail<TModel>>((c, t) => t.TemplateDetailRender(c), render);

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            if (Model?.Current != null)
            {
                await frontHtmlService.SetSeoForModel(Model.Current);
                Config.AddNavigation(navigationService, site, Model.Current);
            }
        }

        public override RenderFragment RenderComponent(TreeModel model) => builder =>
        {
            var current = model?.Current;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tree-detail");
            if (current != null)
            {
                builder.OpenElement(2, "h1");
                builder.AddContent(3, current.GetTranslated(it => it.Title, site?.Language));
                builder.CloseElement();
                builder.AddContent(4, Image(current));
                builder.AddContent(5, (MarkupString)(current.GetTranslated(it => it.Text, site?.Language) ?? ""));
            }
            builder.OpenElement(6, "ul");
            builder.AddAttribute(7, "class", "tree-subitems");
            foreach (var item in GetSubItems(current))
            {
                builder.OpenElement(8, "li");
                builder.SetKey(item.UUID);
                builder.OpenElement(9, "a");
                builder.AddAttribute(10, "href", GetDetailUrl(item));
                builder.AddContent(11, item.GetTranslated(it => it.Title, site?.Language));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        };
    }
}
