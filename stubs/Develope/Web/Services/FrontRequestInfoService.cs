// Stand-in for the Develope CMS framework: what the current request (or circuit) is about: site, page, route values, URL.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using Develope.Sites;
using Develope.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;

namespace Develope.Web.Services
{
    /// <summary>The site, page and route values of one request, set by the front's host page.</summary>
    public class FrontRequestInfo
    {
        public string SiteName { get; set; } = "base";
        public Site Site { get; set; }
        public Page Page { get; set; }
        /// <summary>The absolute URL of the request.</summary>
        public string Url { get; set; }
        /// <summary>The path without the site prefix, e.g. "katalog/kosik".</summary>
        public string Path { get; set; }
        public string Title { get; set; }
        public Dictionary<string, object> RouteValues { get; set; } = new(StringComparer.OrdinalIgnoreCase);

        public Site GetSite() => Site ??= Develope.Environment.GetService<ISiteManager>()?.GetSite(SiteName) ?? new Site(SiteName ?? "base");
    }

    public class FrontRequestInfoService
    {
        private readonly ISiteManager siteManager;
        private readonly IHttpContextAccessor accessor;
        private readonly NavigationManager navigationManager;
        private readonly Dictionary<string, object> values = new(StringComparer.OrdinalIgnoreCase);
        private FrontRequestInfo requestInfo;
        private readonly TaskCompletionSource<FrontRequestInfo> ready = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public FrontRequestInfoService(ISiteManager siteManager, IHttpContextAccessor accessor, IServiceProvider services)
        {
            this.siteManager = siteManager;
            this.accessor = accessor;
            navigationManager = (NavigationManager)services.GetService(typeof(NavigationManager));
        }

        /// <summary>The request's info; built from the URL when the host page has not set it.</summary>
        public FrontRequestInfo RequestInfo
        {
            get => requestInfo ??= build(currentUrl());
            set { requestInfo = value; ready.TrySetResult(value); }
        }

        /// <summary>Builds the info of an absolute URL: the site by its prefix, the page from pages.json.</summary>
        public FrontRequestInfo Resolve(string url)
        {
            RequestInfo = build(url);
            return requestInfo;
        }

        private FrontRequestInfo build(string url)
        {
            var uri = new Uri(new Uri("http://localhost/"), url ?? "/");
            var site = siteManager.GetSiteByPath(Uri.UnescapeDataString(uri.AbsolutePath), out var rest);
            var info = new FrontRequestInfo { Url = uri.ToString(), Site = site, SiteName = site.FullName, Path = rest };
            var pageService = Develope.Environment.Current == null ? null : Develope.Environment.GetService<PageService>();
            if (pageService != null)
            {
                info.Page = pageService.ResolvePage(rest, site, out var routeValues);
                foreach (var kv in routeValues) info.RouteValues[kv.Key] = kv.Value;
                info.Title = info.Page?.Title;
            }
            return info;
        }

        private string currentUrl()
        {
            try { if (navigationManager != null) return navigationManager.Uri; } catch (InvalidOperationException) { }
            var request = accessor?.HttpContext?.Request;
            return request != null ? request.GetEncodedUrl() : "/";
        }

        public Site GetSite(string siteName = null) => siteName != null ? siteManager.GetSite(siteName) : RequestInfo.GetSite();

        public string GetRawUrl() => RequestInfo.Url;

        public T GetRouteValue<T>(string key, T defaultValue = default)
            => RequestInfo.RouteValues.TryGetValue(key, out var v) ? ConvertValue(v, defaultValue) : defaultValue;

        public T GetValue<T>(string key, T defaultValue = default)
            => values.TryGetValue(key, out var v) ? ConvertValue(v, defaultValue) : defaultValue;

        public void SetValue(string key, object value) => values[key] = value;

        /// <summary>Waits (at most timeout ms) until the host page has set the request's info.</summary>
        public async Task<FrontRequestInfo> GetStateAsync(int timeout = 10000, bool throwOnTimeout = false)
        {
            if (requestInfo != null) return requestInfo;
            var done = await Task.WhenAny(ready.Task, Task.Delay(timeout));
            if (done != ready.Task && throwOnTimeout && requestInfo == null) throw new TimeoutException("The request's state is not known.");
            return RequestInfo;
        }

        public static T ConvertValue<T>(object value, T defaultValue = default)
        {
            if (value is T t) return t;
            if (value == null) return defaultValue;
            try
            {
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (type.IsEnum) return (T)(value is string s ? Enum.Parse(type, s, true) : Enum.ToObject(type, value));
                if (value is string str) return (T)TypeDescriptor.GetConverter(type).ConvertFromInvariantString(str);
                return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception) { return defaultValue; }
        }
    }
}
