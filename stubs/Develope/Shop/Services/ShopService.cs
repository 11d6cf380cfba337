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

    /// <summary>The checkout's rules: the e-mail always (a valid one, taken by the personal data step), the rest in initRules, which a shop subclass replaces.</summary>
    public class OrderModelValidator : AbstractValidator<IOrderModel>
    {
        public OrderModelValidator()
        {
            RuleFor(m => m.Email).NotEmpty().WithMessage("E-mail je povinný údaj")
                .EmailAddress().WithMessage("Chybný formát e-mailu");
            RuleFor(m => m.EmailValidated).Equal(true).When(m => System.Net.Mail.MailAddress.TryCreate(m.Email, out _))
                .WithMessage("Pro tento e-mail již evidujeme registrovaného uživatele, přihlaste se.");
            initRules();
        }

        protected virtual void initRules()
        {
            RuleFor(m => m.Address.Name).NotEmpty();
            RuleFor(m => m.Address.Surname).NotEmpty();
            RuleFor(m => m.ConditionAgreement).Equal(true);
        }
    }
}
