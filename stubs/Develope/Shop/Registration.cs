// Stand-in for the Develope shop framework: registers the shop's services, contents and the card gateway stand-in page.
using Develope.Contents.CMS;
using System.Linq;
using Develope.Shop.Configs;
using Develope.Shop.Models;
using Develope.Shop.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Develope.Extensions
{
    public static partial class DevelopeStartup
    {
        static partial void addShop(IServiceCollection services, IConfiguration configuration)
        {
            Develope.Contents.CMS.ContentTypes.Register(typeof(Product), typeof(ProductVariant), typeof(ProductPrice), typeof(RelatedProduct),
                typeof(Order), typeof(OrderItem), typeof(Address));
            services.AddOptions<ShopOptions>();
            services.TryAddScoped<FrontCurrencyService>();
            services.TryAddScoped<BasketService>();
            services.TryAddScoped<OrderService>();
            services.TryAddScoped<OrderDeliveryService>();
            services.TryAddScoped<ShopService>();
            services.TryAddScoped<PaymentService>();
            services.TryAddScoped<OrderModelValidator>();
            services.AddScoped<Shop.Services.Interfaces.IPaymentProvider, Payments.CSOB.CSOBPaymentService>();
        }

        static partial void useShop(WebApplication app)
        {
            Payments.CSOB.Services.CSOBGatewayPage.Map(app);
        }
    }
}
