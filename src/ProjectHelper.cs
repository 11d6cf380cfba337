using Develope.Helpers;
using Develope.Sites;
using Develope.Web.Services;
using Microsoft.AspNetCore.Components;

namespace GarraRex
{
    /// <summary>
    /// The shop's texts through the site's labels, and the site's language.
    /// </summary>
    public static class ProjectHelper
    {
        /// <summary>
        /// The site's label for the text (created with the text itself on first use), as raw markup.
        /// </summary>
        public static MarkupString RawLabelString(Site site, string value)
        {
            var editableService = Develope.Environment.GetService<EditableService>();
            return (MarkupString)editableService.LabelValue(StringHelper.FormatAsClassname(value), value, site.FullName, "front", true);
        }

        /// <summary>
        /// The language code of the site, e.g. "en" for "base~en"; the base site when none is given.
        /// </summary>
        public static string GetLang(string siteName)
        {
            return new Site(siteName ?? "base").AsActual()?.Language;
        }
    }
}
