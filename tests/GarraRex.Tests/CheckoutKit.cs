using System.Security.Claims;
using Bunit;
using Develope.Contents;
using Develope.Web.Services;
using GarraRex.Models.Contents;
using GarraRex.Services;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace GarraRex.Tests;

/// <summary>
/// One visitor of the shop for a test: a DI scope of the running program (its own basket and
/// order model), the request's URL and cookies, optionally a signed-in member, and a bunit context
/// whose components get the program's real services; those that call JS (dialogs, cookies) get bunit's.
/// </summary>
public sealed class Visitor : IDisposable
{
    private readonly IServiceScope scope;
    public BunitContext Bunit { get; } = new();
    public DefaultHttpContext Http { get; }

    public Visitor(ShopFactory shop, string url = "/katalog/objednavka", Develope.Membership.Models.MembershipUser member = null, string cookie = null)
    {
        scope = shop.Services.CreateScope();
        // Develope.Environment.GetService resolves through the request's services.
        var http = Http = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
        if (member != null)
            http.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, member.UUID), new Claim(ClaimTypes.Name, member.UserName)],
                CookieAuthenticationDefaults.AuthenticationScheme));
        if (cookie != null) http.Request.Headers.Cookie = cookie;
        var accessor = Get<IHttpContextAccessor>();
        accessor.HttpContext = http;
        Get<FrontRequestInfoService>().Resolve("http://localhost" + url);
        Bunit.JSInterop.Mode = JSRuntimeMode.Loose;
        Bunit.Services.AddScoped<DevJSRuntime>();
        Bunit.Services.AddScoped<ModalService>();
        Bunit.Services.AddScoped(sp => new JavascriptService(sp.GetRequiredService<IJSRuntime>(), accessor));
        Bunit.Services.AddScoped(sp => new WatchDogService(accessor, sp.GetRequiredService<JavascriptService>(), Get<ProductService>(), Get<MessageService>()));
        // A component's own IServiceProvider is bunit's, which does not look further for the program's validators.
        Bunit.Services.AddScoped(sp => Get<FluentValidation.IValidator<CustomMembershipUser>>());
        Bunit.Services.AddFallbackServiceProvider(scope.ServiceProvider);
        Bunit.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().NavigateTo(url);
    }

    public T Get<T>() where T : notnull => scope.ServiceProvider.GetRequiredService<T>();

    public string Uri => Bunit.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().Uri;

    public string[] Alerts => Bunit.JSInterop.Invocations["webTools.alert"].Select(it => it.Arguments[0]?.ToString()).ToArray();

    public void Dispose()
    {
        Get<IHttpContextAccessor>().HttpContext = null;
        Bunit.Dispose();
        scope.Dispose();
    }
}

public static class Seed
{
    /// <summary>A published product (prices in CZK, VAT 21 %) with a unique code.</summary>
    public static Product Product(string code, decimal price, decimal weight = 1, bool oversize = false)
    {
        using var db = RepositoryDbContext.Create();
        return db.Save(new Product
        {
            FolderName = "Shop~Products", Title = "Výrobek " + code, Code = code, ImportId = code, Price = price,
            PriceWithVat = Math.Round(price * 1.21m, 2), VatRate = 0.21m, Weight = weight, OverSize = oversize, Amount = 10,
        });
    }

    public static List<ExportData> Queued(string uuid)
    {
        using var db = RepositoryDbContext.Create();
        return db.Set<ExportData>().Where(it => it.ParentUUID == uuid).ToList();
    }

    /// <summary>An order of one product saved through the shop's order service (Czech post, the given payment).</summary>
    public static async Task<Develope.Shop.Models.Order> Order(Visitor v, string code, int payment, string memberUUID = null)
    {
        var product = Product(code, 500);
        var orders = v.Get<Develope.Shop.Services.OrderService>();
        var model = await orders.GetOrderModel<Develope.Shop.Models.OrderModel>("base", "eshop");
        await v.Get<Develope.Shop.Services.BasketService>().AddToBasketAsync(model.Basket, product.UUID, 1);
        ((GarraRex.Models.CustomOrderModel)model).LocationType = GarraRex.Services.DeliveryLocationType.Czech;
        var deliveries = v.Get<Develope.Shop.Services.OrderDeliveryService>();
        await deliveries.SelectDelivery(model, (int)Deliveries.Ceska_posta);
        await deliveries.SelectPayment(model, payment);
        (model.MemberUUID, model.Email) = (memberUUID, code.ToLowerInvariant() + "@example.com");
        (model.Address.Name, model.Address.Surname, model.Address.Street, model.Address.City, model.Address.PostCode, model.Address.Country)
            = ("Eva", "Malá", "Krátká 2", "Praha", "11000", "CZ");
        return await orders.SaveNewOrder(model);
    }
}
