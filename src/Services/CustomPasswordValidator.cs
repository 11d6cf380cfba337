using Microsoft.AspNetCore.Identity;
using System.Threading.Tasks;
using Develope.Membership;
using Develope.Membership.Models;

namespace GarraRex.Services
{
    public class CustomPasswordValidator : IPasswordValidator<MembershipUser>
    {
        /// <summary>
        /// Static switch; turning it on skips password rules for every user in the process.
        /// </summary>
        public static bool DisablePasswordPolicy = false;

        private PasswordValidator<MembershipUser> passwordValidator;

        public CustomPasswordValidator()
        {
            passwordValidator = new PasswordValidator<MembershipUser>();
        }

        public Task<IdentityResult> ValidateAsync(UserManager<MembershipUser> manager, MembershipUser user, string? password)
        {
            if (DisablePasswordPolicy)
                return Task.FromResult(IdentityResult.Success);
            // Otherwise the default Identity password rules apply.
            return passwordValidator.ValidateAsync(manager, user, password);
        }
    }
}
