using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace GarraRex.Tests;

/// <summary>
/// The shop as it starts, on a temporary copy of its content root (src/ with App_Data) and an
/// abf3 folder beside it (empty data_in_ and data_out_ folders of both systems). One host for all tests: the framework keeps its paths in statics.
/// </summary>
public class ShopFactory : WebApplicationFactory<Program>
{
    public string Root { get; } = Directory.CreateTempSubdirectory("garrarex-").FullName;
    public string ContentRoot => Path.Combine(Root, "src");
    public string Abf => Path.Combine(Root, "abf3");
    public const string AdminEmail = "shop-admin@example.com";

    public ShopFactory()
    {
        var repoSrc = Path.Combine(findRepository(), "src", "App_Data");
        copy(repoSrc, Path.Combine(ContentRoot, "App_Data"));
        foreach (var system in new[] { "hacker", "vlackovna" })
        {
            Directory.CreateDirectory(Path.Combine(Abf, $"data_in_{system}"));
            Directory.CreateDirectory(Path.Combine(Abf, $"data_out_{system}", "bak"));
        }
        _ = Services; // starts the host now: tests set up the DB and files before their first call
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseContentRoot(ContentRoot);
        builder.UseSetting("Develope:AdminEmails", AdminEmail);
        builder.UseSetting("ConnectionStrings:Repository", $"Data Source={Path.Combine(ContentRoot, "App_Data", "test.db")}");
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        if (Directory.Exists(Root)) Directory.Delete(Root, true);
    }

    /// <summary>Puts a test data file into abf3/data_in_&lt;system&gt;.</summary>
    public void Drop(string system, string file)
        => File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", system, file), Path.Combine(Abf, $"data_in_{system}", file), true);

    private static string findRepository()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "GarraRex.slnx"))) dir = dir.Parent;
        return dir.FullName;
    }

    private static void copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var file in Directory.GetFiles(from).Where(it => !it.EndsWith(".db")))
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
    }
}

[CollectionDefinition("shop")]
public class ShopCollection : ICollectionFixture<ShopFactory> { }
