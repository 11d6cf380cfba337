/*
 * Sets up and runs the shop on the Develope framework. It registers the framework first and then
 * puts the shop's own classes in place of several framework services through replace. It also adds
 * the shop's validators, services and admin editables, and registers its content types before the
 * app is built. After Build, it reads the current release system from configuration and maps the
 * framework's middleware and a controller/action route.
 */
using Develope.Extensions;
using Develope.BlazorAdmin;
using Develope.Contents.CMS;
using Develope.Membership.Models;
using GarraRex.Models;
using GarraRex.Models.Contents;
using GarraRex.Services;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection.Extensions;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;

// The framework first, then the shop's services in place of the framework's.
services.AddDevelope(builder.Configuration);
services.AddControllers();

// replace adds registrations instead of removing the framework's, and a single resolve of a
// service gets its last registration, so these calls must stay after AddDevelope.
replace<Develope.Shop.Services.BasketService, CustomBasketService>(services);
replace<Develope.Shop.Services.OrderService, OrderService>(services);
replace<Develope.Shop.Services.OrderDeliveryService, GarraRex.Services.OrderDeliveryService>(services);
replace<Develope.Membership.Services.MembershipService, CustomMembershipService>(services);
replace<Develope.Shop.Services.FrontCurrencyService, CustomFrontCurrencyService>(services);
replace<Develope.Web.Services.PageService, CustomPageService>(services);
replace<Develope.Shop.Services.OrderModelValidator, CustomOrderModelValidator>(services);
// Identity runs every registered password validator, so the framework's validators are removed
// first; otherwise they would still run next to the custom one.
services.RemoveAll<IPasswordValidator<MembershipUser>>();
services.AddScoped<IPasswordValidator<MembershipUser>, CustomPasswordValidator>();
services.AddScoped<FluentValidation.IValidator<CustomMembershipUser>, CustomMembershipUserValidator>();
services.AddScoped<ImportService>();
services.AddScoped<ExportService>();
services.AddScoped<MaintenanceService>();
services.AddScoped<ProductService>();
services.AddScoped<WatchDogService>();
services.AddScoped<CountryService>();
services.AddEditable<GarraRex.Models.Editables.BannerEditable>();
services.AddEditable<GarraRex.Models.Editables.CustomMembershipUserEditable>();
services.AddEditable<GarraRex.Models.Editables.OrderEditable>();
services.AddEditable<GarraRex.Models.Editables.ProductEditable>();
services.AddEditable<GarraRex.Models.Editables.TreeEditable>();

ContentTypes.Register(typeof(Product), typeof(ProductVariant), typeof(ProductPrice), typeof(Tree), typeof(Banner),
    typeof(Parameter), typeof(ParameterValue), typeof(CustomMembershipUser), typeof(PriceList), typeof(WatchDog), typeof(ExportData));

var app = builder.Build();

// AbfSystem.Hacker is used when the key is absent from configuration.
ReleaseConfig.CurrentSystem = app.Configuration.GetValue("ReleaseConfig:CurrentSystem", AbfSystem.Hacker);

app.UseDevelope();
app.MapControllerRoute("default", "{controller}/{action}");

app.Run();

/// <summary>
/// Registers the shop's class under its own type and under the framework's type it replaces, as
/// one instance per scope.
/// </summary>
static void replace<TBase, TImpl>(IServiceCollection services) where TBase : class where TImpl : class, TBase
{
    services.AddScoped<TImpl>();
    // Forwarding to TImpl makes the base type and the shop type give the same instance within one
    // scope.
    services.AddScoped<TBase>(sp => sp.GetRequiredService<TImpl>());
}

public partial class Program { }
