using Microsoft.AspNetCore.Identity;
using System.Threading.Tasks;
using Develope.Membership;
using Develope.Membership.Models;

namespace GarraRex.Services
{
    public class CustomPasswordValidator : IPasswordValidator<MembershipUser>
    {
        private static readonly AsyncLocal<bool> disablePasswordPolicy = new AsyncLocal<bool>();

        /// <summary>
        /// Turning it on skips password rules only for the calls that the code which turned it on
        /// makes (its own async flow), not for other users' requests running at the same time.
        /// </summary>
        public static bool DisablePasswordPolicy { get => disablePasswordPolicy.Value; set => disablePasswordPolicy.Value = value; }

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
