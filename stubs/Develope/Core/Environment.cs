// Stand-in for the Develope CMS framework: the running application's paths and services.
using System;
using System.IO;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Develope
{
    public class Environment
    {
        public static Environment Current { get; set; }

        public Environment(string contentRootPath, string webRootPath, string cmsDataPhysicalPath, IServiceProvider services)
        {
            ContentRootPath = contentRootPath;
            WebRootPath = webRootPath;
            CmsDataPhysicalPath = cmsDataPhysicalPath;
            Services = services;
        }

        public string ContentRootPath { get; }
        public string WebRootPath { get; }
        public string CmsDataPhysicalPath { get; }
        public IServiceProvider Services { get; }

        /// <summary>Maps "/files/..." (or "~/files/...") to the file under wwwroot.</summary>
        public string MapVirtualPath(string virtualPath)
        {
            var relative = virtualPath.TrimStart('~').TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
            return Path.Combine(WebRootPath, relative);
        }

        /// <summary>A service of the current request, or of the application outside a request.</summary>
        public static T GetService<T>()
        {
            var provider = Current.Services;
            var requestServices = provider.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices;
            return (requestServices ?? provider).GetService<T>();
        }
    }

}

namespace Develope.Core.Helpers
{
    public static class CmsEnvironment
    {
        public static Develope.Environment Current => Develope.Environment.Current;
    }
}
