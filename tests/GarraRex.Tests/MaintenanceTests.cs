using Develope.Contents;
using Product = GarraRex.Models.Contents.Product;

namespace GarraRex.Tests;

[Collection("shop")]
public class MaintenanceTests(ShopFactory shop)
{
    string abf(params string[] path) => Path.Combine([shop.Abf, .. path]);

    [Fact]
    public async Task FilterImages_copies_the_listed_images_no_content_uses_and_reports_the_missing_ones()
    {
        string[] listed = ["j4-free.jpg", "j4-used.jpg", "j4-group.jpg"];
        foreach (var name in listed)
            Abf.Write(abf("old", name));
        Directory.CreateDirectory(abf("foto"));
        File.WriteAllLines(abf("obrazek.txt"), ["'j4-free.jpg'", " j4-used.jpg", "", "j4-none.jpg"]);
        File.WriteAllLines(abf("obrazek_skupiny.txt"), ["j4-group.jpg"]);
        using (var ctx = RepositoryDbContext.Create())
            ctx.Save(new Product { ImportId = "J4P1", Title = "J4", Image = "/files/shop-images/products/J4-Used.jpg" });

        var log = await shop.Get("/Maintenance/FilterImages");

        Assert.Contains($"Soubor '{abf("old", "j4-none.jpg")}' neexistuje.", log);
        Assert.EndsWith("Completed.", log.Trim());
        Assert.Equal([true, false, true], listed.Select(it => File.Exists(abf("foto", it))));
        Assert.Equal([abf("old", "j4-used.jpg")], Directory.GetFiles(abf("old"), "j4-*"));   // in use: kept for later

        File.WriteAllLines(abf("obrazek.txt"), ["j4-used.jpg"]);
        File.Delete(abf("obrazek_skupiny.txt"));

        await shop.Get("/Maintenance/FilterImages?ignoreContents=true");

        Assert.True(File.Exists(abf("foto", "j4-used.jpg")));
    }

    [Fact]
    public async Task CheckMissingImagesHacker_reports_the_imported_images_found_neither_in_foto_nor_in_the_shop()
    {
        Abf.Write(abf("foto", "j5-present.jpg"));
        Abf.Write(Develope.Environment.Current.MapVirtualPath("/files/shop-images/products/j5-moved.jpg"));
        shop.DropSet("8_1");
        await shop.ImportHacker();

        var log = await shop.Get("/Maintenance/CheckMissingImagesHacker");

        Assert.Contains("Chybí obrázek 'j5-missing.jpg'", log);
        Assert.DoesNotContain("j5-present.jpg", log);
        Assert.DoesNotContain("j5-moved.jpg", log);
    }
}
