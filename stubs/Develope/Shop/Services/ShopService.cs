// Stand-in for the Develope shop framework: the shop service (the shop's config and repository) and the order model validator.
using System.Linq;
using Develope.Shop.Configs;
using Develope.Shop.Models;
using FluentValidation;
using Microsoft.Extensions.Options;

namespace Develope.Shop.Services
{
    public class ShopService
    {
        protected readonly ShopOptions options;

        public ShopService(IOptions<ShopOptions> options)
        {
            this.options = options?.Value ?? new ShopOptions();
        }

        public string RepositoryName => options.RepositoryName;

        public virtual ShopConfig GetConfig(string siteName = null, string moduleKey = null)
            => new ShopConfig { SiteName = siteName ?? options.DefaultSiteName, ModuleKey = moduleKey ?? options.DefaultModuleKey }.AsActualOrCreate();
    }

    /// <summary>The checkout's rules; a shop subclass sets its own in initRules.</summary>
    public class OrderModelValidator : AbstractValidator<IOrderModel>
    {
        public OrderModelValidator()
        {
            initRules();
        }

        protected virtual void initRules()
        {
            RuleFor(m => m.Email).NotEmpty().EmailAddress();
            RuleFor(m => m.Address.Name).NotEmpty();
            RuleFor(m => m.Address.Surname).NotEmpty();
            RuleFor(m => m.ConditionAgreement).Equal(true);
        }
    }
}
