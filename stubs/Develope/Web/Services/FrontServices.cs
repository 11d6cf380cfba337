// Stand-in for the Develope CMS framework: the front's small services (modals, navigation, modules, 404, labels, images, HTML helpers).
using Develope.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Develope.Contents;
using Develope.Sites;
using Develope.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.JSInterop;

namespace Develope.Web.Services
{
    /// <summary>Prompt, confirm and messages through the browser's own dialogs (the stand-in's script).</summary>
    public class ModalService
    {
        private readonly IJSRuntime js;
        public ModalService(IJSRuntime js) { this.js = js; }

        private async Task<T> call<T>(string name, params object[] args)
        {
            try { return await js.InvokeAsync<T>(name, args); }
            catch (Exception ex) when (ex is InvalidOperationException or JSException or JSDisconnectedException or TaskCanceledException) { return default; }
        }

        public async Task ShowInputAsync<T>(string text, string title, Func<ModalButtonType, T, Task> callback, Func<T, Task<string>> defaultValue = null)
        {
            var initial = defaultValue == null ? "" : await defaultValue(default);
            var result = await call<string>("webTools.prompt", string.IsNullOrEmpty(title) ? text : title + "\n" + text, initial ?? "");
            if (callback == null) return;
            if (result == null) await callback(ModalButtonType.Cancel, default);
            else await callback(ModalButtonType.Ok, FrontRequestInfoService.ConvertValue<T>(result));
        }

        public async Task ShowConfirmAsync(string title, string text, Func<ModalButtonType, Task<bool>> callback)
        {
            var ok = await call<bool>("webTools.confirm", string.IsNullOrEmpty(title) ? text : title + "\n" + text);
            if (callback != null) await callback(ok ? ModalButtonType.Yes : ModalButtonType.No);
        }

        public Task ShowMessageAsync(MessageLevel level, string text, string title = null, bool modal = false, int timeout = 0)
            => call<object>("webTools.alert", string.IsNullOrEmpty(title) ? text : title + "\n" + text);

        public Task ShowExceptionAsync(Exception ex, string text = null, bool modal = false)
            => call<object>("webTools.alert", text ?? ex?.Message);

        public Task ShowSystemLoading() => call<object>("webTools.loading", true);
        public Task HideSystemLoading() => call<object>("webTools.loading", false);
    }

    public class NavigationItem
    {
        public string Key { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public int Order { get; set; }
        public string Group { get; set; }
    }

    /// <summary>The breadcrumb navigation of the current page.</summary>
    public class NavigationService
    {
        public List<NavigationItem> Items { get; } = new();

        public void AddNavigation(string key, string title, string url, int order = 0, string group = null)
        {
            Items.RemoveAll(it => it.Key == key);
            Items.Add(new NavigationItem { Key = key, Title = title, Url = url, Order = order, Group = group });
        }
    }

    /// <summary>Links the modules of one page: the content a module shows (by its config UUID) is the parent of another's.</summary>
    public class ModuleManager
    {
        private readonly Dictionary<string, string> parents = new(StringComparer.OrdinalIgnoreCase);

        public void SetParentContentUUID(string configUUID, string contentUUID)
        {
            if (configUUID != null) parents[configUUID] = contentUUID;
        }

        public string GetParentContentUUID(string configUUID)
            => configUUID != null && parents.TryGetValue(configUUID, out var uuid) ? uuid : null;

        public void Clear() => parents.Clear();
    }

    public class ContextService
    {
        private readonly NavigationManager navigationManager;
        public ContextService(NavigationManager navigationManager) { this.navigationManager = navigationManager; }

        /// <summary>Shows the 404 page (status 404) and ends the module's work: throws NotFoundException.</summary>
        public void NotFound404(string message = null)
        {
            try { navigationManager?.NotFound(); } catch (InvalidOperationException) { }
            throw new NotFoundException(message ?? "Stránka nebyla nalezena.");
        }
    }

    /// <summary>Labels of the sites (and, in the admin, the editables).</summary>
    public partial class EditableService
    {
        /// <summary>The label's text on the site, stored with the default text on first use.</summary>
        public string LabelValue(string key, string defaultValue, string siteName, string group = null, bool front = false)
        {
            if (string.IsNullOrEmpty(key)) return defaultValue;
            var label = new Label(siteName ?? "base", key, defaultValue) { Category = group };
            var actual = label.AsActual();
            if (actual == null)
            {
                label.Save();
                actual = label;
            }
            return actual.Value ?? defaultValue;
        }
    }

    /// <summary>Images under wwwroot; the stand-in serves them as they are (no resizing).</summary>
    public class ImageService
    {
        public bool ImageExist(string image)
        {
            if (string.IsNullOrWhiteSpace(image)) return false;
            if (image.StartsWith("http://") || image.StartsWith("https://")) return true;
            var path = Develope.Environment.Current?.MapVirtualPath(image.Split('?')[0]);
            return path != null && File.Exists(path);
        }

        public string GetCachedImageUrl(string image, int? width = null, int? height = null)
            => string.IsNullOrWhiteSpace(image) ? "" : image;
    }

    public class FrontHtmlService
    {
        private readonly FrontRequestInfoService requestInfoService;
        private readonly EditableService editableService;
        private readonly PageService pageService;

        public FrontHtmlService(FrontRequestInfoService requestInfoService, EditableService editableService, PageService pageService)
        {
            this.requestInfoService = requestInfoService;
            this.editableService = editableService;
            this.pageService = pageService;
        }

        /// <summary>The URL of the page (its FullName) on the site (the current one when null).</summary>
        public string PageUrl(string pageName, Site site, object parameters = null)
        {
            site ??= requestInfoService.GetSite();
            var page = new Page(site, pageName).AsActual() ?? new Page(site, pageName);
            return pageService.GetPageUrl(page, site, parameters);
        }

        /// <summary>The label's text; without a default text a missing label is not created, so the code is shown until it is.</summary>
        public MarkupString GetLabel(string siteName, string code, string defaultValue = null)
            => (MarkupString)((defaultValue == null ? new Develope.Sites.Label(siteName ?? "base", code).AsActual()?.Value ?? code
                : editableService.LabelValue(code, defaultValue, siteName, "front", true)) ?? "");

        public void CheckLabel(string siteName, string code, string defaultValue)
            => editableService.LabelValue(code, defaultValue, siteName, "front", true);

        /// <summary>Takes the page title from the content's Title (or Name).</summary>
        public Task SetSeoForModel(object model)
        {
            var prop = model?.GetType().GetProperty("Title") ?? model?.GetType().GetProperty("Name");
            if (prop?.GetValue(model) is string title && !string.IsNullOrEmpty(title))
                requestInfoService.RequestInfo.Title = title;
            return Task.CompletedTask;
        }

        public static string Encode(string text) => WebUtility.HtmlEncode(text ?? "");
    }
}
