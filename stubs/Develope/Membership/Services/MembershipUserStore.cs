// Stand-in for the Develope membership framework: ASP.NET Core Identity's user store over the repository, and the user manager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Develope.Contents;
using Develope.Membership.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Develope.Membership.Services
{
    public class MembershipUserStore : IUserPasswordStore<MembershipUser>, IUserEmailStore<MembershipUser>
    {
        private static RepositoryDbContext open(MembershipUser user = null) => RepositoryDbContext.Create(user?.Repository ?? "base");

        private static Task<MembershipUser> find(Func<IQueryable<MembershipUser>, IQueryable<MembershipUser>> filter)
        {
            using var ctx = open();
            return Task.FromResult(filter(ctx.Set<MembershipUser>().AsNoTracking()).FirstOrDefault());
        }

        public Task<IdentityResult> CreateAsync(MembershipUser user, CancellationToken cancellationToken)
        {
            using var ctx = open(user);
            user.FolderName ??= "Membership~Users";
            ctx.Save(user);
            ctx.Entry(user).State = EntityState.Detached;
            return Task.FromResult(IdentityResult.Success);
        }

        public Task<IdentityResult> UpdateAsync(MembershipUser user, CancellationToken cancellationToken)
        {
            using var ctx = open(user);
            ctx.Save(user);
            return Task.FromResult(IdentityResult.Success);
        }

        public Task<IdentityResult> DeleteAsync(MembershipUser user, CancellationToken cancellationToken)
        {
            using var ctx = open(user);
            ctx.Remove(user);
            ctx.SaveChanges();
            return Task.FromResult(IdentityResult.Success);
        }

        public Task<MembershipUser> FindByIdAsync(string userId, CancellationToken cancellationToken)
            => find(q => q.Where(it => it.UUID == userId));

        public Task<MembershipUser> FindByNameAsync(string normalizedUserName, CancellationToken cancellationToken)
            => find(q => q.Where(it => it.NormalizedUserName == normalizedUserName));

        public Task<MembershipUser> FindByEmailAsync(string normalizedEmail, CancellationToken cancellationToken)
            => find(q => q.Where(it => it.NormalizedEmail == normalizedEmail));

        public Task<string> GetUserIdAsync(MembershipUser user, CancellationToken cancellationToken) => Task.FromResult(user.UUID);
        public Task<string> GetUserNameAsync(MembershipUser user, CancellationToken cancellationToken) => Task.FromResult(user.UserName);
        public Task SetUserNameAsync(MembershipUser user, string userName, CancellationToken cancellationToken) { user.UserName = userName; return Task.CompletedTask; }
        public Task<string> GetNormalizedUserNameAsync(MembershipUser user, CancellationToken cancellationToken) => Task.FromResult(user.NormalizedUserName);
        public Task SetNormalizedUserNameAsync(MembershipUser user, string normalizedName, CancellationToken cancellationToken) { user.NormalizedUserName = normalizedName; return Task.CompletedTask; }
        public Task SetPasswordHashAsync(MembershipUser user, string passwordHash, CancellationToken cancellationToken) { user.PasswordHash = passwordHash; return Task.CompletedTask; }
        public Task<string> GetPasswordHashAsync(MembershipUser user, CancellationToken cancellationToken) => Task.FromResult(user.PasswordHash);
        public Task<bool> HasPasswordAsync(MembershipUser user, CancellationToken cancellationToken) => Task.FromResult(user.PasswordHash != null);
        public Task SetEmailAsync(MembershipUser user, string email, CancellationToken cancellationToken) { user.Email = email; return Task.CompletedTask; }
        public Task<string> GetEmailAsync(MembershipUser user, CancellationToken cancellationToken) => Task.FromResult(user.Email);
        public Task<bool> GetEmailConfirmedAsync(MembershipUser user, CancellationToken cancellationToken) => Task.FromResult(user.EmailConfirmed);
        public Task SetEmailConfirmedAsync(MembershipUser user, bool confirmed, CancellationToken cancellationToken) { user.EmailConfirmed = confirmed; return Task.CompletedTask; }
        public Task<string> GetNormalizedEmailAsync(MembershipUser user, CancellationToken cancellationToken) => Task.FromResult(user.NormalizedEmail);
        public Task SetNormalizedEmailAsync(MembershipUser user, string normalizedEmail, CancellationToken cancellationToken) { user.NormalizedEmail = normalizedEmail; return Task.CompletedTask; }
        public void Dispose() { }
    }

    /// <summary>The user manager with the password validators registered in DI; with none registered, the default Identity rules.</summary>
    public class MembershipUserManager : UserManager<MembershipUser>
    {
        public MembershipUserManager(IUserStore<MembershipUser> store, IOptions<IdentityOptions> optionsAccessor, IPasswordHasher<MembershipUser> passwordHasher,
            IEnumerable<IUserValidator<MembershipUser>> userValidators, IEnumerable<IPasswordValidator<MembershipUser>> passwordValidators,
            ILookupNormalizer keyNormalizer, IdentityErrorDescriber errors, IServiceProvider services, ILogger<UserManager<MembershipUser>> logger)
            : base(store, optionsAccessor, passwordHasher, userValidators, passwordValidators, keyNormalizer, errors, services, logger)
        {
            if (PasswordValidators.Count == 0)
                PasswordValidators.Add(new PasswordValidator<MembershipUser>(errors));
        }

        /// <summary>Sets a new password (validated by the password validators) and stores it.</summary>
        public async Task<IdentityResult> SetPasswordAsync(MembershipUser user, string password)
        {
            var result = await UpdatePasswordHash(user, password, validatePassword: true);
            return result.Succeeded ? await UpdateUserAsync(user) : result;
        }

        /// <summary>Runs the password validators without changing anything.</summary>
        public async Task<IdentityResult> CheckPasswordRulesAsync(MembershipUser user, string password)
        {
            var errors = new List<IdentityError>();
            foreach (var v in PasswordValidators)
            {
                var r = await v.ValidateAsync(this, user, password);
                if (!r.Succeeded) errors.AddRange(r.Errors);
            }
            return errors.Count == 0 ? IdentityResult.Success : IdentityResult.Failed(errors.ToArray());
        }
    }
}
