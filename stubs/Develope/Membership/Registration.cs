// Stand-in for the Develope membership framework: registers Identity over the repository and cookie sign-in, and maps the member endpoints.
using Develope.Contents.CMS;
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Develope.BlazorAdmin.ViewModels.MemberBlazorPortal;
using Develope.Contents;
using Develope.Membership.Models;
using Develope.Membership.Services;
using Develope.Membership.Services.ApiClient;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Develope.Extensions
{
    public static partial class DevelopeStartup
    {
        static partial void addMembership(IServiceCollection services, IConfiguration configuration)
        {
            ContentTypes.Register(typeof(MembershipUser));
            services.AddOptions();
            services.Configure<IdentityOptions>(o =>
            {
                o.User.AllowedUserNameCharacters = "";
                o.User.RequireUniqueEmail = true;
            });
            services.TryAddScoped<IUserValidator<MembershipUser>, UserValidator<MembershipUser>>();
            services.TryAddScoped<IPasswordHasher<MembershipUser>, PasswordHasher<MembershipUser>>();
            services.TryAddScoped<ILookupNormalizer, UpperInvariantLookupNormalizer>();
            services.TryAddScoped<IdentityErrorDescriber>();
            services.TryAddScoped<IUserStore<MembershipUser>, MembershipUserStore>();
            services.TryAddScoped<UserManager<MembershipUser>, MembershipUserManager>();
            // No IPasswordValidator is registered here: with none from the shop, MembershipUserManager applies the default rules.
            services.AddScoped<MembershipService>();
            services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie(o =>
            {
                o.Cookie.Name = ".Develope.Member";
                o.LoginPath = MemberApiRoutes.Login;
                o.LogoutPath = MemberApiRoutes.Logout;
                o.SlidingExpiration = true;
            });
            services.AddAuthorization();
        }

        static partial void useMembership(WebApplication app)
        {
            // Authentication and authorization middleware are added by WebApplication itself (before antiforgery).
            app.MapPost(MemberApiRoutes.PostLogin, async (HttpContext http) =>
            {
                var form = await http.Request.ReadFormAsync();
                var ms = http.RequestServices.GetRequiredService<MembershipService>();
                var user = await ms.FindLoginAsync(form["username"], form["password"]);
                if (user == null)
                    return Results.Redirect(withQuery(localReferer(http) ?? MemberApiRoutes.LoginPage, "loginError", "1"));
                await ms.SignInAsync(http, user);
                return Results.Redirect(localUrl(form["redirect"]) ?? refererRedirect(http) ?? "/");
            });

            app.MapMethods(MemberApiRoutes.Logout, new[] { "GET", "POST" }, async (HttpContext http) =>
            {
                string redirect = http.Request.Query["redirect"];
                if (http.Request.HasFormContentType) redirect = (await http.Request.ReadFormAsync())["redirect"].FirstOrDefault() ?? redirect;
                await http.RequestServices.GetRequiredService<MembershipService>().SignOutAsync(http);
                return Results.Redirect(localUrl(redirect) ?? "/");
            });

            app.MapGet(MemberApiRoutes.Login, (HttpContext http) =>
            {
                var back = localUrl(http.Request.Query["ReturnUrl"].FirstOrDefault() ?? http.Request.Query["redirect"].FirstOrDefault());
                return Results.Redirect(back == null ? MemberApiRoutes.LoginPage : withQuery(MemberApiRoutes.LoginPage, "redirect", back));
            });

            app.MapPost(MemberApiRoutes.Register, async (HttpContext http) =>
            {
                var form = await http.Request.ReadFormAsync();
                var back = localUrl(form["back"]) ?? localReferer(http) ?? "/membership/registrace";
                var model = RegisterViewModel.FromForm(form);
                var site = string.IsNullOrEmpty(form["site"]) ? "base" : form["site"].ToString();
                var ms = http.RequestServices.GetRequiredService<MembershipService>();
                string error = null;
                if (string.IsNullOrEmpty(model.Email) || !MailAddress.TryCreate(model.Email, out _)) error = "Zadejte platný e-mail.";
                else if (model.Password != model.PasswordConfirm) error = "Hesla se neshodují.";
                else if (ms.GetUserByEmail(model.Email, site) != null) error = "Uživatel s tímto e-mailem již existuje.";
                var user = ms.CreateUser();
                user.UserName = model.Email;
                user.Email = model.Email;
                user.FirstName = model.FirstName;
                user.Surname = model.Surname;
                user.MembershipUUID = "base";
                if (error == null)
                {
                    var rules = await ms.ValidatePasswordAsync(user, model.Password ?? "");
                    if (rules.Count > 0) error = string.Join(" ", rules);
                }
                if (error != null) return Results.Redirect(withQuery(back, "error", error));
                try
                {
                    user = await ms.RegisterUser(user, site) ?? user;
                    await ms.SetPasswordAsync(user, model.Password);
                }
                catch (Exception ex)
                {
                    return Results.Redirect(withQuery(back, "error", ex.Message));
                }
                await ms.SignInAsync(http, user);
                return Results.Redirect(localUrl(form["redirect"]) ?? withQuery(back, "ok", "1"));
            });

            app.MapPost(MemberApiRoutes.ChangePassword, async (HttpContext http) =>
            {
                var form = await http.Request.ReadFormAsync();
                var back = localUrl(form["back"]) ?? localReferer(http) ?? "/membership/changepassword";
                var ms = http.RequestServices.GetRequiredService<MembershipService>();
                var user = ms.GetLoggedUser();
                var model = ChangePasswordViewModel.FromForm(form);
                string error = null;
                if (user == null) error = "Nejste přihlášen.";
                else if (await ms.FindLoginAsync(user.UserName, model.OldPassword) == null) error = "Původní heslo není správné.";
                else if (model.NewPassword != model.NewPasswordConfirm) error = "Hesla se neshodují.";
                else
                {
                    try { await ms.SetPasswordAsync(user, model.NewPassword ?? ""); }
                    catch (Exception ex) { error = ex.Message; }
                }
                return Results.Redirect(error == null ? withQuery(back, "ok", "1") : withQuery(back, "error", error));
            });

            app.MapPost(MemberApiRoutes.ForgotPassword, async (HttpContext http) =>
            {
                var form = await http.Request.ReadFormAsync();
                var back = localUrl(form["back"]) ?? localReferer(http) ?? "/membership/forgotpassword";
                var ms = http.RequestServices.GetRequiredService<MembershipService>();
                var user = ms.GetUserByEmail(form["email"].ToString());
                if (user == null) return Results.Redirect(withQuery(back, "error", "Uživatel s tímto e-mailem neexistuje."));
                var password = newPassword();
                try
                {
                    await ms.SetPasswordAsync(user, password);
                    sendMail(app.Configuration, user.Email, "Nové heslo", $"Dobrý den,\n\nVaše nové heslo je: {password}\n\nPo přihlášení si jej můžete změnit v profilu.");
                }
                catch (Exception ex)
                {
                    return Results.Redirect(withQuery(back, "error", ex.Message));
                }
                return Results.Redirect(withQuery(back, "ok", "1"));
            });
        }

        private static string localUrl(string url)
            => !string.IsNullOrEmpty(url) && url.StartsWith('/') && !url.StartsWith("//") && !url.StartsWith("/\\") ? url : null;

        private static string localReferer(HttpContext http)
            => Uri.TryCreate(http.Request.Headers.Referer.ToString(), UriKind.Absolute, out var uri) && uri.Authority == http.Request.Host.Value
                ? localUrl(uri.AbsolutePath) : null;

        /// <summary>The "redirect" query value of the posting page (the login page a refused page sent the visitor to).</summary>
        private static string refererRedirect(HttpContext http)
            => Uri.TryCreate(http.Request.Headers.Referer.ToString(), UriKind.Absolute, out var uri) && uri.Authority == http.Request.Host.Value
                && Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(uri.Query).TryGetValue("redirect", out var back) ? localUrl(back.ToString()) : null;

        private static string withQuery(string url, string key, string value)
            => url + (url.Contains('?') ? "&" : "?") + key + "=" + Uri.EscapeDataString(value);

        /// <summary>A random password that meets the default Identity rules.</summary>
        private static string newPassword()
        {
            const string lower = "abcdefghijkmnopqrstuvwxyz", upper = "ABCDEFGHJKLMNPQRSTUVWXYZ", digits = "23456789", other = "!#$%*+-";
            string pick(string set, int n) => new string(Enumerable.Range(0, n).Select(_ => set[RandomNumberGenerator.GetInt32(set.Length)]).ToArray());
            return pick(upper, 2) + pick(lower, 5) + pick(digits, 2) + pick(other, 1);
        }

        /// <summary>Writes the mail to the pickup folder (setting Mail:PickupDirectory).</summary>
        private static void sendMail(IConfiguration configuration, string to, string subject, string body)
        {
            var dir = configuration["Mail:PickupDirectory"] ?? "App_Data/mail";
            if (!Path.IsPathRooted(dir)) dir = Path.Combine(Environment.Current.ContentRootPath, dir);
            Directory.CreateDirectory(dir);
            using var client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = dir };
            client.Send(new MailMessage(configuration["Mail:From"] ?? "eshop@localhost", to, subject, body));
        }
    }
}
