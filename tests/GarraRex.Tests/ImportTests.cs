/*
 * Tests the ABF import of the Hacker shop. Each test drops a numbered data set into the input
 * folder with shop.DropSet, runs shop.ImportHacker, and checks the returned log, where the files
 * ended up, and the stored rows, country list and currency rates. A processed file moves to bak
 * next to a log. A failing file stays in the input folder, and its error goes to an
 * -import-ERROR.log and to one mail. A second set with the same number, such as 3_2 or 6_2,
 * changes or deletes what the first set created, so those tests depend on the order of their two
 * imports.
 */
using Develope.Contents;
using Develope.Membership.Services;
using Develope.Shop.Configs;
using Develope.Shop.Models;
using Develope.Web.Models;
using Develope.WebModules.Models;
using GarraRex.Models.Contents;
using GarraRex.Services;
using Microsoft.Extensions.DependencyInjection;
using Parameter = GarraRex.Models.Contents.Parameter;
using ParameterValue = GarraRex.Models.Contents.ParameterValue;
using Product = GarraRex.Models.Contents.Product;
using ProductPrice = GarraRex.Models.Contents.ProductPrice;
using ProductVariant = GarraRex.Models.Contents.ProductVariant;
using Tree = GarraRex.Models.Contents.Tree;

namespace GarraRex.Tests;

[Collection("shop")]
public class ImportTests(ShopFactory shop)
{
    [Fact]
    public async Task ImportAbfHacker_imports_every_file_kind_of_the_data_set()
    {
        // The EUR rate is set to 20 in both the saved config and the static front currency. The
        // later checks for 25 then show that the import updated both.
        var config = new ShopConfig { SiteName = "base", ModuleKey = "eshop" }.AsActual();
        config.Currencies.Single(it => it.Currency == "EUR").Rate = CustomFrontCurrencyService.EURCurrency.Rate = 20m;
        config.Save();
        // These orders exist before the import so the data set can change their state: I2-000001
        // ends up confirmed and I2-000002 stays new.
        Abf.SaveOrder("I2-000001");
        Abf.SaveOrder("I2-000002");
        // The images are put in foto before the import. The import moves the ones it uses into the
        // shop's products folder.
        foreach (var image in new[] { "i2p1.jpg", "i2p1-2.jpg", "i2v1-a.jpg", "i2p2-a.jpg" })   // i2p2-b.jpg is missing
            Abf.Write(Path.Combine(shop.Abf, "foto", image));
        var files = shop.DropSet("2_1");

        var log = await shop.ImportHacker();

        // Set 2_1 has 15 files. Each one must appear in the log, be in bak and be gone from the
        // input folder.
        Assert.Equal(15, files.Length);
        Assert.All(files, it => Assert.Contains($"Processing file {it}", log));
        Assert.All(files, it => Assert.True(File.Exists(shop.In("bak", it)) && !File.Exists(shop.In(it))));
        // Each stat reads "imported from read". The users stat also counts accounts with the low
        // password policy and with an empty password.
        foreach (var stat in new[] { "3 categories from 3", "2 products from 2", "1 variants from 1", "1 related products from 1", "1 parameters from 1",
                     "1 parameter values from 1", "3 users values from 3 low password policy: 1 empty password: 0" })
            Assert.Contains("Imported/updates " + stat, log);
        Assert.Contains("Import Ok.", log);
        // Each country warning is in the returned log and in exactly one log file kept in bak.
        foreach (var warning in new[] { "Stát 902 nemá ISO kód", "Stát 903 nemá název", "Stát 904 má duplicitní ISO kód s 901" })
        {
            Assert.Contains(warning, log);
            Assert.Single(shop.BakLogs(warning));
        }

        Assert.Equal(25m, new ShopConfig { SiteName = "base", ModuleKey = "eshop" }.AsActual().Currencies.Single(it => it.Currency == "EUR").Rate);
        Assert.Equal(25m, CustomFrontCurrencyService.EURCurrency.Rate);
        // The import updates the country list and saves it to the JSON file. XC is not added.
        Assert.Equal("Xandrie", CountryService.Countries["XA"].Jmeno_zeme);
        Assert.False(CountryService.Countries.ContainsKey("XC"));
        Assert.Contains("Xandrie", File.ReadAllText(CountryService.CountriesJsonPath));

        using var ctx = RepositoryDbContext.Create();
        // Single throws unless exactly one tree has the import id, so these lookups also check
        // that there are no duplicates.
        Tree tree(string id) => ctx.Set<Tree>().Single(it => it.ImportId == id);
        Assert.Equal(tree("2000000").UUID, tree("2010000").ParentTreeUUID);
        Assert.Equal(tree("2000000").UUID, tree("2020000").ParentTreeUUID);
        // Translations are listed as "language:Field=value".
        Assert.Equal(["de:Title=Garten", "en:Title=Garden"], ctx.Translations(tree("2000000")).Order());

        var p1 = ctx.Set<Product>().Single(it => it.ImportId == "I2P1");
        var p2 = ctx.Set<Product>().Single(it => it.ImportId == "I2P2");
        var v1 = ctx.Set<ProductVariant>().Single(it => it.ImportId == "I2V1");
        Assert.Equal(("Sekačka", "A-I2P1", "8590000000011", "akce", tree("2010000").UUID), (p1.Title, p1.Code, p1.CodeEan, p1.ProductAction, p1.TreeUUID));
        // p2 is stored with an amount of 0 and, as the next check shows, is not published.
        Assert.Equal<decimal?[]>([0.21m, 105m, 205m, 2.5m, 13m, 0m], [p1.VatRate, p1.Price, p1.PriceWithVat, p1.Weight, p1.Amount, p2.Amount]);
        Assert.Equal((true, false), (p1.Published, p2.Published));
        Assert.Contains("en:Title=Mower", ctx.Translations(p1));
        Assert.Contains("de:Title=Mäher", ctx.Translations(p1));
        Assert.Contains("en:ShortText=Short text", ctx.Translations(p1));
        // The English title and short text are stored, but no English Text translation is.
        Assert.DoesNotContain(ctx.Translations(p1), it => it.StartsWith("en:Text="));
        // p1's main TreeUUID is 2010000, but its "catalog" categories are 2000000 and 2020000.
        Assert.Equal(["2000000", "2020000"], ctx.GetCategories<Product, Tree>(p1, "catalog").Select(it => it.ImportId).Order());
        Assert.Equal("/files/shop-images/products/i2p1.jpg", p1.Image);
        Assert.True(File.Exists(Develope.Environment.Current.MapVirtualPath(p1.Image)));
        // The image has been moved out of foto and into the shop.
        Assert.False(File.Exists(Path.Combine(shop.Abf, "foto", "i2p1.jpg")));
        string[] gallery(Product p) => ctx.Set<GalleryImage>().Where(it => it.ParentUUID == p.UUID).Select(it => it.Image).AsEnumerable().Select(Path.GetFileName).Order().ToArray();
        // The variant's image goes into its product's gallery. p2 gets only the one image that
        // exists in foto.
        Assert.Equal(["i2p1-2.jpg", "i2v1-a.jpg"], gallery(p1));
        Assert.Equal(["i2p2-a.jpg"], gallery(p2));
        // One document is a file link with no text, and the other is text with no file.
        Assert.Equal([("1", "https://example.com/navod.pdf", null), ("2", null, "<p>Záruka</p>")],
            ctx.Set<Document>().Where(it => it.ParentUUID == p1.UUID).OrderBy(it => it.Title).Select(it => ValueTuple.Create(it.Title, it.FileName, it.Text)).ToArray());

        Assert.Equal((p1.UUID, "Červená", "#f00", 6m), (v1.ProductUUID, v1.Title, v1.Colour, v1.Amount));
        Assert.Contains("en:Title=Red", ctx.Translations(v1));

        var prices = ctx.Set<PriceList>().Where(it => it.ProductUUID == p1.UUID || it.ProductUUID == p2.UUID).ToList();
        // Range(101, 9) gives 101 to 109, the prices for dealer levels 1 to 9 ordered by Dealer.
        // The variant gets its own nine rows.
        Assert.Equal(Enumerable.Range(101, 9).Select(it => (decimal?)it),
            prices.Where(it => it.ProductUUID == p1.UUID && it.VariantUUID == null && it.Dealer > 0).OrderBy(it => it.Dealer).Select(it => it.Price));
        Assert.Equal(9, prices.Count(it => it.VariantUUID == v1.UUID && it.Dealer > 0));
        // Rows with a negative Dealer are promotions, formatted with action code, price and end
        // date. For example, "I2P1 -1 VO 90 2099-12-31", while I2P2's row has an empty action
        // code.
        Assert.Equal(["I2P1 -1 VO 90 2099-12-31", "I2P2 -2  50 2099-12-31"], prices.Where(it => it.Dealer < 0)
            .Select(it => $"{(it.ProductUUID == p1.UUID ? "I2P1" : "I2P2")} {it.Dealer} {it.ActionCode} {it.Price:0.##} {it.ActionTo:yyyy-MM-dd}").Order());

        var related = ctx.Set<RelatedProduct>().Single(it => it.ProductUUID == p1.UUID);
        Assert.Equal((p2.UUID, "Hadice k sekačce"), (related.RelatedProductUUID, related.Title));

        var parameter = ctx.Set<Parameter>().Single(it => it.ImportId == "I2PAR1");
        var value = ctx.Set<ParameterValue>().Single(it => it.ParentUUID == p1.UUID);
        Assert.Equal(["de:Name=Gewicht", "en:Name=Weight"], ctx.Translations(parameter).Order());
        Assert.Equal((parameter.UUID, "2 kg"), (value.ParameterUUID, value.Value));
        Assert.Equal(["de:Value=2 Kilo"], ctx.Translations(value));

        var user = ctx.Set<CustomMembershipUser>().Single(it => it.Email == "i2a@garrarex.test");
        Assert.Equal(("10_000201", 3, "12345678", "CZ12345678", "Jan"), (user.CisloFirmy, user.Dealer, user.IC, user.DIC, user.FirstName));
        var address = ctx.Set<Address>().Single(it => it.ParentUUID == user.UUID);
        Assert.Equal(("I2 s.r.o.", "Polní 1", "Brno", "60200", "CZ", "777111222"), (address.Company, address.Street, address.City, address.PostCode, address.Country, address.Phone));
        Assert.StartsWith("88_", ctx.Set<CustomMembershipUser>().Single(it => it.Email == "i2c@garrarex.test").CisloFirmy);   // no company number: the shop's own
        await shop.WithServices(async services =>
        {
            var membership = services.GetRequiredService<MembershipService>();
            // "abc" is shorter than the six characters the password rules require. The import
            // still stored it, which matches the "low password policy: 1" count.
            Assert.True(await membership.CheckLoginAsync("i2a@garrarex.test", "abc"));
            Assert.True(await membership.CheckLoginAsync("i2b@garrarex.test", "Silne.Heslo1"));
        });

        // Special prices are keyed by "10_201_" plus the product or variant import id. The
        // variant's price carries both the product and the variant UUID.
        var special = ctx.Set<ProductPrice>().Where(it => it.ImportId.StartsWith("10_201_")).ToDictionary(it => it.ImportId);
        Assert.Equal((p1.UUID, null, 80m), (special["10_201_I2P1"].ProductUUID, special["10_201_I2P1"].VariantUUID, special["10_201_I2P1"].Price.Value));
        Assert.Equal((p1.UUID, v1.UUID, 70m), (special["10_201_I2V1"].ProductUUID, special["10_201_I2V1"].VariantUUID, special["10_201_I2V1"].Price.Value));

        Assert.Equal(OrderService.OrderState_Confirmed, ctx.Set<Order>().Single(it => it.Number == "I2-000001").OrderState);
        Assert.Equal(OrderService.OrderState_New, ctx.Set<Order>().Single(it => it.Number == "I2-000002").OrderState);
    }

    [Fact]
    public async Task ImportAbfNorririx_is_refused_on_a_Hacker_shop_and_touches_no_file()
    {
        // The dropped currency file must stay in data_in_vlackovna, and nothing may appear under
        // data_out_vlackovna.
        var dataIn = Path.Combine(shop.Abf, "data_in_vlackovna");
        shop.Drop("vlackovna", "meny_9_1.xml");
        try
        {
            var log = await shop.Get("/Import/ImportAbfNorririx");

            Assert.Contains("ERROR: Different systems - import: Vlackovna release: Hacker", log);
            Assert.Equal(["meny_9_1.xml"], Directory.GetFileSystemEntries(dataIn).Select(Path.GetFileName));
            Assert.Empty(Directory.GetFiles(Path.Combine(shop.Abf, "data_out_vlackovna"), "*", SearchOption.AllDirectories));
        }
        finally
        {
            // The refused import leaves the file where it is, so it is removed here to keep it out
            // of later tests.
            File.Delete(Path.Combine(dataIn, "meny_9_1.xml"));
        }
    }

    [Fact]
    public async Task Delete_codes_3_and_4_remove_what_the_first_import_created()
    {
        // The first set creates four D3P products, country XF, a special price, a related product
        // and two documents on D3P3.
        shop.DropSet("3_1");
        await shop.ImportHacker();
        Assert.True(CountryService.Countries.ContainsKey("XF"));
        using (var ctx = RepositoryDbContext.Create())
        {
            Assert.Equal(4, ctx.Set<Product>().Count(it => it.ImportId.StartsWith("D3P")));
            Assert.Single(ctx.Set<ProductPrice>().Where(it => it.ImportId == "10_301_D3P3"));
            Assert.Single(ctx.Set<RelatedProduct>().Where(it => it.Title == "D3P4"));
            Assert.Equal(2, ctx.Set<Document>().Count(it => it.ParentUUID == ctx.Set<Product>().Single(p => p.ImportId == "D3P3").UUID));
        }
        // After the second set only D3P3 and D3P4 remain. XF, the extra parameters, p3's parameter
        // values, the related rows and the special price are gone, and p3's documents are replaced
        // by a single one.
        var files = shop.DropSet("3_2");

        var log = await shop.ImportHacker();

        Assert.All(files, it => Assert.True(File.Exists(shop.In("bak", it))));
        // Both related rows are read and none is stored, yet the log has no ERROR.
        Assert.Contains("Imported/updates 0 related products from 2", log);
        Assert.DoesNotContain("ERROR", log);
        Assert.False(CountryService.Countries.ContainsKey("XF"));
        using (var ctx = RepositoryDbContext.Create())
        {
            var p3 = ctx.Set<Product>().Single(it => it.ImportId == "D3P3");
            var p4 = ctx.Set<Product>().Single(it => it.ImportId == "D3P4");
            Assert.Equal(["D3P3", "D3P4"], ctx.Set<Product>().Where(it => it.ImportId.StartsWith("D3P")).Select(it => it.ImportId).AsEnumerable().Order());
            Assert.Equal(["D3PAR1"], ctx.Set<Parameter>().Where(it => it.ImportId.StartsWith("D3PAR")).Select(it => it.ImportId));
            Assert.Empty(ctx.Set<ParameterValue>().Where(it => it.ParentUUID == p3.UUID));
            Assert.Empty(ctx.Set<RelatedProduct>().Where(it => it.ProductUUID == p3.UUID || it.ProductUUID == p4.UUID));
            Assert.Empty(ctx.Set<ProductPrice>().Where(it => it.ImportId == "10_301_D3P3"));
            Assert.Equal([("1", "https://example.com/d3-novy.pdf")], ctx.Set<Document>().Where(it => it.ParentUUID == p3.UUID).Select(it => ValueTuple.Create(it.Title, it.FileName)).ToArray());
        }
    }

    [Fact]
    public async Task Rows_without_their_category_or_parent_product_are_skipped_with_a_warning_in_the_log()
    {
        var files = shop.DropSet("4_1");

        var log = await shop.ImportHacker();

        string[] warnings = ["Nenalezena kategorie id '9999999' pro produkt A-R4P1 Bez kategorie", "Nenalezen produkt id 'R4NOPE' pro variantu A-R4V1 Bez produktu"];
        Assert.All(warnings, it => Assert.Contains(it, log));
        // Both skip warnings must be in the same -import.log kept in bak.
        Assert.Contains(shop.BakLogs(warnings[0]), it => it.EndsWith("-import.log") && File.ReadAllText(it).Contains(warnings[1]));
        // Skipped rows do not make the import fail, so the files still move to bak.
        Assert.Contains("Imported/updates 0 products from 1", log);
        Assert.Contains("Imported/updates 0 variants from 1", log);
        Assert.All(files, it => Assert.True(File.Exists(shop.In("bak", it))));
        using var ctx = RepositoryDbContext.Create();
        Assert.Empty(ctx.Set<Product>().Where(it => it.ImportId == "R4P1"));
        Assert.Empty(ctx.Set<ProductVariant>().Where(it => it.ImportId == "R4V1"));
    }

    [Fact]
    public async Task A_failing_file_stays_and_is_logged_and_mailed_once_while_it_fails_the_same_way()
    {
        const string admin = "import-admin@company.example", error = "Není importován parametr s Id: F5NOPAR";
        // The mail count is taken before the import, so the check compares against it.
        var mails = shop.Mails(admin);
        shop.DropSet("5_1");
        try
        {
            var log = await shop.ImportHacker();
            // The second run hits the same failure, yet there must still be only one error log and
            // one new mail.
            await shop.ImportHacker();

            Assert.Contains("ERROR: " + error, log);
            Assert.True(File.Exists(shop.In("techlink_5_1.xml")));
            Assert.False(File.Exists(shop.In("bak", "techlink_5_1.xml")));
            Assert.EndsWith("-import-ERROR.log", Assert.Single(shop.BakLogs(error)));
            Assert.Equal(mails + 1, shop.Mails(admin));
        }
        finally
        {
            // The failing file never leaves the input folder, so it is removed here.
            File.Delete(shop.In("techlink_5_1.xml"));
        }
    }

    [Fact]
    public async Task A_promotion_is_kept_through_its_last_day_and_removed_after_it()
    {
        shop.DropSet("6_1");
        await shop.ImportHacker();
        // The promotion ends today and is still present after the first import.
        Assert.Equal([(PriceList.DealerActionMo, DateTime.Today)], promotions());

        shop.DropSet("6_2");
        await shop.ImportHacker();
        // After set 6_2 only a VO promotion ending today is listed.
        Assert.Equal([(PriceList.DealerActionVo, DateTime.Today)], promotions());

        static (int, DateTime)[] promotions()
        {
            using var ctx = RepositoryDbContext.Create();
            var product = ctx.Set<Product>().Single(it => it.ImportId == "A6P1");
            // AsEnumerable makes the tuples get built in memory from the loaded rows.
            return ctx.Set<PriceList>().Where(it => it.ProductUUID == product.UUID && it.Dealer < 0).AsEnumerable()
                .Select(it => (it.Dealer.Value, it.ActionTo.Value)).ToArray();
        }
    }

    [Fact]
    public async Task New_products_and_variants_without_translations_get_their_own_prices()
    {
        shop.DropSet("7_1");

        await shop.ImportHacker();

        using var ctx = RepositoryDbContext.Create();
        var product = ctx.Set<Product>().Single(it => it.ImportId == "N7P1");
        var variant = ctx.Set<ProductVariant>().Single(it => it.ImportId == "N7V1");
        // Only dealer-level 1 rows are read, one for the product itself and one for its variant.
        var prices = ctx.Set<PriceList>().Where(it => it.ProductUUID == product.UUID && it.Dealer == 1).ToList();
        Assert.Equal(11m, prices.Single(it => it.VariantUUID == null).Price);
        Assert.Equal(77m, prices.Single(it => it.VariantUUID == variant.UUID).Price);
    }

    [Fact]
    public async Task An_import_mails_and_deletes_the_stock_alerts_of_items_back_in_stock()
    {
        using (var ctx = RepositoryDbContext.Create())
        {
            // A product with stock and a stock alert for it. The import runs with no data set
            // dropped.
            var product = ctx.Save(new Product { ImportId = "W1P1", Title = "Hlídaný", Amount = 3 });
            ctx.Save(new WatchDog { ParentUUID = product.UUID, Email = "dog-w1@garrarex.test" });
        }

        await shop.ImportHacker();

        // Exactly one mail is sent, and the alert row is deleted.
        Assert.Equal(1, shop.Mails("dog-w1@garrarex.test"));
        using (var ctx = RepositoryDbContext.Create())
            Assert.Empty(ctx.Set<WatchDog>().Where(it => it.Email == "dog-w1@garrarex.test"));
    }
}
