/*
 * Tests the two maintenance endpoints that work on the ABF folder. FilterImages copies the images
 * listed in obrazek.txt and obrazek_skupiny.txt from old to foto, except those a product still
 * uses, unless ignoreContents is set. It also reports listed names that have no file.
 * CheckMissingImagesHacker lists imported image names found neither in foto nor in the shop's
 * products folder.
 */
using Develope.Contents;
using Product = GarraRex.Models.Contents.Product;

namespace GarraRex.Tests;

[Collection("shop")]
public class MaintenanceTests(ShopFactory shop)
{
    /// <summary>
    /// Joins the given parts under the ABF root folder.
    /// </summary>
    string abf(params string[] path) => Path.Combine([shop.Abf, .. path]);

    [Fact]
    public async Task FilterImages_copies_the_listed_images_no_content_uses_and_reports_the_missing_ones()
    {
        string[] listed = ["fi-free.jpg", "fi-used.jpg", "fi-group.jpg"];
        foreach (var name in listed)
            Abf.Write(abf("old", name));
        Directory.CreateDirectory(abf("foto"));
        // Quotes and a leading space are stripped, an empty line is skipped, and fi-none.jpg has
        // no file, so it is reported.
        File.WriteAllLines(abf("obrazek.txt"), ["'fi-free.jpg'", " fi-used.jpg", "", "fi-none.jpg"]);
        File.WriteAllLines(abf("obrazek_skupiny.txt"), ["fi-group.jpg"]);
        using (var ctx = RepositoryDbContext.Create())
            ctx.Save(new Product { ImportId = "FI1", Title = "FI", Image = "/files/shop-images/products/FI-Used.jpg" });

        var log = await shop.Get("/Maintenance/FilterImages");

        Assert.Contains($"Soubor '{abf("old", "fi-none.jpg")}' neexistuje.", log);
        Assert.EndsWith("Completed.", log.Trim());
        // The free and group images are copied to foto. Their sources leave old, and only the
        // image in use stays.
        Assert.Equal([true, false, true], listed.Select(it => File.Exists(abf("foto", it))));
        Assert.Equal([abf("old", "fi-used.jpg")], Directory.GetFiles(abf("old"), "fi-*"));   // in use: kept for later

        File.WriteAllLines(abf("obrazek.txt"), ["fi-used.jpg"]);
        File.Delete(abf("obrazek_skupiny.txt"));

        // With ignoreContents=true, the image a product uses is copied as well.
        await shop.Get("/Maintenance/FilterImages?ignoreContents=true");

        Assert.True(File.Exists(abf("foto", "fi-used.jpg")));
    }

    [Fact]
    public async Task CheckMissingImagesHacker_reports_the_imported_images_found_neither_in_foto_nor_in_the_shop()
    {
        // One image is in foto and one is already in the shop folder. Set 8_1 refers to both and
        // also to m8-missing.jpg.
        Abf.Write(abf("foto", "m8-present.jpg"));
        Abf.Write(Develope.Environment.Current.MapVirtualPath("/files/shop-images/products/m8-moved.jpg"));
        shop.DropSet("8_1");
        await shop.ImportHacker();

        var log = await shop.Get("/Maintenance/CheckMissingImagesHacker");

        Assert.Contains("Chybí obrázek 'm8-missing.jpg'", log);
        Assert.DoesNotContain("m8-present.jpg", log);
        Assert.DoesNotContain("m8-moved.jpg", log);
    }
}
