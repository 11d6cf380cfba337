/*
 * Supplies the detail and content templates that a tree (category) component uses to render a
 * TreeModel. TemplateDetailRender casts the component to DevTreeDetail and shows either the
 * current category, with its image, text, share link and optionally its children, or the list of
 * root categories when none is current. TemplateContentRender casts the component to DevTree and
 * draws the navigation list: one link for each special tree from ProductService, then every root
 * category. Both walk children recursively through the private item renderers, which ask the
 * component for each item's sub items, CSS class, detail URL and edit menu.
 */
using System.Linq;

using Develope.Helpers;
using Develope.Web.Components;
using Develope.Web.Helpers;
using Develope.Web.Services;
using Develope.WebModules.Components;
using Develope.WebModules.Models;
using GarraRex.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GarraRex.Components.CustomTemplates
{
    /// <summary>
    /// Implementing both template interfaces lets one class serve both detail and content rendering
    /// for TreeModel.
    /// </summary>
    public class TreeCustom : TemplateContainer, IDevComponentTemplateDetail<TreeModel>, IDevComponentTemplateContent<TreeModel>
    {
        [Inject]
        private ProductService productService { get; set; }

        [Inject]
        private FrontHtmlService frontHtmlService { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Renders what the inherited render() returns; the tree markup itself comes from the
            // template methods below.
            builder.AddContent(0, render());
        }

        public RenderFragment<TreeModel> TemplateDetailRender(FrontComponentBase component)
        {
            return model =>
            {
                // The cast runs each time the template is applied to a model; a component of
                // another type throws InvalidCastException.
                var comp = (DevTreeDetail)component;

                return builder =>
                {
                    builder.OpenElement(1, "div");

                    // With a current category the detail view is shown; with none, the root
                    // categories are listed instead.
                    if (model.Current != null)
                    {
                        // The title is taken in the site's language; the null-conditional chain
                        // passes a null language when RequestInfo or the site is missing.
                        string title = TranslationHelper.GetTranslated<string, Tree>(model.Current, it => it.Title, comp.RequestInfo?.GetSite()?.Language);

                        builder.OpenElement(2, "div");
                        builder.AddAttribute(3, "class", "kategorie-detail edit-hover");
                        builder.AddContent(4, comp.EditItemMenu(model.Current, null));

                        // The image block is skipped entirely when the category has no image, so
                        // no empty wrapper is emitted.
                        if (!string.IsNullOrEmpty(model.Current.Image))
                        {
                            builder.OpenElement(5, "div");
                            builder.AddAttribute(6, "class", "kategorie-detail-img");
                            builder.AddContent(7, comp.Image(model.Current, false, null));
                            builder.CloseElement();
                        }

                        builder.OpenElement(8, "div");
                        builder.AddAttribute(9, "class", "tree-detail-txt");

                        builder.OpenElement(10, "h1");
                        builder.AddAttribute(11, "class", "title");
                        builder.AddContent(12, title);
                        builder.CloseElement();
                        builder.AddMarkupContent(13, "\r\n                        ");

                        builder.OpenElement(14, "div");
                        builder.AddAttribute(15, "class", "category-text");
                        // Cast to MarkupString so the category text is inserted as raw HTML,
                        // whereas the title above goes through AddContent as a string and is
                        // HTML-encoded.
                        builder.AddContent(16, (MarkupString)TranslationHelper.GetTranslated<string, Tree>(model.Current, it => it.Text, comp.RequestInfo?.GetSite()?.Language));
                        builder.CloseElement();
                        builder.AddMarkupContent(17, "\r\n                        ");

                        builder.OpenElement(18, "a");
                        // The share link points Facebook's sharer at the current request URL.
                        builder.AddAttribute(19, "href", "https://www.facebook.com/sharer/sharer.php?u=" + comp.RequestInfo.Url);
                        builder.AddAttribute(20, "target", "_blank");
                        builder.AddAttribute(21, "class", "share");
                        builder.AddContent(22, comp.Label("facebook-share", "Sdílet na Facebook", "front"));
                        builder.CloseElement();

                        builder.CloseElement();
                        builder.AddMarkupContent(23, "\r\n                    <div class=\"cl\"></div>");
                        builder.CloseElement();

                        // Children are listed only when the component asks for the sub tree and
                        // the category actually has some; otherwise no wrapper list is emitted.
                        if (comp.RenderSubTree)
                        {
                            var subItems = comp.GetSubItems(model.Current);
                            if (subItems.Any())
                            {
                                builder.OpenElement(24, "div");
                                builder.AddAttribute(25, "class", "tree-subitems");
                                builder.OpenElement(26, "ul");
                                foreach (var subItem in subItems)
                                {
                                    builder.AddContent(27, renderSubtreeItem(comp, subItem));
                                }
                                builder.CloseElement();
                                builder.CloseElement();
                            }
                        }
                    }
                    else
                    {
                        // Passing null asks the component for the top-level categories.
                        var rootItems = comp.GetSubItems(null);
                        if (!rootItems.Any())
                        {
                            // An empty root set shows a fixed notice instead of an empty
                            // container.
                            builder.AddMarkupContent(28, "<div class=\"no-items\">Nebyla nalezena žádná kategorie.</div>");
                        }
                        else
                        {
                            builder.OpenElement(29, "div");
                            builder.AddAttribute(30, "class", "tree-subitems tree-root-items");
                            foreach (var rootItem in rootItems)
                            {
                                builder.AddContent(31, renderSubtreeItem(comp, rootItem));
                            }
                            builder.CloseElement();
                        }
                    }

                    builder.CloseElement();
                    builder.AddMarkupContent(32, "\r\n");
                };
            };
        }

        /// <summary>
        /// Builds one category tile (image and title link) and, recursively, a nested list of its
        /// children; the model, children and title are resolved when the fragment is created, not
        /// when it renders.
        /// </summary>
        private RenderFragment renderSubtreeItem(Develope.WebModules.Components.DevTree comp, Tree item)
        {
            var model = comp.Model;
            var data = comp.GetSubItems(item);
            string title = TranslationHelper.GetTranslated<string, Tree>(item, it => it.Title, comp.RequestInfo?.GetSite()?.Language);

            return builder =>
            {
                builder.OpenElement(33, "li");
                // Example: if GetItemClass returns "tree-x" and the item is expanded but not
                // current, the class is "tree-x expanded  edit-hover", with a double space left by
                // the empty current part.
                builder.AddAttribute(34, "class", comp.GetItemClass(item, 0, "tree-").ToString() + " " + (model.IsExpanded(item) ? "expanded" : "") + " " + (model.IsCurrent(item) ? "current" : "") + " edit-hover");
                // Keying on the item UUID lets the diff match list items by identity when the tree
                // changes; the key applies to the li just opened.
                builder.SetKey(item.UUID);
                builder.AddContent(35, comp.EditItemMenu(item, null));
                builder.AddMarkupContent(36, "\r\n\r\n        ");

                builder.OpenElement(37, "a");
                builder.AddAttribute(38, "href", (object)comp.GetDetailUrl(item, comp.RequestInfo.GetSite()));

                builder.OpenElement(39, "span");
                builder.AddAttribute(40, "class", "kategorie-item-img");
                // The image is requested at 320 by 200, and the translated title is passed to the
                // image helper and set again as its title.
                builder.AddContent(41, ImageTagHelper.Create(item.Image, 320, 200, title, title, true).SetTitle(title).Render());
                builder.CloseElement();
                builder.AddMarkupContent(42, "\r\n            ");

                builder.OpenElement(43, "span");
                builder.AddAttribute(44, "class", "kategorie-item-title");
                builder.AddContent(45, title);
                builder.CloseElement();

                builder.CloseElement();

                // Recursion ends at items whose GetSubItems is empty; each level calls GetSubItems
                // once per item.
                if (data.Any())
                {
                    builder.OpenElement(46, "ul");
                    builder.AddAttribute(47, "class", "subtree");
                    foreach (var child in data)
                    {
                        // The nested call reuses the same sequence numbers, which is valid because
                        // each fragment added with AddContent forms its own render-tree region.
                        builder.AddContent(48, renderSubtreeItem(comp, child));
                    }
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.AddMarkupContent(49, "\r\n");
            };
        }

        public RenderFragment<TreeModel> TemplateContentRender(FrontComponentBase component)
        {
            // Unlike in the detail template, the cast and the root-item query happen once, when
            // the template is built, so every render of this fragment uses the same root list.
            var comp = (Develope.WebModules.Components.DevTree)component;
            var rootItems = comp.GetSubItems(null);

            return model => builder =>
            {
                builder.OpenElement(50, "div");
                builder.OpenElement(51, "ul");
                builder.AddAttribute(52, "class", "tree");

                // Special trees come first, each linking to the page "katalog/<name>" and carrying
                // the class "tree-<name>".
                foreach (string specialTree in productService.GetSpecialTrees())
                {
                    builder.OpenElement(53, "li");
                    builder.AddAttribute(54, "class", "tree-" + specialTree);
                    builder.AddContent(55, comp.LabelWithLink(frontHtmlService.PageUrl("katalog/" + specialTree, comp.RequestInfo.GetSite(), null), "", specialTree, specialTree, "front"));
                    builder.CloseElement();
                }

                foreach (var rootItem in rootItems)
                {
                    builder.AddContent(56, renderTreeItem(comp, rootItem));
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(57, "\r\n");
            };
        }

        /// <summary>
        /// Navigation variant of renderSubtreeItem: title only, no image, and it reads Model from
        /// the component on each render instead of capturing it when the fragment is created.
        /// </summary>
        private RenderFragment renderTreeItem(Develope.WebModules.Components.DevTree comp, Tree item)
        {
            var data = comp.GetSubItems(item);
            string title = TranslationHelper.GetTranslated<string, Tree>(item, it => it.Title, comp.RequestInfo?.GetSite()?.Language);

            return builder =>
            {
                builder.OpenElement(58, "li");
                builder.AddAttribute(59, "class", comp.GetItemClass(item, 0, "tree-").ToString() + " " + (comp.Model.IsExpanded(item) ? "expanded" : "") + " " + (comp.Model.IsCurrent(item) ? "current" : "") + " edit-hover");
                builder.SetKey(item.UUID);
                builder.AddContent(60, comp.EditItemMenu(item, null));
                builder.AddMarkupContent(61, "\r\n        ");

                builder.OpenElement(62, "a");
                builder.AddAttribute(63, "href", (object)comp.GetDetailUrl(item, comp.RequestInfo.GetSite()));
                builder.OpenElement(64, "span");
                builder.AddContent(65, title);
                builder.CloseElement();
                builder.CloseElement();

                if (data.Any())
                {
                    builder.OpenElement(66, "ul");
                    builder.AddAttribute(67, "class", "subtree");
                    foreach (var child in data)
                    {
                        builder.AddContent(68, renderTreeItem(comp, child));
                    }
                    builder.CloseElement();
                }

                builder.CloseElement();
            };
        }
    }
}
