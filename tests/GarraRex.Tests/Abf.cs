/*
 * Helpers shared by the ABF exchange tests. They build paths under shop.Abf in the data_in_hacker
 * and data_out_hacker folders, and copy XML templates from the test output's Data/hacker folder
 * into the input folder with their date placeholders filled in. They also call the import endpoint
 * over HTTP and read results back from backup logs, mail pickup files, XML elements and
 * translation rows. SaveOrder writes an order, its product and its address directly through a
 * database context rather than through the checkout.
 */
using System.Xml.Linq;
using Develope.Contents;
using Develope.Shop.Models;
using Develope.Web.Models;
using Microsoft.Extensions.DependencyInjection;
using Product = GarraRex.Models.Contents.Product;

namespace GarraRex.Tests;

/// <summary>Shared steps of the ABF exchange tests: files in abf3, the HTTP calls, orders and translations in the DB.</summary>
static class Abf
{
    /// <summary>
    /// Templates are read from the build output, so they must be copied to Data/hacker beside the
    /// test assembly.
    /// </summary>
    static string DataDir => Path.Combine(AppContext.BaseDirectory, "Data", "hacker");

    /// <summary>
    /// Each call makes a new client, so no cookies carry over from one call to the next.
    /// </summary>
    public static Task<string> Get(this ShopFactory shop, string url) => shop.CreateClient().GetStringAsync(url);

    public static Task<string> ImportHacker(this ShopFactory shop) => shop.Get("/Import/ImportAbfHacker");

    /// <summary>
    /// The segments are spread after the base folder, so In("bak", "a.log") gives
    /// &lt;Abf&gt;/data_in_hacker/bak/a.log.
    /// </summary>
    public static string In(this ShopFactory shop, params string[] path) => Path.Combine([shop.Abf, "data_in_hacker", .. path]);

    public static string Out(this ShopFactory shop, params string[] path) => Path.Combine([shop.Abf, "data_out_hacker", .. path]);

    /// <summary>Drops the hacker files *_&lt;set&gt;.xml, with {today} and {yesterday} as ABF writes dates; returns their names.</summary>
    public static string[] DropSet(this ShopFactory shop, string set)
    {
        // Only file names are kept, so one name addresses both the template and its copy. A set
        // with no matching files writes nothing and returns an empty array.
        var names = Directory.GetFiles(DataDir, $"*_{set}.xml").Select(Path.GetFileName).ToArray();
        // In the format, '.' is a literal and day and month are zero-padded, so day 5 of month 3
        // becomes "05.03." followed by the four-digit year, taken from the local clock.
        foreach (var name in names)
            File.WriteAllText(shop.In(name), File.ReadAllText(Path.Combine(DataDir, name))
                .Replace("{today}", DateTime.Today.ToString("dd.MM.yyyy"))
                .Replace("{yesterday}", DateTime.Today.AddDays(-1).ToString("dd.MM.yyyy")));
        return names;
    }

    /// <summary>
    /// Directory.GetFiles throws if the bak folder does not exist yet.
    /// </summary>
    public static string[] BakLogs(this ShopFactory shop, string text)
        => Directory.GetFiles(shop.In("bak"), "*.log").Where(it => File.ReadAllText(it).Contains(text)).ToArray();

    /// <summary>
    /// Reads raw file text without decoding base64 bodies, so a text inside an encoded body is not
    /// found. Returns 0 while no mail folder has been created.
    /// </summary>
    public static int Mails(this ShopFactory shop, string text)
    {
        var dir = Path.Combine(shop.ContentRoot, "App_Data", "mail");
        return Directory.Exists(dir) ? Directory.GetFiles(dir).Count(it => File.ReadAllText(it).Contains(text)) : 0;
    }

    /// <summary>
    /// The parent folder is created first, so the path may point into folders that do not exist
    /// yet.
    /// </summary>
    public static void Write(string path, string text = "x")
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    /// <summary>
    /// Matches elements with that name at any depth, in document order. The result is empty when
    /// there are none.
    /// </summary>
    public static string[] Values(string xmlFile, string element)
        => XDocument.Load(xmlFile).Descendants(element).Select(it => it.Value).ToArray();

    /// <summary>The values of the elements in the file's single row, joined by '|'.</summary>
    public static string Row(string xmlFile, params string[] elements)
        => string.Join("|", elements.Select(it => Values(xmlFile, it).Single()));

    /// <summary>
    /// Each row becomes "language:property=value", for example "en:Title=Engine", filtered by the
    /// content's UUID.
    /// </summary>
    public static string[] Translations(this RepositoryDbContext ctx, ContentBase content)
        => ctx.Set<LangTranslation>().Where(it => it.ObjectUUID == content.UUID).Select(it => it.Language + ":" + it.PropertyName + "=" + it.Value).ToArray();

    /// <summary>
    /// The scope is disposed once the action's task completes, so scoped services must not be kept
    /// beyond the action.
    /// </summary>
    public static async Task WithServices(this ShopFactory shop, Func<IServiceProvider, Task> action)
    {
        using var scope = shop.Services.CreateScope();
        await action(scope.ServiceProvider);
    }

    /// <summary>A stored order in state "Nová" with one line of two pieces of its own product (ImportId = number + "P").</summary>
    public static Order SaveOrder(string number, string description = null)
    {
        using var ctx = RepositoryDbContext.Create();
        // With VatRate 0.21, a net item price of 100 becomes 121, which matches the line saved
        // below.
        var product = ctx.Save(new Product { ImportId = number + "P", Title = number, VatRate = 0.21m });
        var address = ctx.Save(new Address { Name = "Eva", Surname = "Malá", Street = "Dlouhá 1", City = "Praha", PostCode = "11000", Country = "CZ" });
        // PriceTotal is set directly, not computed: 242 is two pieces at 121.
        var order = ctx.Save(new Order
        {
            Number = number, Date = DateTime.Now, OrderState = Services.OrderService.OrderState_New, OrderSite = "base", Currency = "CZK",
            PriceTotal = 242, Email = "eva@garrarex.test", FullName = "Eva Malá", Description = description, AddressUUID = address.UUID,
        });
        // Product and order are saved first, so their UUIDs exist when the line references them.
        ctx.Save(new OrderItem { OrderUUID = order.UUID, ProductUUID = product.UUID, Amount = 2, ItemPrice = 100, ItemPriceWithVat = 121 });
        return order;
    }
}
