/*
 * Tests that orders are exported to ABF. Switching an order to the ABF state puts ExportData rows
 * in a queue, and the next shop.ImportHacker call writes hl_obj_hacker.xml and rad_obj_hacker.xml
 * to the output folder, keeps copies in bak and empties the queue. Each test first calls
 * exportEarlierQueue so the files hold only its own orders. pickUpWaitingFiles deletes the files,
 * as ABF does once it has read them. While those files still exist, a later order stays in the
 * queue.
 */
using Develope.Contents;
using Develope.Shop.Models;
using GarraRex.Models.Contents;
using GarraRex.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GarraRex.Tests;

/// <summary>
/// Tests in the same xUnit collection share the ShopFactory fixture and run one after another, so
/// the shared output files and export queue are not touched by a test running at the same time.
/// </summary>
[Collection("shop")]
public class ExportTests(ShopFactory shop)
{
    /// <summary>
    /// Going by the assertions, this file holds one row per order with customer and recipient
    /// columns, and RadObj holds the item rows.
    /// </summary>
    string HlObj => shop.Out("hl_obj_hacker.xml");
    string RadObj => shop.Out("rad_obj_hacker.xml");

    [Fact]
    public async Task An_order_set_to_ABF_export_is_written_by_the_next_import_call_with_a_copy_in_bak()
    {
        await exportEarlierQueue();
        var order = Abf.SaveOrder("E3-000001");
        using (var ctx = RepositoryDbContext.Create())
        {
            // The delivery address is saved on its own and linked by UUID before the order is
            // saved, so the recipient columns get different data from the billing columns.
            order.DeliveryAddressUUID = ctx.Save(new Address { Name = "Jan", Surname = "Malý", Street = "Hlavná 1", City = "Bratislava", PostCode = "81101", Country = "SK" }).UUID;
            ctx.Save(order);
        }
        await queue(order);

        // This import call is also what writes the queued export, and it returns the log text.
        var log = await shop.ImportHacker();

        Assert.Contains("Export ended.", log);
        Assert.Equal(["E3-000001"], Abf.Values(HlObj, "web_objednavka_id"));
        Assert.Equal("Eva Malá|Dlouhá 1|Praha|242.00|1", Abf.Row(HlObj, "jmeno_prijmeni", "ulice", "mesto", "castka", "kod_meny"));
        Assert.Equal("Hlavná 1|Bratislava|SK", Abf.Row(HlObj, "prijemce_ulice", "prijemce_mesto", "prijemce_zeme"));
        // The price with VAT follows from the rate: 100.00 × 1.21 = 121.00.
        Assert.Equal("E3-000001P|2|21|100.00|121.00", Abf.Row(RadObj, "c_zbozi", "mnoz", "sazba", "cena_bd", "cena_d"));
        Assert.Contains(Directory.GetFiles(shop.Out("bak"), "hl_obj_*.xml"), it => File.ReadAllText(it) == File.ReadAllText(HlObj));
        Assert.Contains(Directory.GetFiles(shop.Out("bak"), "rad_obj_*.xml"), it => File.ReadAllText(it) == File.ReadAllText(RadObj));
        // Once the order is written, its queue rows are removed.
        Assert.Empty(queued(order));
    }

    [Fact]
    public async Task Orders_stay_queued_while_the_earlier_order_files_wait_for_ABF()
    {
        await exportEarlierQueue();
        var first = Abf.SaveOrder("E3-000002");
        var second = Abf.SaveOrder("E3-000003");
        await queue(first);
        await shop.ImportHacker();
        await queue(second);

        // The first import's files are still in place, so the second order is not written and the
        // file still shows only E3-000002.
        await shop.ImportHacker();

        Assert.Equal(["E3-000002"], Abf.Values(HlObj, "web_objednavka_id"));
        Assert.Single(queued(second));

        // Deleting the files frees the way, so the next import writes the order that was waiting.
        pickUpWaitingFiles();
        await shop.ImportHacker();

        Assert.Equal(["E3-000003"], Abf.Values(HlObj, "web_objednavka_id"));
        Assert.Equal(["E3-000003"], Abf.Values(RadObj, "web_objednavka_id"));
        Assert.Empty(queued(second));
    }

    [Fact]
    public async Task Only_the_newest_queued_version_of_an_order_is_written()
    {
        await exportEarlierQueue();
        var order = Abf.SaveOrder("E3-000004", "první");
        await shop.WithServices(services =>
        {
            var orders = services.GetRequiredService<OrderService>();
            var export = services.GetRequiredService<ExportService>();
            var stored = orders.GetOrder(order.UUID);
            // Calling ExportOrder twice on the same order puts two rows in the queue. The import
            // must write only the later one, so the poznamka column shows the second description.
            export.ExportOrder(orders, stored, null);
            stored.Description = "druhá";
            export.ExportOrder(orders, stored, null);
            return Task.CompletedTask;
        });
        Assert.Equal(2, queued(order).Length);

        await shop.ImportHacker();

        Assert.Equal(["druhá"], Abf.Values(HlObj, "poznamka"));
        Assert.Equal(["E3-000004"], Abf.Values(RadObj, "web_objednavka_id"));
        Assert.Empty(queued(order));
    }

    /// <summary>Writes what other tests queued, so the files hold only this test's orders.</summary>
    async Task exportEarlierQueue()
    {
        pickUpWaitingFiles();
        await shop.ImportHacker();
        // The second delete removes the files written for earlier tests, so they cannot hold back
        // this test's export.
        pickUpWaitingFiles();
    }

    /// <summary>What ABF does with the files it has read.</summary>
    void pickUpWaitingFiles()
    {
        foreach (var file in new[] { HlObj, RadObj }.Where(File.Exists))
            File.Delete(file);
    }

    /// <summary>
    /// Changing the order to OrderState_Abf through OrderService in a service scope is what puts it
    /// in the ExportData queue.
    /// </summary>
    Task queue(Order order) => shop.WithServices(async services =>
    {
        var orders = services.GetRequiredService<OrderService>();
        await orders.ChangeOrderStateAsync(orders.GetOrder(order.UUID), OrderService.OrderState_Abf, false);
    });

    /// <summary>
    /// A new context is opened for each call, so it reads the rows as they are stored at that
    /// moment.
    /// </summary>
    static ExportData[] queued(Order order)
    {
        using var ctx = RepositoryDbContext.Create();
        return ctx.Set<ExportData>().Where(it => it.ParentUUID == order.UUID).ToArray();
    }
}
