/*
 * Integration tests that drive the admin pages over HTTP with a client that keeps cookies.
 * signedIn registers the member if needed and logs in through /member/postlogin. save scrapes the
 * antiforgery token from the form's GET and then posts only the fields under test. Results are
 * checked in the rendered HTML or read back with a fresh database context.
 */
using System.Net;
using System.Text.RegularExpressions;
using Develope.Contents;
using Develope.Membership.Services;
using Develope.Shop.Models;
using GarraRex.Services;
using Microsoft.AspNetCore.Mvc.Testing;
using Product = GarraRex.Models.Contents.Product;

namespace GarraRex.Tests;

/// <summary>The admin pages (/admin/&lt;content&gt;) as a member listed in Develope:AdminEmails uses them.</summary>
[Collection("shop")]
public class AdminTests(ShopFactory shop)
{
    /// <summary>
    /// Redirects are not followed, so a test can read a save's Location header. Cookies are kept,
    /// so the login cookie travels with later requests.
    /// </summary>
    private HttpClient client() => shop.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, HandleCookies = true });

    /// <summary>
    /// Each tuple becomes one form field, in the given order; a repeated name is sent twice.
    /// </summary>
    private static FormUrlEncodedContent form(params (string, string)[] fields) => new(fields.Select(it => KeyValuePair.Create(it.Item1, it.Item2)));

    /// <summary>A client signed in as the member (registered on first use).</summary>
    private async Task<HttpClient> signedIn(string email = ShopFactory.AdminEmail)
    {
        // The lookup uses its own short-lived Visitor scope. Registration happens only when no
        // user has that email, so later calls across tests reuse the same member.
        using (var v = new Visitor(shop))
            if (v.Get<MembershipService>().GetUserByEmail(email) == null) await MemberTests.Member(shop, email);
        var http = client();
        // The login response is not checked; a failed login shows up only as later assertion
        // failures.
        await http.PostAsync("/member/postlogin", form(("username", email), ("password", MemberTests.Password), ("redirect", "/")));
        return http;
    }

    /// <summary>Opens the item's form and posts the given fields with its antiforgery token (other fields stay as they are).</summary>
    private static async Task<HttpResponseMessage> save(HttpClient http, string url, params (string, string)[] fields)
    {
        // The regex needs the name attribute directly before value. If no token is found,
        // Groups[1].Value is an empty string and the post goes without a valid token.
        var token = Regex.Match(await http.GetStringAsync(url), "name=\"__RequestVerificationToken\" value=\"([^\"]+)\"").Groups[1].Value;
        return await http.PostAsync(url, form([("__RequestVerificationToken", token), .. fields]));
    }

    [Fact]
    public async Task Product_form_offers_the_actions_and_saves_a_choice_or_none()
    {
        var product = Seed.Product("ADM-P1", 100);
        var http = await signedIn();
        var url = $"/admin/product/{product.UUID}";
        // Without RegexOptions.Singleline, '.' does not match newlines, so the whole select must
        // be on one line of the HTML for this match to succeed.
        var select = Regex.Match(await http.GetStringAsync(url), "<select name=\"ProductAction\">(.*?)</select>").Groups[1].Value;
        // The first option has an empty value meaning "no action"; the ProductService.Actions keys
        // follow in the dictionary's enumeration order.
        Assert.Equal(["", .. ProductService.Actions.Keys], Regex.Matches(select, "value=\"([^\"]*)\"").Select(m => m.Groups[1].Value));

        await save(http, url, ("ProductAction", "vyprodej"));
        using (var db = RepositoryDbContext.Create()) Assert.Equal("vyprodej", db.Set<Product>().Single(it => it.UUID == product.UUID).ProductAction);
        // Posting an empty choice stores null, not an empty string.
        await save(http, url, ("ProductAction", ""));
        using (var db = RepositoryDbContext.Create()) Assert.Null(db.Set<Product>().Single(it => it.UUID == product.UUID).ProductAction);
    }

    [Fact]
    public async Task Order_grid_shows_the_delivery_title_and_marks_an_unknown_delivery()
    {
        Order known, unknown;
        using (var v = new Visitor(shop)) known = await Seed.Order(v, "ADM-G1", (int)Payments.Prevodem);
        using (var v = new Visitor(shop)) unknown = await Seed.Order(v, "ADM-G2", (int)Payments.Prevodem);
        // DeliveryId 99 is written straight to the database, bypassing the checkout, so the grid
        // must render an id no delivery matches.
        using (var db = RepositoryDbContext.Create()) { var o = db.Set<Order>().Single(it => it.UUID == unknown.UUID); o.DeliveryId = 99; db.Save(o); }

        // Decoding turns HTML entities back into characters, so Czech letters compare as plain
        // text.
        var grid = WebUtility.HtmlDecode(await (await signedIn()).GetStringAsync("/admin/order"));

        // A row is found by its first cell holding the order number; the lazy .*? stops at that
        // row's first </tr>.
        string row(Order o) => Regex.Match(grid, $"<tr><td class=\"text\">{o.Number}</td>.*?</tr>").Value;
        Assert.Contains("<td class=\"text\">Česká pošta - balík do ruky</td><td class=\"text\">Převodem</td>", row(known));
        // An unknown delivery shows this marker in place of a title, while the payment cell still
        // renders.
        Assert.Contains("<td class=\"text\">????</td><td class=\"text\">Převodem</td>", row(unknown));
    }

    [Fact]
    public async Task New_order_form_opens_with_no_site_and_no_delivery()
    {
        var form = await (await signedIn()).GetStringAsync("/admin/order/new");

        // The new-order form shows the same marker the grid uses for an unknown delivery.
        Assert.Contains("????", form);
    }

    [Fact]
    public async Task Banner_created_with_html_text_shows_on_the_home_page_with_the_edit_menu_for_admins_only()
    {
        var http = await signedIn();
        var created = await save(http, "/admin/banner/new", ("Name", "Jarní banner"), ("Text", "<p>Sleva <strong>20 %</strong></p>"));
        // A successful create redirects to /admin/banner/<uuid>?saved=1. If the Location header is
        // missing, uuid is empty and the link assertion fails.
        var uuid = Regex.Match(created.Headers.Location?.OriginalString ?? "", "^/admin/banner/([^?/]+)\\?saved=1$").Groups[1].Value;

        var home = await http.GetStringAsync("/");
        // The HTML text is rendered unescaped inside the banner-text div.
        Assert.Contains("<div class=\"banner-text\"><p>Sleva <strong>20 %</strong></p></div>", home);
        Assert.Contains($"<a href=\"/admin/Banner/{uuid}\" target=\"_top\">Upravit</a>", home);
        // A member other than ShopFactory.AdminEmail, registered on first use by signedIn, gets a
        // home page with no edit link.
        Assert.DoesNotContain("/admin/Banner/", await (await signedIn("adm-member@example.com")).GetStringAsync("/"));
    }

    [Fact]
    public async Task Customer_form_changes_the_email_the_member_signs_in_with()
    {
        var member = await MemberTests.Member(shop, "adm-old@example.com");
        var http = await signedIn();
        var url = $"/admin/membershipuser/{member.UUID}";

        // Both UserName and Email change, and the member must then log in with the new name and
        // the unchanged password.
        await save(http, url, ("UserName", "adm-new@example.com"), ("Email", "adm-new@example.com"));
        using (var v = new Visitor(shop)) Assert.NotNull(await v.Get<MembershipService>().FindLoginAsync("adm-new@example.com", MemberTests.Password));
    }
}
