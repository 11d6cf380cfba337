// Stand-in for the Develope membership framework: members (find, register, password, signed-in member, sign-in) over Identity's UserManager.
using Develope.Contents.CMS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Develope.Contents;
using Develope.Membership.Models;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Develope.Membership.Services
{
    public class MembershipService
    {
        protected readonly IServiceProvider services;

        public MembershipService(IServiceProvider serviceProvider)
        {
            services = serviceProvider;
        }

        protected MembershipUserManager UserManager => (MembershipUserManager)services.GetRequiredService<UserManager<MembershipUser>>();

        public virtual MembershipConfig GetConfig(string siteName = "base", string moduleKey = null)
        {
            var config = new MembershipConfig { SiteName = siteName ?? "base", ModuleKey = moduleKey };
            return config.AsActual() ?? config;
        }

        /// <summary>A new member of the most specific registered member class (the shop's own).</summary>
        public virtual MembershipUser CreateUser()
        {
            static int depth(Type t) { var d = 0; for (; t != null; t = t.BaseType) d++; return d; }
            var type = ContentTypes.All.Where(t => typeof(MembershipUser).IsAssignableFrom(t) && !t.IsAbstract)
                .OrderByDescending(depth).FirstOrDefault() ?? typeof(MembershipUser);
            return (MembershipUser)Activator.CreateInstance(type);
        }

        public virtual MembershipUser GetUser(string UUID, string siteName = "base", string modulekey = null)
        {
            using var repo = RepositoryDbContext.Create(GetConfig(siteName, modulekey).RepositoryName);
            return repo.Set<MembershipUser>().FirstOrDefault(it => it.UUID == UUID);
        }

        public virtual MembershipUser GetUserByEmail(string email, string siteName = "base", string modulekey = null)
        {
            if (string.IsNullOrWhiteSpace(email)) return null;
            var found = UserManager.FindByEmailAsync(email.Trim()).GetAwaiter().GetResult();
            return found == null ? null : GetUser(found.UUID, siteName, modulekey);
        }

        /// <summary>Creates the member (no password yet); throws with Identity's messages when the member is refused.</summary>
        public virtual async Task<MembershipUser> RegisterUser(MembershipUser user, string siteName = "base", string modulekey = null, bool sendEmail = true)
        {
            user.Repository ??= GetConfig(siteName, modulekey).RepositoryName;
            user.FolderName ??= "Membership~Users";
            user.UserName ??= user.Email;
            check(await UserManager.CreateAsync(user));
            return user;
        }

        /// <summary>Sets the password through the password validators; throws when the password is refused.</summary>
        public virtual async Task SetPasswordAsync(MembershipUser user, string password)
            => check(await UserManager.SetPasswordAsync(user, password));

        /// <summary>The messages of the password rules the password breaks (none when it passes).</summary>
        public virtual async Task<IList<string>> ValidatePasswordAsync(MembershipUser user, string password)
            => (await UserManager.CheckPasswordRulesAsync(user, password)).Errors.Select(it => it.Description).ToList();

        public virtual async Task<bool> CheckLoginAsync(string userName, string password, string siteName = "base", string moduleKey = null)
            => await FindLoginAsync(userName, password, siteName, moduleKey) != null;

        /// <summary>The member with this user name (or e-mail) and password, or null.</summary>
        public virtual async Task<MembershipUser> FindLoginAsync(string userName, string password, string siteName = "base", string moduleKey = null)
        {
            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrEmpty(password)) return null;
            var manager = UserManager;
            var user = await manager.FindByNameAsync(userName.Trim()) ?? await manager.FindByEmailAsync(userName.Trim());
            return user != null && await manager.CheckPasswordAsync(user, password) ? user : null;
        }

        /// <summary>The signed-in member (loaded afresh: an order or the profile may have changed it): from the request's cookie, or in the interactive circuit from its authentication state.</summary>
        public virtual MembershipUser GetLoggedUser(string siteName = "base")
        {
            var uuid = GetLoggedPrincipal()?.FindFirstValue(ClaimTypes.NameIdentifier);
            return string.IsNullOrEmpty(uuid) ? null : GetUser(uuid, siteName ?? "base");
        }

        public virtual ClaimsPrincipal GetLoggedPrincipal()
        {
            var user = services.GetService<IHttpContextAccessor>()?.HttpContext?.User;
            if (user?.Identity?.IsAuthenticated == true) return user;
            try
            {
                var state = services.GetService<AuthenticationStateProvider>()?.GetAuthenticationStateAsync();
                if (state != null && state.IsCompleted && state.Result.User.Identity?.IsAuthenticated == true)
                    return state.Result.User;
            }
            catch (InvalidOperationException) { }
            return null;
        }

        /// <summary>A member whose e-mail is in the setting Develope:AdminEmails.</summary>
        public virtual bool IsAdmin(MembershipUser user = null)
            => IsAdminEmail(services.GetService<IConfiguration>(), (user ?? GetLoggedUser())?.Email);

        /// <summary>Whether the e-mail is in the setting Develope:AdminEmails (separated by commas, semicolons or spaces).</summary>
        public static bool IsAdminEmail(IConfiguration configuration, string email)
        {
            var emails = (configuration?["Develope:AdminEmails"] ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return email != null && emails.Any(it => string.Equals(it, email, StringComparison.OrdinalIgnoreCase));
        }

        public virtual Task SignInAsync(HttpContext httpContext, MembershipUser user)
        {
            var identity = new ClaimsIdentity(new[]
            {
                new Claim(ClaimTypes.NameIdentifier, user.UUID),
                new Claim(ClaimTypes.Name, user.UserName ?? user.Email ?? user.UUID),
                new Claim(ClaimTypes.Email, user.Email ?? ""),
            }, CookieAuthenticationDefaults.AuthenticationScheme);
            return httpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(identity));
        }

        public virtual Task SignOutAsync(HttpContext httpContext)
            => httpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);

        private static void check(IdentityResult result)
        {
            if (!result.Succeeded)
                throw new InvalidOperationException(string.Join(" ", result.Errors.Select(it => it.Description)));
        }
    }
}
