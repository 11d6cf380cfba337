/*
 * Defines the checkout form rules for orders and translates each failure message for the order's
 * site. The Czech messages written in initRules act as label keys. After the base validator runs,
 * both Validate and ValidateAsync pass the result through translateErrors, which replaces each
 * message with that site's label text.
 */
using FluentValidation;
using FluentValidation.Results;
using Develope.Shop.Models;
using Develope.Shop.Services;
using Develope.Sites;
using Develope.Helpers;
using System.Threading.Tasks;
using System.Threading;

namespace GarraRex.Services
{
    public class CustomOrderModelValidator : OrderModelValidator
    {
        protected override void initRules()
        {
            // Name, surname, street, city and post code are always required, and the conditions
            // agreement must be true.
            RuleFor(m => m.Address.Name).NotEmpty().WithMessage("Jméno je povinný údaj");
            RuleFor(m => m.Address.Surname).NotEmpty().WithMessage("Příjmení je povinný údaj");
            RuleFor(it => it.ConditionAgreement).Equal(true).WithMessage("Souhlas je povinný");
            RuleFor(m => m.Address.Street).NotEmpty().WithMessage("Adresa je povinný údaj");
            RuleFor(m => m.Address.City).NotEmpty().WithMessage("Město je povinný údaj");
            RuleFor(m => m.Address.PostCode).NotEmpty().WithMessage("PSČ je povinný údaj").Matches(".*").WithMessage("Chybný formát PSČ");
            // Company fields are checked only when the order uses company info.
            When(m => m.UseCompanyInfo, () =>
            {
                RuleFor(m => m.Address.Company).NotEmpty().WithMessage("Název firmy je povinný údaj");
                // The IČ pattern accepts digits only, for example "12345678". The DIČ pattern
                // needs two letters followed by digits, so "CZ12345678" passes and "12345678"
                // fails.
                RuleFor(m => m.IC).NotEmpty().WithMessage("IČ je povinný údaj").Matches(@"^[0-9]*$").WithMessage("Chybný formát IČ");
                RuleFor(m => m.DIC).Matches(@"^[a-zA-Z]{2}[0-9]*$").WithMessage("Chybný formát DIČ");
            });

            // Delivery fields are checked only when a separate delivery address is used.
            When(m => m.UseDeliveryAddress, () =>
            {
                RuleFor(m => m.DeliveryAddress.Street).NotEmpty().WithMessage("Dodací adresa je povinný údaj");
                RuleFor(m => m.DeliveryAddress.City).NotEmpty().WithMessage("Město pro dodací adresu je povinný údaj");
                RuleFor(m => m.DeliveryAddress.PostCode).NotEmpty().WithMessage("PSČ pro dodací adresu je povinný údaj").Matches(".*").WithMessage("Chybný formát PSČ");
                RuleFor(m => m.DeliveryAddress.Phone).Matches(@"^(\+)?[\d\s\(\)]+$").WithMessage("Chybný formát telefonního čísla");
            });

            // The phone has no NotEmpty rule. When given, it allows an optional leading + followed
            // by digits, spaces and parentheses: "+420 (123) 456" passes, while "123-456" fails on
            // the hyphen.
            RuleFor(m => m.Address.Phone).Matches(@"^(\+)?[\d\s\(\)]+$").WithMessage("Chybný formát telefonního čísla");
        }

        private ValidationResult translateErrors(ValidationContext<IOrderModel> context, ValidationResult result)
        {
            // A valid result is returned unchanged, since it has no messages to translate.
            if (!result.IsValid)
            {
                // The site comes from the order's own SiteName, so the labels follow the site the
                // order was placed on.
                Site site = new Site(context.InstanceToValidate.SiteName);

                foreach (var error in result.Errors)
                {
                    error.ErrorMessage = ProjectHelper.RawLabelString(site, error.ErrorMessage).ToString();
                }
            }

            return result;
        }

        public override ValidationResult Validate(ValidationContext<IOrderModel> context)
        {
            return translateErrors(context, base.Validate(context));
        }

        public async override Task<ValidationResult> ValidateAsync(ValidationContext<IOrderModel> context, CancellationToken cancellation = default)
        {
            return translateErrors(context, await base.ValidateAsync(context, cancellation));
        }
    }
}
