using FluentValidation;
using GarraRex.Models.Contents;

namespace GarraRex.Services
{
    /// <summary>
    /// The member's contact details in the profile: the address fields that an order requires.
    /// </summary>
    public class CustomMembershipUserValidator : AbstractValidator<CustomMembershipUser>
    {
        public CustomMembershipUserValidator()
        {
            RuleFor(m => m.Address.Name).NotEmpty().WithMessage("Jméno je povinný údaj");
            RuleFor(m => m.Address.Surname).NotEmpty().WithMessage("Příjmení je povinný údaj");
            RuleFor(m => m.Address.Street).NotEmpty().WithMessage("Adresa je povinný údaj");
            RuleFor(m => m.Address.City).NotEmpty().WithMessage("Město je povinný údaj");
            RuleFor(m => m.Address.PostCode).NotEmpty().WithMessage("PSČ je povinný údaj");
        }
    }
}
