/*
 * Tests membership. The registration form is posted, login is tried through the MembershipLogin
 * component and through the postlogin endpoint, and the profile saves contact details and queues a
 * User export. Password rules are checked together with the DisablePasswordPolicy switch. Member
 * creates a user directly through MembershipService with the shared Password and with no welcome
 * mail. client() returns an HttpClient that keeps cookies and does not follow redirects, so the
 * tests read Location headers and then see the signed-in session. Visitor and Seed supply
 * services, bUnit rendering, seeded orders and the export queue.
 */
using System.Net;
using Bunit;
using Develope.Contents;
using Develope.Membership.Services;
using GarraRex.Components;
using GarraRex.Models.Contents;
using GarraRex.Services;
using Microsoft.AspNetCore.Mvc.Testing;

namespace GarraRex.Tests;

[Collection("shop")]
public class MemberTests(ShopFactory shop)
{
    public const string Password = "Heslo-123";

    /// <summary>A member registered through the shop's membership service (not exported), with the password.</summary>
    public static async Task<CustomMembershipUser> Member(ShopFactory shop, string email)
    {
        using var v = new Visitor(shop);
        var members = v.Get<MembershipService>();
        var user = (CustomMembershipUser)members.CreateUser();
        (user.Email, user.FirstName, user.Surname) = (email, "Karel", "Člen");
        // RegisterUser returns the stored user, which then gets the password.
        user = (CustomMembershipUser)await members.RegisterUser(user, sendEmail: false);
        await members.SetPasswordAsync(user, Password);
        return user;
    }

    /// <summary>
    /// Redirects are not followed, so tests can check Location. Cookies are kept, so later requests
    /// on the same client are signed in.
    /// </summary>
    private HttpClient client() => shop.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, HandleCookies = true });

    private static FormUrlEncodedContent form(params (string, string)[] fields) => new(fields.Select(it => KeyValuePair.Create(it.Item1, it.Item2)));

    [Fact]
    public async Task Registration_signs_in_and_queues_the_customer_for_export()
    {
        var http = client();
        var answer = await http.PostAsync("/member/register", form(("email", "new-member@example.com"), ("password", Password), ("password2", Password),
            ("firstname", "Nina"), ("surname", "Nová"), ("back", "/membership/registrace")));

        // On success the visitor is sent back to the given back address with ok=1.
        Assert.Equal("/membership/registrace?ok=1", answer.Headers.Location?.OriginalString);
        using var v = new Visitor(shop);
        var user = (CustomMembershipUser)v.Get<MembershipService>().GetUserByEmail("new-member@example.com");
        Assert.Equal(("Nina", "Nová"), (user.FirstName, user.Surname));
        // Registering queues exactly one export of type User, and its data contains the email.
        var queued = Assert.Single(Seed.Queued(user.UUID));
        Assert.Equal((int)ExportType.User, queued.Type);
        Assert.Contains("new-member@example.com", queued.Data);
        // The same client's cookie shows the signed-in text, so registering also signed the user
        // in.
        Assert.Contains("Jste přihlášen jako", await http.GetStringAsync("/membership/login"));
    }

    [Fact]
    public async Task Login_posts_to_postlogin_and_a_wrong_password_is_refused()
    {
        var member = await Member(shop, "login-member@example.com");
        using (var v = new Visitor(shop, "/membership/login"))
        {
            var box = v.Bunit.Render<MembershipLogin>();
            box.Find(".log-btn").Click();                                   // both fields empty: nothing checked
            Assert.Empty(box.FindAll(".error-info"));
            box.Find("input[name=username]").Input(member.Email);
            box.Find("input[name=password]").Input("Spatne-123");
            box.Find(".log-btn").Click();
            // A wrong password shows the error text in the component.
            box.WaitForAssertion(() => Assert.Equal("Nebylo možné Vás přihlásit.", box.Find(".error-info").TextContent));
            box.Find("input[name=password]").Input(Password);
            box.Find(".log-btn").Click();
            // With the right password the component does not sign in by itself. It asks JavaScript
            // to submit the form, so the test checks for the webTools.submitForm call.
            box.WaitForAssertion(() => Assert.Contains(v.Bunit.JSInterop.Invocations, it => it.Identifier == "webTools.submitForm"));
        }

        var http = client();
        var refused = await http.PostAsync("/member/postlogin", form(("username", member.Email), ("password", "Spatne-123"), ("redirect", "/")));
        // A refused post redirects with loginError=1.
        Assert.Contains("loginError=1", refused.Headers.Location?.OriginalString);
        var ok = await http.PostAsync("/member/postlogin", form(("username", member.Email), ("password", Password), ("redirect", "/membership/profile")));
        Assert.Equal("/membership/profile", ok.Headers.Location?.OriginalString);
        Assert.Contains(member.Email, await http.GetStringAsync("/membership/login"));
    }

    [Fact]
    public async Task Login_link_of_the_checkout_opens_the_login_that_leads_back_to_the_checkout()
    {
        var http = client();
        var login = await http.GetAsync("/Member/Login?returnUrl=/objednavka?page=1");

        // The returnUrl is URL-encoded into the redirect parameter: "/objednavka?page=1" becomes
        // "%2Fobjednavka%3Fpage%3D1".
        Assert.Equal("/membership/login?redirect=%2Fobjednavka%3Fpage%3D1", login.Headers.Location?.OriginalString);
        // The page text is HTML-decoded, so characters written as entities still match.
        Assert.Contains("Kam budeme zboží doručovat?", WebUtility.HtmlDecode(await http.GetStringAsync("/objednavka?page=1")));
    }

    [Fact]
    public async Task Profile_lists_the_members_order_and_saves_and_queues_contact_details()
    {
        var member = await Member(shop, "profile-member@example.com");
        using var v = new Visitor(shop, "/membership/profile", member);
        // The seeded order belongs to the member, and its address fills the profile's address
        // fields.
        var order = await Seed.Order(v, "P-100", (int)Payments.Prevodem, member.UUID);
        var profile = v.Bunit.Render<MemberProfile>();

        Assert.Contains(order.Number, profile.Find(".orders .seznam-line").TextContent);
        profile.Find(".orders .expand-under").Click();
        Assert.Contains("Výrobek P-100", profile.Markup);

        profile.FindAll(".tabs li")[1].Click();
        Assert.Equal("Krátká 2", profile.Find("#address-street").GetAttribute("value"));   // stored from the order
        // The queue count is taken before an invalid save, and after it the count must be
        // unchanged.
        var queued = Seed.Queued(member.UUID).Count;
        profile.Find("#address-street").Change("");
        profile.Find(".save").Click();
        // An empty street fails validation, and nothing is saved or queued.
        Assert.Contains("Adresa je povinný údaj", profile.Find(".validation-errors").TextContent);
        Assert.DoesNotContain("Změny byly v pořádku uloženy", profile.Markup);
        Assert.Equal(queued, Seed.Queued(member.UUID).Count);

        profile.Find("#address-street").Change("Krátká 2");
        profile.Find("#address-company").Change("Firma s.r.o.");
        profile.Find("#address-ic").Change("12345678");
        profile.Find(".save").Click();

        Assert.Contains("Změny byly v pořádku uloženy", profile.Markup);
        using var db = RepositoryDbContext.Create();
        Assert.Equal("12345678", db.Set<CustomMembershipUser>().Single(it => it.UUID == member.UUID).IC);
        Assert.Equal("Firma s.r.o.", db.Set<Develope.Shop.Models.Address>().Single(it => it.ParentUUID == member.UUID).Company);
        // A queued User export carries both the new company and the IC.
        Assert.Contains(Seed.Queued(member.UUID), it => it.Type == (int)ExportType.User && it.Data.Contains("Firma s.r.o.") && it.Data.Contains("12345678"));
    }

    [Fact]
    public async Task Password_rules_apply_unless_the_import_switches_them_off()
    {
        var member = await Member(shop, "rules-member@example.com");
        using var v = new Visitor(shop);
        var members = v.Get<MembershipService>();

        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => members.SetPasswordAsync(member, "abc"));
        // The rules refuse a password shorter than six characters.
        Assert.Contains("Passwords must be at least 6 characters.", refused.Message);

        // An import that switched the rules off at the same time does not switch them off here.
        var (importSwitched, importDone) = (new TaskCompletionSource(), new TaskCompletionSource());
        // The switch is turned on inside another task, which then waits. While it waits, this
        // test's call is still refused, so the switch made there does not reach it.
        var import = Task.Run(async () => { CustomPasswordValidator.DisablePasswordPolicy = true; importSwitched.SetResult(); await importDone.Task; });
        await importSwitched.Task;
        await Assert.ThrowsAsync<InvalidOperationException>(() => members.SetPasswordAsync(member, "abc"));
        importDone.SetResult();
        await import;
        try
        {
            // Turning the switch on in this test's own flow lets "abc" through. The finally block
            // turns it off again, so later tests keep the rules.
            CustomPasswordValidator.DisablePasswordPolicy = true;
            await members.SetPasswordAsync(member, "abc");
        }
        finally { CustomPasswordValidator.DisablePasswordPolicy = false; }
        Assert.True(await members.CheckLoginAsync(member.Email, "abc"));
    }
}
