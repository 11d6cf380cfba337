// Stand-in for the Develope shop framework: the payment service, handing out the payment providers (e.g. the card gateway) by key.
using System;
using System.Collections.Generic;
using System.Linq;
using Develope.Shop.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Develope.Shop.Services
{
    public class PaymentService
    {
        private readonly IServiceProvider services;

        public PaymentService(IServiceProvider services)
        {
            this.services = services;
        }

        public IEnumerable<IPaymentProvider> Providers => services.GetServices<IPaymentProvider>();

        /// <summary>The provider registered under the key ("csob"), or null.</summary>
        public IPaymentProvider GetKeyService(string key)
            => Providers.FirstOrDefault(it => string.Equals(it.Key, key, StringComparison.OrdinalIgnoreCase));
    }
}

namespace Develope.Shop.Services.Interfaces
{
    public interface IPaymentProvider
    {
        string Key { get; }
        System.Threading.Tasks.Task NewOrder(Develope.Shop.Models.Order order, bool save = true);
        System.Threading.Tasks.Task<string> GetPayUrl(Develope.Shop.Models.Order order);
    }
}
