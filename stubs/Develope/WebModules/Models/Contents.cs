// Stand-in for the Develope CMS framework: the web modules' contents (category tree, banner, parameters, gallery, documents, posted forms) and models.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Develope.Contents;

namespace Develope.WebModules.Models
{
    /// <summary>A category of the tree (ParentTreeUUID links it to its parent; none for a root).</summary>
    public class Tree : ContentBase
    {
        public Tree() : base("Tree") { Repository = "base"; }

        public string Title { get; set; }
        public string Text { get; set; }
        public string Image { get; set; }
        public int? Sequence { get; set; }
        public string ParentTreeUUID { get; set; }
        public bool Published { get; set; } = true;
    }

    public class Banner : ContentBase
    {
        public Banner() : base("Banner") { Repository = "base"; }

        public string Name { get; set; }
        public string Link { get; set; }
        public string Image { get; set; }
        public int? Sequence { get; set; }
        public bool Published { get; set; } = true;
    }

    /// <summary>A product parameter (its name); values are ParameterValue rows.</summary>
    public class Parameter : ContentBase
    {
        public Parameter() : base("Parameter") { Repository = "base"; }

        public string Name { get; set; }
        public int? Sequence { get; set; }
    }

    /// <summary>A parameter's value for the content ParentUUID.</summary>
    public class ParameterValue : ContentBase
    {
        public ParameterValue() : base("ParameterValue") { Repository = "base"; }

        public string Value { get; set; }
        public string ParameterUUID { get; set; }

        [ForeignKey("ParameterUUID")]
        public Parameter Parameter { get; set; }
    }

    /// <summary>An image of the gallery of the content ParentUUID.</summary>
    public class GalleryImage : ContentBase
    {
        public GalleryImage() : base("GalleryImage") { Repository = "base"; }

        public string Title { get; set; }
        public string Text { get; set; }
        public string Image { get; set; }
        public int? Sequence { get; set; }
    }

    /// <summary>A document of the content ParentUUID: a file (FileName) or inline HTML (Text).</summary>
    public class Document : ContentBase
    {
        public Document() : base("Document") { Repository = "base"; }

        public string Title { get; set; }
        public string FileName { get; set; }
        public string Text { get; set; }
        public int? Sequence { get; set; }

        public string GetFileName() => string.IsNullOrEmpty(FileName) ? Title : Path.GetFileName(FileName.Split('?')[0]);
    }

    /// <summary>A form posted on the front (contact form).</summary>
    public class FormPosted : ContentBase
    {
        public FormPosted() : base("FormPosted") { Repository = "base"; }

        public string FormName { get; set; }
        public string SiteName { get; set; }
        public string Url { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Text { get; set; }
    }

    public class TreeModel : Develope.Web.Models.IComponentModel
    {
        public List<Tree> Items { get; set; } = new();
        public Tree Current { get; set; }

        /// <summary>The item is the current one or one of its parents.</summary>
        public bool IsExpanded(Tree item)
        {
            for (var t = Current; t != null; t = Items.FirstOrDefault(it => it.UUID == t.ParentTreeUUID))
                if (t.UUID == item?.UUID) return true;
            return false;
        }

        public bool IsCurrent(Tree item) => item != null && Current?.UUID == item.UUID;
    }

    public class BannerModel : Develope.Web.Models.IComponentModel
    {
        public PagedList<Banner> Items { get; set; }
    }

    public class GalleryModel : Develope.Web.Models.IComponentModel
    {
        public PagedList<GalleryImage> Items { get; set; }
    }
}
