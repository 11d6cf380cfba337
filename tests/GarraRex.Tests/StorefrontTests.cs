/*
 * Tests the storefront on the shared "shop" host. Each test first awaits client(), which copies
 * the Data/storefront files into the hacker import folder and calls the import endpoint once per
 * factory instance. Tests then read pages over HTTP or render components through Visitor. Pages
 * link by UUID, so uuid() looks identifiers up in the repository database by title or import id.
 * The ProductService region resolves the service in a fresh scope with a hand-made HttpContext,
 * optionally signed in as a newly saved member of a given dealer level, and checks pricing, stock
 * and badge rules on in-memory products.
 */
using System.Net;
using System.Security.Claims;
using Bunit;
using Develope.Contents;
using Document = Develope.WebModules.Models.Document;
using GarraRex.Components;
using GarraRex.Models.Contents;
using GarraRex.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace GarraRex.Tests;

/// <summary>The storefront on the catalogue imported from Data/storefront.</summary>
[Collection("shop")]
public class StorefrontTests(ShopFactory shop)
{
    /// <summary>
    /// The lock and the static field are shared by every test of the class, so concurrent first
    /// calls import only once; imported holds the factory whose host already has the catalogue.
    /// </summary>
    private static readonly SemaphoreSlim importLock = new(1);
    private static ShopFactory imported;

    /// <summary>Imports the storefront catalogue once per host (categories, products, variants, stock, EUR rate 25).</summary>
    private async Task<HttpClient> client(string cookie = null)
    {
        await importLock.WaitAsync();
        try
        {
            // Comparing with the factory instead of a plain flag makes a different ShopFactory
            // instance, with its own temporary root and database, get the import again.
            if (imported != shop)
            {
                // Copies overwrite, so running the import for a second factory does not fail on
                // files already present.
                foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data", "storefront")))
                    File.Copy(file, Path.Combine(shop.Abf, "data_in_hacker", Path.GetFileName(file)), true);
                // The request both runs the import and checks that all 21 products of the data set
                // were imported or updated.
                Assert.Contains("Imported/updates 21 products from 21", await shop.CreateClient().GetStringAsync("/Import/ImportAbfHacker"));
                // Set only after the assertion passed, so if the import fails, the next test tries
                // it again; the finally block still releases the lock.
                imported = shop;
            }
        }
        finally { importLock.Release(); }
        // Each call returns a new client; the optional cookie goes in as a raw header, for example
        // the product sort preference.
        var http = shop.CreateClient();
        if (cookie != null) http.DefaultRequestHeaders.Add("Cookie", cookie);
        return http;
    }

    /// <summary>
    /// AsEnumerable loads the whole table before the predicate runs, so any C# condition works;
    /// First throws when nothing matches, which fails the test.
    /// </summary>
    private static string uuid<T>(Func<T, bool> where) where T : ContentBase
    {
        using var ctx = RepositoryDbContext.Create();
        return ctx.Set<T>().AsEnumerable().First(where).UUID;
    }

    /// <summary>
    /// IndexOf gives -1 for missing text, so the callers' check that positions are positive and
    /// ascending also fails when any text is absent.
    /// </summary>
    private static int[] positions(string html, params string[] texts) => texts.Select(it => html.IndexOf(it, StringComparison.Ordinal)).ToArray();

    [Fact]
    public async Task Tree_menu_lists_special_trees_and_categories_and_an_action_page_lists_its_products()
    {
        var http = await client();
        var home = WebUtility.HtmlDecode(await http.GetStringAsync("/"));
        var action = WebUtility.HtmlDecode(await http.GetStringAsync("/katalog/akce"));

        // The special action tree is linked by its slug, while categories are linked by the UUID
        // looked up from the database.
        Assert.Contains("<a href=\"/katalog/akce\" class=\"\">Akce</a>", home);
        Assert.Contains($"href=\"/katalog/{uuid<Tree>(it => it.Title == "Lokomotivy")}\"><span>Lokomotivy</span>", home);
        Assert.Contains("Lokomotiva E 499 Bobina", action);
        Assert.Contains("Kolej rovná 166 mm", action);
        // This product is in the catalogue but not in the action, so the action page must list
        // only its own products.
        Assert.DoesNotContain("Parní lokomotiva", action);
    }

    [Fact]
    public async Task Category_lists_its_products_sorted_by_the_cookie_with_badges_and_from_prices()
    {
        // The cookie holds the integer value of the sort enum; PriceDesc expects the most
        // expensive locomotive first.
        var http = await client("Catalog.ProductsSort=" + (int)DevProducts.SortType.PriceDesc);
        var html = WebUtility.HtmlDecode(await http.GetStringAsync("/katalog/" + uuid<Tree>(it => it.Title == "Lokomotivy")));

        var order = positions(html, "Parní lokomotiva 475.1 Šlechtična", "Lokomotiva T 478 Bardotka", "Lokomotiva E 499 Bobina");
        Assert.True(order[0] > 0 && order[0] < order[1] && order[1] < order[2], string.Join(",", order));
        Assert.Contains("Doprava zdarma", html);
        Assert.Contains("<div class=\"akce\">Akce</div>", html);
        // The text between the second and third titles is the Bardotka's card, which must show the
        // "od" from-price named by the test.
        Assert.Contains("od", html[order[1]..order[2]]);
        Assert.DoesNotContain("Cisternový vůz", html);
    }

    [Fact]
    public async Task Category_pages_the_products()
    {
        var http = await client();
        var wagons = "/katalog/" + uuid<Tree>(it => it.Title == "Vagóny");
        var first = await http.GetStringAsync(wagons);
        // The second page is ?page=1, the address the first page must link to.
        var second = await http.GetStringAsync(wagons + "?page=1");

        Assert.Contains($"href=\"{wagons}?page=1\"", first);
        // Split length minus one counts the product title elements; the two pages together must
        // hold the 15 wagons.
        Assert.Equal(15, new[] { first, second }.Sum(it => it.Split("class=\"product-item-nazev\"").Length - 1));
    }

    [Fact]
    public async Task Detail_preselects_the_variant_of_the_link_and_shows_its_stock()
    {
        // Only the import is needed here; the detail is rendered through bUnit, not fetched.
        await client();
        var product = uuid<Product>(it => it.ImportId == "SF04");
        var variant = uuid<ProductVariant>(it => it.ImportId == "SF04A");
        // The fragment is the variant UUID; the rendered detail must preselect that variant, as
        // its stock line and price show.
        using var visitor = new Visitor(shop, $"/produkt/{product}#{variant}");

        var detail = visitor.Bunit.Render<DevProductDetail>(p => p.Add(it => it.ModuleKey, "katalog"));

        Assert.Equal("SKLADEM 2 ks", detail.Find(".dostupnost").TextContent.Trim());
        Assert.Contains("Epocha III", detail.Find("h1").TextContent);
        // The formatted price may contain non-breaking spaces, replaced so it compares with a
        // plain space.
        Assert.Equal("890 Kč", detail.Find(".price").TextContent.Replace('\u00a0', ' ').Trim());
    }

    [Fact]
    public async Task Unknown_product_answers_404()
    {
        var response = await (await client()).GetAsync("/produkt/no-such-product");

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        Assert.Contains("Stránka nebyla nalezena", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Search_suggests_from_the_fourth_character_and_opens_the_results_page()
    {
        var http = await client();
        using var visitor = new Visitor(shop, "/");
        var search = visitor.Bunit.Render<SearchComponent>();
        var input = search.Find("input.search-pole");

        // Three characters give no product links; the fourth must bring the three matching
        // locomotives.
        input.Input("Lok");
        Assert.Empty(search.FindAll("a[href^='/produkt/']"));
        input.Input("Loko");
        Assert.Equal(3, search.FindAll("a[href^='/produkt/']").Count);
        // Enter on the field must navigate to the results page with the typed text as the last
        // path segment.
        search.Find("input.search-pole").KeyUp(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Code = "Enter" });
        Assert.EndsWith("/vysledky-hledani/Loko", visitor.Uri);

        var results = WebUtility.HtmlDecode(await http.GetStringAsync("/vysledky-hledani/Bobina"));
        Assert.Contains("Výsledky hledání: 'Bobina'", results);
        Assert.Contains("Lokomotiva E 499 Bobina", results);
        Assert.DoesNotContain("Bardotka", results);
    }

    [Fact]
    public async Task Search_matches_every_word_in_any_case_and_lists_the_results_in_czech_order()
    {
        var http = await client();
        // The titles share the word Qx7 and differ in first letter and case, so the result order
        // shows which collation sorts them.
        foreach (var (code, title) in new[] { ("SR-1", "Vrtačka Qx7"), ("SR-2", "šroubovák Qx7"), ("SR-3", "Sada bitů Qx7") })
        {
            var product = Seed.Product(code, 100);
            product.Title = title;
            // Each product is saved through its own context before the searches run.
            using var ctx = RepositoryDbContext.Create();
            ctx.Save(product);
        }

        var all = WebUtility.HtmlDecode(await http.GetStringAsync("/vysledky-hledani/qx7"));
        // The words differ in case from the titles; only the title containing both may be listed,
        // so Vrtačka, having only Qx7, must be missing.
        var words = WebUtility.HtmlDecode(await http.GetStringAsync("/vysledky-hledani/ŠROUB+qx7"));

        // Czech collation puts š after s, so Sada precedes šroubovák, and both precede Vrtačka.
        var order = positions(all, "Sada bitů Qx7", "šroubovák Qx7", "Vrtačka Qx7");
        Assert.True(order[0] > 0 && order[0] < order[1] && order[1] < order[2], string.Join(",", order));
        Assert.Contains("šroubovák Qx7", words);
        Assert.DoesNotContain("Vrtačka Qx7", words);
    }

    [Fact]
    public async Task English_site_shows_translated_titles_and_prices_in_eur()
    {
        var http = await client();
        var en = WebUtility.HtmlDecode(await http.GetStringAsync("/en/produkt/" + uuid<Product>(it => it.ImportId == "SF03"))).Replace('\u00a0', ' ');
        var cs = WebUtility.HtmlDecode(await http.GetStringAsync("/produkt/" + uuid<Product>(it => it.ImportId == "SF03"))).Replace('\u00a0', ' ');

        Assert.Contains("Steam locomotive 475.1", en);
        // The Czech price 5 490 Kč at the import's EUR rate of 25 gives 5490 / 25 = 219,60 €.
        Assert.Contains("219,60 €", en);
        Assert.Contains("5 490 Kč", cs);
    }

    [Theory]
    [InlineData("/clanky-blog/article-detail", "/clanky-blog/article-detail", "/en/clanky-blog", "/de/clanky-blog")]
    [InlineData("/de/clanky-blog/article-detail-de", "/clanky-blog", "/en/clanky-blog", "/de/clanky-blog/article-detail-de")]
    [InlineData("/en/katalog/kosik", "/katalog/kosik", "/en/katalog/kosik", "/de/katalog/kosik")]
    public async Task Language_switch_links_the_page_on_each_site_and_blog_articles_to_the_blog(string url, string cs, string en, string de)
    {
        // The slice runs from the first language-switch mark to the next closing list tag; exactly
        // three hrefs in cs, en, de order are expected. An article links itself only on its own
        // language and the blog list on the others.
        var html = await (await client()).GetStringAsync(url);
        var links = html[html.IndexOf("language-switch")..];
        links = links[..links.IndexOf("</ul>")];

        Assert.Equal(new[] { cs, en, de }, System.Text.RegularExpressions.Regex.Matches(links, "href=\"([^\"]*)\"").Select(m => m.Groups[1].Value));
    }

    #region ProductService rules
    /// <summary>
    /// The net price is derived at 21 % VAT, e.g. 1000 gives 826.45; collections start empty rather
    /// than null.
    /// </summary>
    private static Product product(decimal priceWithVat, params PriceList[] prices)
        => new() { Price = Math.Round(priceWithVat / 1.21m, 2), PriceWithVat = priceWithVat, Prices = prices.ToList(), Documents = new(), Variants = new() };

    /// <summary>
    /// The caller owns the returned scope and must dispose it; the member gets a random name and
    /// email so every call saves a unique user.
    /// </summary>
    private ProductService service(int? dealer, out IServiceScope scope)
    {
        scope = shop.Services.CreateScope();
        var http = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
        if (dealer != null)
        {
            using var ctx = RepositoryDbContext.Create();
            var member = ctx.Save(new CustomMembershipUser { UserName = "sf-" + Guid.NewGuid().ToString("N"), Email = Guid.NewGuid().ToString("N") + "@sf.test", Dealer = dealer.Value });
            http.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, member.UUID), new Claim(ClaimTypes.Name, member.UserName) }, "test"));
        }
        // The service comes from the same scope whose accessor holds this context, so it sees the
        // signed-in member, or an anonymous user when dealer is null.
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = http;
        return scope.ServiceProvider.GetRequiredService<ProductService>();
    }

    [Theory]
    [InlineData(-10, 10, 900)]   // promotion running
    [InlineData(-10, 0, 900)]    // its last day counts whole
    [InlineData(-10, -2, 1000)]  // promotion over
    [InlineData(2, 10, 1000)]    // not yet started
    public void GetPrice_takes_the_promotion_only_within_its_window(int fromDays, int toDays, decimal expected)
    {
        var ps = service(null, out var scope);
        using (scope)
        {
            // DealerActionMo marks the list as a promotion; ActionTo at today's midnight still
            // counts, so a window ending today applies.
            var promotion = new PriceList { Dealer = PriceList.DealerActionMo, Price = 743.8m, PriceWithVat = 900, ActionFrom = DateTime.Today.AddDays(fromDays), ActionTo = DateTime.Today.AddDays(toDays) };
            Assert.Equal(expected, ps.GetPrice(product(1000, promotion), null, "CZK"));
        }
    }

    [Theory]
    [InlineData(2, 800.0, 661.16, 800)]    // dealer list with both prices
    [InlineData(2, 800.0, null, 1000)]     // dealer list without the net price: catalogue price
    [InlineData(0, null, null, 950)]     // retail member: 5 % off
    [InlineData(7, 800.0, 661.16, 950)]    // dealer 5+ counts as retail
    public void GetPrice_applies_dealer_lists_and_the_retail_discount(int dealer, double? listWithVat, double? listPrice, decimal expected)
    {
        var ps = service(dealer, out var scope);
        using (scope)
        {
            // The list's dealer equals the member's, so only the dealer level decides whether the
            // list or the retail rule applies.
            var list = new PriceList { Dealer = dealer, PriceWithVat = (decimal?)listWithVat, Price = (decimal?)listPrice };
            Assert.Equal(expected, ps.GetPrice(product(1000, list), null, "CZK"));
        }
    }

    [Fact]
    public void GetPrice_rounds_the_discounted_price_to_whole_units()
    {
        var ps = service(0, out var scope);
        using (scope)
        {
            // 1299 less 5 % is 1234.05, rounded to 1234; without VAT 1073.55 less 5 % is 1019.87,
            // rounded to 1020. The dealer 9 list has no prices and is not the member's.
            Assert.Equal(1234m, ps.GetPrice(product(1299, new PriceList { Dealer = 9 }), null, "CZK"));
            Assert.Equal(1020m, ps.GetPrice(product(1299, new PriceList { Dealer = 9 }), null, "CZK", withVat: false));
        }
    }

    [Theory]
    [InlineData(0, null, 0, true, "instock")]                    // in stock by the availability flag
    [InlineData(0, 0, 3, false, "stock-soldout")]
    [InlineData(0, 2, 3, true, "instock")]                       // the chosen variant's amount
    [InlineData(4, null, 1, true, "instock")]                    // the product's amount
    [InlineData(0, null, 5, false, "stock-uponrequest")]
    public void IsInStock_and_StockClass(int productAmount, int? variantAmount, int availability, bool inStock, string css)
    {
        var ps = service(null, out var scope);
        using (scope)
        {
            var p = product(100);
            p.Amount = productAmount;
            p.Availability = availability;
            // A null variant amount means no variant, so the product's own amount and availability
            // decide.
            var v = variantAmount == null ? null : new ProductVariant { Amount = variantAmount, Availability = availability };
            Assert.Equal(inStock, ps.IsInStock(p, v));
            Assert.Equal(css, ps.StockClass(p, v));
        }
    }

    [Fact]
    public void GetSticks_gives_free_delivery_on_the_cs_site_video_and_action()
    {
        var ps = service(null, out var scope);
        using (scope)
        {
            // 2600 earns the free delivery badge on the cs site while 2500 gets none; the iframe
            // document yields the video badge and the action string its own badge, in this order.
            var p = product(2600);
            p.ProductAction = "vyprodej";
            p.Documents.Add(new Document { Text = "<iframe></iframe>" });
            var cs = new Develope.Sites.Site("base");
            var en = new Develope.Sites.Site("base~en");

            Assert.Equal(new[] { "doprava-zdarma", "video", "vyprodej" }, ps.GetSticks(cs, p).Select(it => it.Key));
            Assert.Equal(new[] { "vyprodej" }, ps.GetSticks(en, p, detail: false).Select(it => it.Key));
            Assert.Empty(ps.GetSticks(cs, product(2500)));
        }
    }
    #endregion
}
