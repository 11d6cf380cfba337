// Stand-in for the Develope CMS framework: cookies and per-visitor state, over the request's cookies or the browser's (JS).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.JSInterop;

namespace Develope.Web.Services
{
    public interface IStateManager
    {
        FrontRequestInfo GetRequestState();
        Task<T> GetCookieAsync<T>(string key, T defaultValue = default);
        Task SetCookieAsync<T>(string key, T value, CookieOptions options = null);
        Task DeleteCookieAsync(string key);
    }

    public class StateManager : IStateManager
    {
        private readonly FrontRequestInfoService requestInfoService;
        private readonly JavascriptService javascriptService;

        public StateManager(FrontRequestInfoService requestInfoService, JavascriptService javascriptService)
        {
            this.requestInfoService = requestInfoService;
            this.javascriptService = javascriptService;
        }

        public FrontRequestInfo GetRequestState() => requestInfoService.RequestInfo;

        public async Task<T> GetCookieAsync<T>(string key, T defaultValue = default)
        {
            var value = await javascriptService.GetCookieAsync(key);
            return string.IsNullOrEmpty(value) ? defaultValue : FrontRequestInfoService.ConvertValue(value, defaultValue);
        }

        public Task SetCookieAsync<T>(string key, T value, CookieOptions options = null)
            => javascriptService.SetCookie(key, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture),
                options ?? new CookieOptions { Path = "/", MaxAge = TimeSpan.FromDays(365) });

        public Task DeleteCookieAsync(string key) => javascriptService.DeleteCookieAsync(key);
    }

    /// <summary>Cookies: the request's when it can still answer, else the browser's through the stand-in's script.</summary>
    public class JavascriptService
    {
        private readonly IJSRuntime jsRuntime;
        private readonly IHttpContextAccessor accessor;
        /// <summary>Cookies set or deleted in this scope (the request or the circuit), seen by later reads.</summary>
        private readonly Dictionary<string, string> written = new();

        public JavascriptService(IJSRuntime jsRuntime, IHttpContextAccessor accessor)
        {
            this.jsRuntime = jsRuntime;
            this.accessor = accessor;
        }

        private HttpContext writableContext
        {
            get
            {
                var ctx = accessor?.HttpContext;
                return ctx != null && !ctx.Response.HasStarted && !ctx.WebSockets.IsWebSocketRequest ? ctx : null;
            }
        }

        public async Task<string> GetCookieAsync(string key)
        {
            lock (written)
                if (written.TryGetValue(key, out var v)) return v;
            var ctx = accessor?.HttpContext;
            if (ctx != null) return ctx.Request.Cookies[key];
            try { return await jsRuntime.InvokeAsync<string>("webTools.getCookie", key); }
            catch (Exception ex) when (ex is InvalidOperationException or JSException or JSDisconnectedException) { return null; }
        }

        public async Task SetCookie(string key, string value, CookieOptions options = null)
        {
            options ??= new CookieOptions { Path = "/" };
            lock (written) written[key] = value;
            var ctx = writableContext;
            if (ctx != null)
            {
                ctx.Response.Cookies.Append(key, value ?? "", options);
                return;
            }
            var maxAge = options.MaxAge?.TotalSeconds ?? (options.Expires.HasValue ? (options.Expires.Value - DateTimeOffset.UtcNow).TotalSeconds : (double?)null);
            try { await jsRuntime.InvokeVoidAsync("webTools.setCookie", key, value ?? "", maxAge, options.Path ?? "/"); }
            catch (Exception ex) when (ex is InvalidOperationException or JSException or JSDisconnectedException) { }
        }

        public Task SetCookieAsync(string key, string value, CookieOptions options = null) => SetCookie(key, value, options);

        public async Task DeleteCookieAsync(string key, CookieOptions options = null)
        {
            lock (written) written[key] = null;
            var ctx = writableContext;
            if (ctx != null)
            {
                ctx.Response.Cookies.Delete(key, new CookieOptions { Path = options?.Path ?? "/" });
                return;
            }
            try { await jsRuntime.InvokeVoidAsync("webTools.deleteCookie", key, options?.Path ?? "/"); }
            catch (Exception ex) when (ex is InvalidOperationException or JSException or JSDisconnectedException) { }
        }
    }
}

namespace Develope.Web.Services
{
    /// <summary>The browser's JS runtime, with a params InvokeAsync so components call it without importing Microsoft.JSInterop.</summary>
    public class DevJSRuntime : IJSRuntime
    {
        private readonly IJSRuntime inner;
        public DevJSRuntime(IJSRuntime inner) { this.inner = inner; }

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, params object[] args) => inner.InvokeAsync<TValue>(identifier, args);

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, System.Threading.CancellationToken cancellationToken, object[] args)
            => inner.InvokeAsync<TValue>(identifier, cancellationToken, args);

        public async ValueTask InvokeVoidAsync(string identifier, params object[] args) => await inner.InvokeVoidAsync(identifier, args);
    }
}
