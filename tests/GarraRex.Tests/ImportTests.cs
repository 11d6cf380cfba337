using Develope.Contents;
using Develope.Web.Models;
using GarraRex.Models.Contents;

namespace GarraRex.Tests;

[Collection("shop")]
public class ImportTests(ShopFactory shop)
{
    [Fact]
    public async Task ImportAbfHacker_imports_categories_with_parents_and_translations()
    {
        shop.Drop("hacker", "skupiny_1_1.xml");

        var log = await shop.CreateClient().GetStringAsync("/Import/ImportAbfHacker");

        Assert.Contains("Processing file skupiny_1_1.xml", log);
        Assert.Contains("Imported/updates 2 categories from 2", log);
        Assert.Contains("Import Ok.", log);
        Assert.True(File.Exists(Path.Combine(shop.Abf, "data_in_hacker", "bak", "skupiny_1_1.xml")));
        using var ctx = RepositoryDbContext.Create();
        var root = ctx.Set<Tree>().Single(it => it.ImportId == "1000000");
        var child = ctx.Set<Tree>().Single(it => it.ImportId == "1010000");
        Assert.Equal("Nářadí", root.Title);
        Assert.Null(root.ParentTreeUUID);
        Assert.Equal(root.UUID, child.ParentTreeUUID);
        var translations = ctx.Set<LangTranslation>().Where(it => it.ObjectUUID == root.UUID).ToList();
        Assert.Contains(translations, it => it.Language == "en" && it.Value == "Tools");
        Assert.Contains(translations, it => it.Language == "de" && it.Value == "Werkzeug");
    }
}
