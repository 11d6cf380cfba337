// Stand-in for the Develope CMS framework: the front's helpers that the shop sees through Develope.Helpers (image tags, fixed labels).
using System.Net;
using Microsoft.AspNetCore.Components;

namespace Develope.Helpers
{
    /// <summary>The fixed label of an enum member (the same as Develope.Web.Helpers.FixLabelAttribute).</summary>
    public class FixLabelAttribute : Develope.Web.Helpers.FixLabelAttribute
    {
        public FixLabelAttribute(string label) : base(label) { }
    }

    /// <summary>Builds an img tag of an image under wwwroot (no resizing in the stand-in).</summary>
    public class ImageTagHelper
    {
        public string Image { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        public string Alt { get; set; }
        public string Title { get; set; }
        public bool Lazy { get; set; }

        public static ImageTagHelper Create(string image, int? width = null, int? height = null, string alt = null, string title = null, bool lazy = false)
            => new ImageTagHelper { Image = image, Width = width, Height = height, Alt = alt, Title = title, Lazy = lazy };

        public ImageTagHelper SetTitle(string title) { Title = title; return this; }

        public MarkupString Render()
        {
            if (string.IsNullOrWhiteSpace(Image)) return (MarkupString)"<span class=\"image-empty\"></span>";
            string a(string name, object value) => value == null ? "" : $" {name}=\"{WebUtility.HtmlEncode(value.ToString())}\"";
            return (MarkupString)($"<img{a("src", Image)}{a("alt", Alt ?? "")}{a("title", Title)}"
                + $"{a("style", Width.HasValue || Height.HasValue ? $"max-width:{Width}px;max-height:{Height}px" : null)}{(Lazy ? " loading=\"lazy\"" : "")} />");
        }

        public override string ToString() => Render().Value;
    }
}
