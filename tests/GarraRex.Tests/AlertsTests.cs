/*
 * Tests of the stock alerts (watch dogs) and the contact form, mixing bunit renders inside a
 * Visitor with direct service and database calls. Out-of-stock items are seeded straight into the
 * database. Alerts are created by clicking the rendered component with the JS prompt stubbed to
 * return an email. WatchDogService.CheckDogs is then run in its own scope after stock is raised.
 * Outcomes are read from the WatchDog and FormPosted tables, the Visitor's Set-Cookie header, and
 * the mail pickup folder, whose base64 bodies mails decodes.
 */
using System.Net;
using System.Text;
using Bunit;
using Develope.Contents;
using Develope.WebModules.Models;
using GarraRex.Components;
using GarraRex.Components.Form_Layout;
using GarraRex.Models.Contents;
using GarraRex.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GarraRex.Tests;

/// <summary>Stock alerts and the contact form.</summary>
[Collection("shop")]
public class AlertsTests(ShopFactory shop)
{
    #region Stock alerts
    /// <summary>An item not in stock (availability "neni skladem"): the product, or with variants its product and the variant.</summary>
    private static (Product product, ProductVariant variant) outOfStock(string importId, bool withVariant = false)
    {
        using var ctx = RepositoryDbContext.Create();
        // Availability is set to SoldOut and Amount to 0 together, so the item counts as out of
        // stock by either field.
        var product = ctx.Save(new Product { ImportId = importId, Title = "Hlídaný " + importId, Amount = 0, Availability = (int)GarraRex.Models.AvailabilityEnum.SoldOut, VatRate = 0.21m, PriceWithVat = 121, Price = 100 });
        // The variant gets ImportId importId + "V", so every seeded item has its own import id.
        var variant = withVariant ? ctx.Save(new ProductVariant { ProductUUID = product.UUID, ImportId = importId + "V", Title = "Varianta", Amount = 0, Availability = (int)GarraRex.Models.AvailabilityEnum.SoldOut }) : null;
        return (product, variant);
    }

    /// <summary>
    /// The UUID may belong to a product or a variant. Both tables are checked and Amount 4 is set
    /// on whichever matches; an unknown UUID changes nothing.
    /// </summary>
    private static void raiseStock(string uuid)
    {
        using var ctx = RepositoryDbContext.Create();
        if (ctx.Set<Product>().FirstOrDefault(it => it.UUID == uuid) is { } product) { product.Amount = 4; ctx.Save(product); }
        if (ctx.Set<ProductVariant>().FirstOrDefault(it => it.UUID == uuid) is { } variant) { variant.Amount = 4; ctx.Save(variant); }
    }

    private static WatchDog[] dogs(string email)
    {
        using var ctx = RepositoryDbContext.Create();
        return ctx.Set<WatchDog>().Where(it => it.Email == email).ToArray();
    }

    /// <summary>
    /// Runs the check in a fresh scope that is disposed right after, independent of any Visitor.
    /// </summary>
    private void checkDogs()
    {
        using var scope = shop.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<WatchDogService>().CheckDogs();
    }

    [Fact]
    public void Alert_set_on_an_out_of_stock_product_is_mailed_with_its_link_and_deleted_once_it_has_stock()
    {
        var (product, _) = outOfStock("AL1");
        using var visitor = new Visitor(shop, "/produkt/" + product.UUID);
        // The prompt stub returns this address as if the visitor had typed it.
        visitor.Bunit.JSInterop.Setup<string>("webTools.prompt", _ => true).SetResult("al1@garrarex.test");
        var detail = visitor.Bunit.Render<DevProductDetail>(p => p.Add(it => it.ModuleKey, "katalog"));

        detail.Find(".watch-dog a.pes").Click();

        // WaitForAssertion is needed because the click handler finishes asynchronously after Click
        // returns.
        detail.WaitForAssertion(() => Assert.Equal("Hlídací pes nastaven odebrat", detail.Find(".watch-dog").TextContent.Trim()));
        var dog = Assert.Single(dogs("al1@garrarex.test"));
        // The cookie stores the alert's UUID lowercased, under a name that includes the product
        // UUID; the component reads it to show the alert as set on a later visit.
        Assert.Contains($"wd__{product.UUID}={dog.UUID.ToLower()}", visitor.Http.Response.Headers.SetCookie.ToString());

        raiseStock(product.UUID);
        checkDogs();

        Assert.Contains($"href=\"http://localhost/produkt/{product.UUID}\"", Assert.Single(mails("al1@garrarex.test")));
        // An alert is deleted once its mail has gone out, so stock arriving again sends nothing
        // more.
        Assert.Empty(dogs("al1@garrarex.test"));
    }

    [Fact]
    public async Task Alert_refuses_a_bad_email_is_one_per_email_and_item_shows_set_on_the_next_visit_and_is_removed_on_confirm()
    {
        var (product, variant) = outOfStock("AL2", withVariant: true);
        // The fragment carries the variant's UUID, the same value passed to the component as
        // ParentUUID.
        var url = $"/produkt/{product.UUID}#{variant.UUID}";
        using (var visitor = new Visitor(shop, url))
        {
            // The address has no '@', so creating the alert must fail.
            visitor.Bunit.JSInterop.Setup<string>("webTools.prompt", _ => true).SetResult("al2-at-garrarex.test");
            var dog = visitor.Bunit.Render<WatchDogComponent>(p => p.Add(it => it.ParentUUID, variant.UUID).Add(it => it.ModuleKey, "katalog"));

            dog.Find("a.pes").Click();

            // The refusal reaches the visitor through webTools.alert, which Visitor.Alerts
            // collects.
            dog.WaitForAssertion(() => Assert.Contains("Chyba vytvoření hlídacího psa: Zadaný e-mail není platný", visitor.Alerts));
            Assert.Equal("Hlídací pes", dog.Find(".watch-dog").TextContent.Trim());
            Assert.Empty(dogs("al2-at-garrarex.test"));
        }

        string uuid;
        using (var scope = shop.Services.CreateScope())
        {
            var service = scope.ServiceProvider.GetRequiredService<WatchDogService>();
            uuid = (await service.Create(variant.UUID, "al2@garrarex.test", url, "base", "katalog")).UUID;
            // Creating again with the same address in different letter case returns the first
            // alert's UUID, so addresses are matched case-insensitively and only one alert exists
            // per address and item.
            Assert.Equal(uuid, (await service.Create(variant.UUID, "AL2@GarraRex.test", url, "base", "katalog")).UUID);
        }

        // The cookie is set up as the component names it, wd_katalog_<variant UUID>=<lowercased
        // alert UUID>, so the component starts in the "set" state.
        using (var visitor = new Visitor(shop, url, cookie: $"wd_katalog_{variant.UUID}={uuid.ToLower()}"))
        {
            // Removal asks for confirmation, so the confirm stub answers yes.
            visitor.Bunit.JSInterop.Setup<bool>("webTools.confirm", _ => true).SetResult(true);
            var dog = visitor.Bunit.Render<WatchDogComponent>(p => p.Add(it => it.ParentUUID, variant.UUID).Add(it => it.ModuleKey, "katalog"));
            Assert.Equal("Hlídací pes nastaven odebrat", dog.Find(".watch-dog").TextContent.Trim());

            dog.Find(".dog-active a").Click();

            dog.WaitForAssertion(() => Assert.Equal("Hlídací pes", dog.Find(".watch-dog").TextContent.Trim()));
            Assert.Empty(dogs("al2@garrarex.test"));
            // Removal also expires the cookie by setting its date to the Unix epoch.
            Assert.Matches($"wd_katalog_{variant.UUID}=; expires=Thu, 01 Jan 1970", visitor.Http.Response.Headers.SetCookie.ToString());
        }
    }

    [Fact]
    public void CheckDogs_mails_a_variant_back_in_stock_keeps_items_still_out_and_deletes_alerts_on_nothing()
    {
        var (product, variant) = outOfStock("AL3", withVariant: true);
        var (waiting, _) = outOfStock("AL3W");
        using (var ctx = RepositoryDbContext.Create())
        {
            // The variant's alert carries a Url, which the mail link is taken from.
            ctx.Save(new WatchDog { ParentUUID = variant.UUID, Email = "al3-variant@garrarex.test", Url = "http://localhost/produkt/" + product.UUID });
            ctx.Save(new WatchDog { ParentUUID = waiting.UUID, Email = "al3-waiting@garrarex.test" });
            // A random ParentUUID matches no product or variant, which covers an alert pointing at
            // nothing.
            ctx.Save(new WatchDog { ParentUUID = Guid.NewGuid().ToString(), Email = "al3-nothing@garrarex.test" });
        }
        // Only the variant gets stock; the product AL3W stays at 0.
        raiseStock(variant.UUID);

        checkDogs();

        // The mailed link points at the parent product's page, not at the variant.
        Assert.Contains($"href=\"http://localhost/produkt/{product.UUID}\"", Assert.Single(mails("al3-variant@garrarex.test")));
        Assert.Empty(dogs("al3-variant@garrarex.test"));
        Assert.Single(dogs("al3-waiting@garrarex.test"));
        // An alert whose item no longer exists is deleted without any mail being sent.
        Assert.Empty(dogs("al3-nothing@garrarex.test"));
        Assert.Empty(mails("al3-waiting@garrarex.test").Concat(mails("al3-nothing@garrarex.test")));
    }
    #endregion

    #region Contact form
    /// <summary>
    /// Fields are found by placeholder and filled with Input, which fires oninput. The consent box
    /// is changed only when consent is true, so false leaves it unticked.
    /// </summary>
    private static IRenderedComponent<Form_Layout> fill(Visitor visitor, string name, string phone, string email, string text, bool consent)
    {
        var form = visitor.Bunit.Render<Form_Layout>();
        form.Find("input[placeholder='Jméno a příjmení']").Input(name);
        form.Find("input[placeholder='Telefon']").Input(phone);
        form.Find("input[placeholder='E-mail']").Input(email);
        form.Find("textarea").Input(text);
        if (consent) form.Find("#confirmRules").Change(true);
        return form;
    }

    /// <summary>
    /// Stored posts are looked up by message text, which each test makes unique.
    /// </summary>
    private static FormPosted[] posted(string text)
    {
        using var ctx = RepositoryDbContext.Create();
        return ctx.Set<FormPosted>().Where(it => it.Text == text).ToArray();
    }

    [Fact]
    public async Task Contact_form_with_valid_values_is_stored_mailed_and_answered()
    {
        // The page is fetched over real HTTP, not bunit, to check the consent link in the full
        // page.
        var page = WebUtility.HtmlDecode(await shop.CreateClient().GetStringAsync("/kontakt"));
        Assert.Contains("<a href=\"/zasady-ochrany-osobnich-udaju\" target=\"gdpr\">zpracováním osobních údajů</a>", page);
        using var visitor = new Visitor(shop, "/kontakt");
        // The message contains HTML tags, so the test can check that the mail escapes them.
        var form = fill(visitor, "Jana Kontaktní", "+420 777 123 456", "jana@garrarex.test", "Máte <b>lokomotivu</b> T 478?", consent: true);

        form.Find("input[value='Odeslat']").Click();

        // FirstChild takes only the message text, leaving out the button inside the same element.
        form.WaitForAssertion(() => Assert.Equal("Děkujeme, Vaše zpráva byla odeslána.", form.Find(".form-message .form-window-o").FirstChild.TextContent.Trim()));
        var stored = Assert.Single(posted("Máte <b>lokomotivu</b> T 478?"));
        // FormName is "contact", and the Url comes from the Visitor's resolved address.
        Assert.Equal(("Jana Kontaktní", "+420 777 123 456", "jana@garrarex.test", "contact", "http://localhost/kontakt"), (stored.Name, stored.Phone, stored.Email, stored.FormName, stored.Url));
        var mail = Assert.Single(mails("Jana Kontaktní"));
        Assert.Contains("To: info@garrarex.example", mail);
        // The tags arrive HTML-escaped in the mail body, not as markup.
        Assert.Contains("Máte &lt;b&gt;lokomotivu&lt;/b&gt; T 478?", mail);
        // No name input with a value attribute is left, so the form was cleared after sending.
        Assert.Empty(form.FindAll("input[placeholder='Jméno a příjmení'][value]"));

        form.Find(".form-message button").Click();
        Assert.Empty(form.FindAll(".form-message"));
    }

    /// <summary>
    /// Each row spoils one thing: an empty name, an email without '@', a phone with letters, or
    /// missing consent. The message is null where only the field's is-invalid class is checked.
    /// </summary>
    [Theory]
    [InlineData("", "+420 777 000 001", "empty@garrarex.test", true, "input[placeholder='Jméno a příjmení']", null)]
    [InlineData("Petr Špatný", "+420 777 000 002", "petr-garrarex.test", true, "input[placeholder='E-mail']", "Prosíme zadejte platný e-mail!")]
    [InlineData("Pavel Telefon", "12ab", "pavel@garrarex.test", true, "input[placeholder='Telefon']", "Prosíme zadejte platný telefon!")]
    [InlineData("Eva Bezsouhlasu", "", "eva@garrarex.test", false, "#confirmRules", null)]
    public void Contact_form_is_refused_and_the_field_marked_when_a_value_is_wrong_or_consent_missing(string name, string phone, string email, bool consent, string field, string? message)
    {
        // The text is built from the email, so posted() finds only this row's submission.
        var text = "Dotaz od " + email;
        using var visitor = new Visitor(shop, "/kontakt");
        var form = fill(visitor, name, phone, email, text, consent);
        // Before submitting, the consent box is not marked invalid, so the marking comes only from
        // the submit.
        Assert.Empty(form.FindAll("#confirmRules.is-invalid, .is-invalid > #confirmRules"));

        form.Find("input[value='Odeslat']").Click();

        Assert.Contains("is-invalid", form.Find(field).ClassName);
        // The error text is looked for in the field's parent element.
        if (message != null) Assert.Contains(message, form.Find(field).ParentElement.TextContent);
        Assert.Empty(form.FindAll(".form-message"));
        // A refused form shows no thank-you message and stores nothing.
        Assert.Empty(posted(text));
    }
    #endregion

    /// <summary>The mails in the pickup folder (bodies decoded) that contain the text.</summary>
    private string[] mails(string text)
    {
        // Returns nothing while the mail folder has not been created yet.
        var dir = Path.Combine(shop.ContentRoot, "App_Data", "mail");
        return !Directory.Exists(dir) ? [] : Directory.GetFiles(dir).Select(file =>
        {
            var raw = File.ReadAllText(file);
            // Headers and body are split at the first blank line, searched ordinally.
            var split = raw.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            // Only bodies whose headers declare base64 are decoded; other files are matched as
            // they are, headers included.
            if (split < 0 || !raw[..split].Contains("Content-Transfer-Encoding: base64")) return raw;
            // The whole body is decoded as one UTF-8 base64 block; Trim drops the surrounding line
            // breaks.
            return raw[..split] + "\r\n\r\n" + Encoding.UTF8.GetString(Convert.FromBase64String(raw[split..].Trim()));
        }).Where(it => it.Contains(text)).ToArray();
    }
}
