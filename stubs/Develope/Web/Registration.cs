// Stand-in for the Develope CMS framework: registers the front (sites, pages, labels, translations, mails) and maps the host page.
using Develope.Contents.CMS;
using System;
using System.Linq;
using System.Reflection;
using Develope.Config;
using Develope.Contents;
using Develope.Sites;
using Develope.Web.EventBus;
using Develope.Web.Models;
using Develope.Web.Services;
using Develope.WebModules.Models;
using Develope.WebModules.Services;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;

namespace Develope.Extensions
{
    public static partial class DevelopeStartup
    {
        static partial void addWeb(IServiceCollection services, IConfiguration configuration)
        {
            ContentTypes.Register(typeof(LangTranslation), typeof(Language), typeof(Tree), typeof(Banner), typeof(Parameter),
                typeof(ParameterValue), typeof(GalleryImage), typeof(Document), typeof(FormPosted));

            services.AddRazorComponents().AddInteractiveServerComponents();
            services.TryAddEnumerable(ServiceDescriptor.Singleton<MatcherPolicy, Develope.Web.Host.FrontPagePolicy>());
            services.AddSingleton<ISiteManager, SiteManager>();
            services.AddScoped<FrontRequestInfoService>();
            services.AddScoped<JavascriptService>();
            services.AddScoped<DevJSRuntime>();
            services.AddScoped<IStateManager, StateManager>();
            services.AddScoped<ModalService>();
            services.AddScoped<NavigationService>();
            services.AddScoped<ModuleManager>();
            services.AddScoped<ContextService>();
            services.AddScoped<EditableService>();
            services.AddScoped<ImageService>();
            services.AddScoped<PageService>();
            services.AddScoped<FrontHtmlService>();
            services.AddScoped<TranslationService>();
            services.AddScoped<MessageService>();
            services.AddScoped<SearchService>();
            services.AddScoped<PostedFormService>();
            services.AddScoped<IScopedEventBus, ScopedEventBus>();
        }

        static partial void useWeb(WebApplication app)
        {
            // wwwroot's files (images under /files) and the build's static assets (blazor.web.js, _content/Develope/...) in any
            // environment, served before routing so the front's catch-all page does not take their paths
            if (!app.Environment.IsDevelopment())
                Microsoft.AspNetCore.Hosting.StaticWebAssets.StaticWebAssetsLoader.UseStaticWebAssets(app.Environment, app.Configuration);
            app.UseStaticFiles();
            // the web root made at start (a fresh content root has none when the host reads it): imported images
            app.UseStaticFiles(new StaticFileOptions { FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(Develope.Environment.Current.WebRootPath) });
            app.UseRouting();
            if (app.Services.GetService<IAuthenticationSchemeProvider>() != null) app.UseAuthentication();
            if (app.Services.GetService<IAuthorizationHandlerProvider>() != null) app.UseAuthorization();
            app.UseAntiforgery();

            var components = app.MapRazorComponents<Develope.Web.Host.App>().AddInteractiveServerRenderMode();
            var entry = Assembly.GetEntryAssembly();
            try
            {
                if (entry != null && entry != typeof(DevelopeStartup).Assembly && entry.GetTypes().Any(t => t.IsDefined(typeof(Microsoft.AspNetCore.Components.RouteAttribute), false)))
                    components.AddAdditionalAssemblies(entry);
            }
            catch (ReflectionTypeLoadException) { }
        }
    }
}
