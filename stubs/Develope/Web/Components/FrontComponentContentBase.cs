// Stand-in for the Develope CMS framework: a front component listing or showing contents of one type, with its module config.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using Develope.Contents;
using Develope.Sites;
using Develope.Web.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Develope.Web.Components
{
    public abstract class FrontComponentContentBase<TConfig, TContent> : FrontComponentBase
        where TConfig : FrontComponentConfigBase<TConfig>, new()
        where TContent : ContentBase
    {
        /// <summary>The module's key: its config is the stored TConfig of this key.</summary>
        [Parameter] public string ModuleKey { get; set; }

        public TConfig Config { get; set; }
        /// <summary>The page of items loaded last.</summary>
        public PagedList<TContent> Data { get; protected set; }
        public Func<RepositoryDbContext, IQueryable<TContent>, IQueryable<TContent>> CustomDataSort { get; set; }
        public string EditTitle { get; set; }
        protected string menuTitle { get; set; }
        public bool AllowList { get; set; } = true;
        public bool AllowAdd { get; set; } = true;
        /// <summary>Whether OnInitializedAsync loads the data.</summary>
        protected bool loadDataOnInit { get; set; } = true;

        protected virtual void initConfig()
        {
            if (Config != null) return;
            var key = ModuleKey ?? typeof(TContent).Name.ToLowerInvariant();
            Config = new TConfig { SiteName = site?.FullName ?? "base", ModuleKey = key }.AsActual()
                     ?? new TConfig { SiteName = site?.FullName ?? "base", ModuleKey = key };
        }

        protected override async Task OnInitializedAsync()
        {
            initConfig();
            await base.OnInitializedAsync();
            if (loadDataOnInit) Data = await getData();
        }

        public override async Task Reload()
        {
            Data = await getData();
            await InvokeAsync(StateHasChanged);
        }

        #region data
        protected virtual IQueryable<TContent> customizeSet(RepositoryDbContext ctx, IQueryable<TContent> dbset, bool forDetail) => dbset;

        /// <summary>The UUID of the content these items belong to: the parent module's current item, or the tree's current category.</summary>
        protected virtual string getParentUUID(RepositoryDbContext ctx)
        {
            if (!string.IsNullOrEmpty(Config?.ParentConfig)) return moduleManager.GetParentContentUUID(Config.ParentConfig) ?? "";
            var tree = Config?.GetTreeConfig();
            if (tree == null) return null;
            var uuid = moduleManager.GetParentContentUUID(tree.UUID);
            if (uuid == null)
            {
                var key = frontRequestInfoService.GetRouteValue<string>("UserKey");
                if (!string.IsNullOrEmpty(key) && ctx.Set<Develope.WebModules.Models.Tree>().Any(it => it.UUID == key)) uuid = key;
            }
            return uuid;
        }

        /// <summary>Items of the parent: TreeUUID or a category link (catalog) for contents with a TreeUUID, else ParentUUID.</summary>
        protected virtual IQueryable<TContent> filterParent(RepositoryDbContext ctx, IQueryable<TContent> query, string parentUUID)
        {
            var it = Expression.Parameter(typeof(TContent), "it");
            var treeProp = typeof(TContent).GetProperty("TreeUUID");
            Expression body;
            if (treeProp != null && treeProp.PropertyType == typeof(string))
            {
                var linked = ctx.GetCategoryContents(parentUUID, Develope.WebModules.WebModuleCategories.Catalog);
                body = Expression.OrElse(
                    Expression.Equal(Expression.Property(it, treeProp), Expression.Constant(parentUUID)),
                    Expression.Call(typeof(Queryable), nameof(Queryable.Contains), new[] { typeof(string) }, linked.Expression, Expression.Property(it, nameof(ContentBase.UUID))));
            }
            else body = Expression.Equal(Expression.Property(it, nameof(ContentBase.ParentUUID)), Expression.Constant(parentUUID));
            return query.Where(Expression.Lambda<Func<TContent, bool>>(body, it));
        }

        protected virtual IQueryable<TContent> defaultSort(IQueryable<TContent> query)
            => typeof(TContent).GetProperty("Sequence") != null ? QueryHelper.OrderByProperty(query, "Sequence") : QueryHelper.OrderByProperty(query, nameof(ContentBase.UtcCreationDate));

        /// <summary>Loads a page of the items (page from the URL's page parameter unless given) into Data.</summary>
        protected virtual async Task<PagedList<TContent>> getData(Func<RepositoryDbContext, IQueryable<TContent>, IQueryable<TContent>> filter = null, bool? filterVisibility = true, int? pageIndex = null)
        {
            initConfig();
            using var ctx = RepositoryDbContext.Create(site?.Repository ?? "base");
            var query = customizeSet(ctx, ctx.Set<TContent>(), false);
            var parent = getParentUUID(ctx);
            if (parent != null) query = filterParent(ctx, query, parent);
            if (filter != null) query = filter(ctx, query);
            if (filterVisibility == true) query = QueryHelper.WherePublished(query);
            query = CustomDataSort != null ? CustomDataSort(ctx, query) : defaultSort(query);
            var index = pageIndex ?? rawUrl.GetParam<int>(Config.PageParamName ?? "page", 0);
            Data = new PagedList<TContent>(query, Math.Max(index, 0), Config.PageSize);
            ctx.LoadLists(Data);
            return await Task.FromResult(Data);
        }

        /// <summary>The item named by the route value UserKey (its UUID, else its Code).</summary>
        protected virtual TContent getFromUrlUserKey()
        {
            var key = frontRequestInfoService.GetRouteValue<string>("UserKey");
            if (string.IsNullOrEmpty(key)) return null;
            using var ctx = RepositoryDbContext.Create(site?.Repository ?? "base");
            var query = customizeSet(ctx, ctx.Set<TContent>(), true);
            var item = QueryHelper.WhereEquals(query, nameof(ContentBase.UUID), key).FirstOrDefault();
            if (item == null && typeof(TContent).GetProperty("Code")?.PropertyType == typeof(string))
                item = QueryHelper.WhereEquals(query, "Code", key).FirstOrDefault();
            if (item != null) ctx.LoadLists(new[] { item });
            return item;
        }

        protected virtual Task<TContent> initNewItem(TContent dummy, Func<TContent, TContent> init = null)
            => Task.FromResult(init?.Invoke(dummy) ?? dummy);
        #endregion

        #region rendering helpers
        protected virtual string getContentImage(TContent content) => content?.GetType().GetProperty("Image")?.GetValue(content) as string;

        protected virtual string getContentTitle(TContent content)
            => (content?.GetType().GetProperty("Title") ?? content?.GetType().GetProperty("Name"))?.GetValue(content) as string;

        public virtual string GetItemClass(TContent obj, int index, string prefix)
            => $"{prefix}item {prefix}{index} {prefix}{obj?.UUID}";

        public virtual string GetDetailUrl(TContent obj, Site site = null)
            => obj == null ? "" : Config.GetUrl(obj, site ?? this.site).Value;

        /// <summary>The admin's edit link of the item (nothing for other visitors).</summary>
        public virtual RenderFragment EditItemMenu(TContent obj, RenderFragment extra = null) => builder =>
        {
            if (!isAdmin || obj == null) return;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "edit-menu");
            builder.OpenElement(2, "a");
            builder.AddAttribute(3, "href", $"/admin/{obj.ContentName}/{obj.UUID}");
            builder.AddAttribute(4, "target", "_top");   // a full page load: the admin is no page of the front's router
            builder.AddContent(5, "Upravit" + (string.IsNullOrEmpty(EditTitle) ? "" : " – " + EditTitle));
            builder.CloseElement();
            builder.AddContent(6, extra);
            builder.CloseElement();
        };

        public RenderFragment Image(TContent obj, bool detail = false, string lightboxGroup = null)
        {
            var title = getContentTitle(obj);
            return Image(getContentImage(obj), title, title, null, detail, lightboxGroup);
        }

        /// <summary>The image (sized by the config's preview or detail size), linked to itself for the lightbox when asked.</summary>
        public RenderFragment Image(string image, string title, string alt, string link = null, bool detail = false, string lightboxGroup = null) => builder =>
        {
            var tag = Develope.Helpers.ImageTagHelper.Create(imageService.GetCachedImageUrl(image, detail ? Config?.DetailWidth : Config?.PreviewWidth, detail ? Config?.DetailHeight : Config?.PreviewHeight),
                detail ? Config?.DetailWidth : Config?.PreviewWidth, detail ? Config?.DetailHeight : Config?.PreviewHeight, alt, title, !detail).Render();
            var href = link ?? (lightboxGroup != null || (Config?.Lightbox == true && !string.IsNullOrEmpty(image)) ? image : null);
            if (string.IsNullOrEmpty(href) || string.IsNullOrEmpty(image))
            {
                builder.AddContent(0, tag);
                return;
            }
            builder.OpenElement(1, "a");
            builder.AddAttribute(2, "href", href);
            if (link == null) builder.AddAttribute(3, "data-lightbox", lightboxGroup ?? Config?.UUID);
            builder.AddAttribute(4, "title", title);
            builder.AddContent(5, tag);
            builder.CloseElement();
        };

        /// <summary>Pages as (index, is current).</summary>
        protected virtual IEnumerable<KeyValuePair<int, bool>> getPages(IPagedList list)
        {
            for (int i = 0; i < (list?.TotalPages ?? 0); i++)
                yield return new KeyValuePair<int, bool>(i, i == list.PageIndex);
        }

        /// <summary>Links to the pages (the URL's page parameter), nothing for a single page.</summary>
        public RenderFragment Paging(IPagedList list, string cssClass = "pages") => builder =>
        {
            if (list == null || list.TotalPages <= 1) return;
            var param = Config?.PageParamName ?? "page";
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "paging " + cssClass);
            foreach (var page in getPages(list))
            {
                builder.OpenElement(2, "a");
                builder.SetKey(page.Key);
                builder.AddAttribute(3, "href", rawUrl.ChangeUrl(null, new Dictionary<string, object> { { param, page.Key == 0 ? null : page.Key } }));
                builder.AddAttribute(4, "class", page.Value ? "page selected" : "page");
                builder.AddContent(5, page.Key + 1);
                builder.CloseElement();
            }
            builder.CloseElement();
        };
        #endregion
    }
}
