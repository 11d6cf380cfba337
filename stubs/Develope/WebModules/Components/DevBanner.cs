// Stand-in for the Develope CMS framework: banners and the gallery of a content.
using System;
using System.Linq;
using System.Threading.Tasks;
using Develope.Contents;
using Develope.Web.Components;
using Develope.WebModules.Configs;
using Develope.WebModules.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Develope.WebModules.Components
{
    public class DevBanner : FrontComponentContentBase<BannerConfig, Banner>
    {
        [Parameter] public BannerModel Model { get; set; }

        protected override void initConfig()
        {
            ModuleKey ??= "banners";
            base.initConfig();
        }

        protected override async Task<PagedList<Banner>> getData(Func<RepositoryDbContext, IQueryable<Banner>, IQueryable<Banner>> filter = null, bool? filterVisibility = true, int? pageIndex = null)
        {
            Model ??= new BannerModel();
            Model.Items = await base.getData(filter, filterVisibility, pageIndex);
            return Model.Items;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
            => builder.AddContent(0, RenderContent(Model, renderComponent()));

        protected virtual RenderFragment<BannerModel> renderComponent() => model => builder =>
        {
            var i = 0;
            foreach (var item in model?.Items ?? Enumerable.Empty<Banner>())
                builder.AddContent(0, renderItem(item, i++));
        };

        protected virtual RenderFragment renderItem(Banner obj, int index) => builder =>
        {
            builder.OpenElement(0, "div");
            builder.SetKey(obj.UUID);
            builder.AddAttribute(1, "class", GetItemClass(obj, index, "banner-"));
            builder.AddContent(2, EditItemMenu(obj));
            builder.AddContent(3, Image(obj.Image, obj.Name, obj.Name, string.IsNullOrEmpty(obj.Link) ? null : obj.Link));
            builder.CloseElement();
        };
    }

    /// <summary>The images whose parent is the current item of the module ParentConfig (e.g. the product of the detail).</summary>
    public class DevGallery : FrontComponentContentBase<GalleryConfig, GalleryImage>
    {
        [Parameter] public GalleryModel Model { get; set; }
        [Parameter] public string FolderName { get; set; }
        [Parameter] public string ParentConfig { get; set; }
        [Parameter] public bool HideOnEmpty { get; set; }
        [Parameter] public RenderFragment<Tuple<FrontComponentConfigBase<GalleryConfig>, object>> PreComponent { get; set; }

        protected override void initConfig()
        {
            ModuleKey ??= "gallery";
            base.initConfig();
            if (!string.IsNullOrEmpty(FolderName)) Config.FolderName = FolderName;
            if (!string.IsNullOrEmpty(ParentConfig)) Config.ParentConfig = ParentConfig;
        }

        protected override async Task<PagedList<GalleryImage>> getData(Func<RepositoryDbContext, IQueryable<GalleryImage>, IQueryable<GalleryImage>> filter = null, bool? filterVisibility = true, int? pageIndex = null)
        {
            Model ??= new GalleryModel();
            Model.Items = await base.getData(filter, filterVisibility, 0);
            return Model.Items;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (HideOnEmpty && (Model?.Items == null || Model.Items.Count == 0)) return;
            builder.AddContent(0, RenderContent(Model, renderComponent(),
                PreComponent == null ? null : m => PreComponent(Tuple.Create((FrontComponentConfigBase<GalleryConfig>)Config, (object)m))));
        }

        protected virtual RenderFragment<GalleryModel> renderComponent() => model => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "gallery");
            var i = 0;
            foreach (var item in model?.Items ?? Enumerable.Empty<GalleryImage>())
            {
                builder.OpenElement(2, "div");
                builder.SetKey(item.UUID);
                builder.AddAttribute(3, "class", GetItemClass(item, i++, "gallery-"));
                builder.AddContent(4, Image(item.Image, item.Title, item.Title, null, false, Config.UUID));
                builder.CloseElement();
            }
            builder.CloseElement();
        };
    }
}
