// Stand-in for the Develope CMS framework: a front module's settings (App_Data/<config class>s.json, keyed by ModuleKey, shared by all sites).
using System.Linq;
using System.Text.Json.Serialization;
using Develope.Contents;
using Develope.Sites;
using Develope.Web.Helpers;
using Develope.Web.Models;
using Develope.Web.Services;
using Microsoft.AspNetCore.Components;

namespace Develope.Web.Components
{
    public abstract class FrontComponentConfigBase<T> : Develope.Config.Persistable where T : FrontComponentConfigBase<T>, new()
    {
        private string uuid, folderName;

        /// <summary>The site it was asked for (kept, but the settings are shared by all sites).</summary>
        public string SiteName { get; set; } = "base";
        public string ModuleKey { get; set; }
        /// <summary>The module's id (lightbox group, links between modules); the ModuleKey unless set.</summary>
        public string UUID { get => uuid ?? ModuleKey; set => uuid = value; }
        public string FolderName { get => folderName ?? ModuleKey; set => folderName = value; }
        public string Title { get; set; }
        /// <summary>Items on a page; 0 = all.</summary>
        public int PageSize { get; set; } = 12;
        public string PageParamName { get; set; } = "page";
        public bool HasDetail { get; set; } = true;
        /// <summary>The page (FullName) of an item's detail; its route takes the item's key as {UserKey}.</summary>
        public string DetailPage { get; set; }
        public bool Lightbox { get; set; }
        public int? PreviewWidth { get; set; }
        public int? PreviewHeight { get; set; }
        public int? DetailWidth { get; set; }
        public int? DetailHeight { get; set; }
        /// <summary>The module key of the category tree whose current category filters the items.</summary>
        public string TreeModuleKey { get; set; }
        /// <summary>The module key of the gallery of an item.</summary>
        public string GalleryModuleKey { get; set; }
        /// <summary>The UUID of the module whose current item is the parent of these items.</summary>
        public string ParentConfig { get; set; }

        [JsonIgnore] public override string PersistKey => ModuleKey ?? "";

        public Develope.WebModules.Configs.TreeConfig GetTreeConfig()
            => string.IsNullOrEmpty(TreeModuleKey) ? null
               : new Develope.WebModules.Configs.TreeConfig { SiteName = SiteName, ModuleKey = TreeModuleKey }.AsActualOrDefault();

        public Develope.WebModules.Configs.GalleryConfig GetGalleryConfig()
            => new Develope.WebModules.Configs.GalleryConfig { SiteName = SiteName, ModuleKey = GalleryModuleKey ?? ModuleKey + "-Gallery" }.AsActualOrDefault();

        /// <summary>This config as stored, or this one when none is stored.</summary>
        public T AsActualOrDefault() => ((T)this).AsActual() ?? (T)this;

        /// <summary>The key of the item in its detail URL: its UUID.</summary>
        public virtual string GetUserKey(ContentBase content) => content?.UUID;

        /// <summary>The URL of the item's detail on the site (the DetailPage, else the module's own page).</summary>
        public virtual MarkupString GetUrl(ContentBase content, Site site)
        {
            if (content == null) return (MarkupString)"";
            // a config made in code (not read from the store) takes the stored one's detail page
            var pageName = DetailPage ?? ((T)this).AsActual()?.DetailPage ?? ModuleKey;
            var page = new Page(site, pageName).AsActual() ?? new Page(site, pageName) { Route = pageName + "/{UserKey}" };
            return (MarkupString)(PageHelper.GetPageUrl(page, site, new { UserKey = GetUserKey(content) }) ?? "");
        }

        /// <summary>Adds the item (and its parents in the tree) to the page's breadcrumb navigation.</summary>
        public virtual void AddNavigation(NavigationService navigationService, Site site, ContentBase content)
        {
            if (navigationService == null || content == null) return;
            var titleProp = content.GetType().GetProperty("Title") ?? content.GetType().GetProperty("Name");
            var title = titleProp?.GetValue(content) as string;
            if (titleProp != null && site?.Language != null)
            {
                var p = System.Linq.Expressions.Expression.Parameter(typeof(ContentBase));
                var body = System.Linq.Expressions.Expression.Property(System.Linq.Expressions.Expression.Convert(p, content.GetType()), titleProp);
                title = TranslationHelper.GetTranslated(content, System.Linq.Expressions.Expression.Lambda<System.Func<ContentBase, string>>(body, p), site.Language);
            }
            navigationService.AddNavigation(ModuleKey + ":" + content.UUID, title, GetUrl(content, site).Value, navigationService.Items.Count);
        }
    }
}

namespace Develope.WebModules.Configs
{
    using Develope.Web.Components;

    public class TreeConfig : FrontComponentConfigBase<TreeConfig>
    {
        public TreeConfig() { PageSize = 0; }
    }

    public class BannerConfig : FrontComponentConfigBase<BannerConfig>
    {
        public BannerConfig() { PageSize = 0; HasDetail = false; }
    }

    public class GalleryConfig : FrontComponentConfigBase<GalleryConfig>
    {
        public GalleryConfig() { PageSize = 0; HasDetail = false; Lightbox = true; }
    }
}
