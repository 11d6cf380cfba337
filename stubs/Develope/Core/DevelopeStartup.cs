// Stand-in for the Develope CMS framework: registers the framework's services and maps its endpoints.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Develope.Extensions
{
    public static partial class DevelopeStartup
    {
        /// <summary>Registers the framework: repository, settings and every area's services.</summary>
        public static IServiceCollection AddDevelope(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddHttpContextAccessor();
            addWeb(services, configuration);
            addShop(services, configuration);
            addMembership(services, configuration);
            addAdmin(services, configuration);
            return services;
        }

        /// <summary>Sets the environment, creates the database and maps the framework's endpoints.</summary>
        public static WebApplication UseDevelope(this WebApplication app)
        {
            var env = app.Services.GetRequiredService<IWebHostEnvironment>();
            var webRoot = env.WebRootPath ?? Path.Combine(env.ContentRootPath, "wwwroot");
            Directory.CreateDirectory(webRoot);
            var cmsData = Path.Combine(env.ContentRootPath, "App_Data");
            Directory.CreateDirectory(cmsData);
            Environment.Current = new Environment(env.ContentRootPath, webRoot, cmsData, app.Services);

            var connectionString = app.Configuration.GetConnectionString("Repository") ?? "Data Source=App_Data/garrarex.db";
            var builder = new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder(connectionString);
            if (!Path.IsPathRooted(builder.DataSource) && builder.DataSource != ":memory:")
                builder.DataSource = Path.Combine(env.ContentRootPath, builder.DataSource);
            Contents.RepositoryDbContext.ConnectionString = builder.ToString();
            using (var ctx = Contents.RepositoryDbContext.Create())
                ctx.Database.EnsureCreated();

            useWeb(app);
            useShop(app);
            useMembership(app);
            useAdmin(app);
            return app;
        }

        static partial void addWeb(IServiceCollection services, IConfiguration configuration);
        static partial void addShop(IServiceCollection services, IConfiguration configuration);
        static partial void addMembership(IServiceCollection services, IConfiguration configuration);
        static partial void addAdmin(IServiceCollection services, IConfiguration configuration);
        static partial void useWeb(WebApplication app);
        static partial void useShop(WebApplication app);
        static partial void useMembership(WebApplication app);
        static partial void useAdmin(WebApplication app);
    }
}
