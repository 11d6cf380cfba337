/*
 * Imports XML files from a drop folder and pulls referenced images and documents out of an abf3
 * folder into the site's file tree. processFilesAsync deserializes nothing itself: it hands each
 * matching file to a callback, which may use importFile, and then moves the file into a "bak"
 * subfolder. Subclasses set abfSystem, dataInPath and abfPath before use; abfPath is where
 * ImportFile looks for sources. Progress and problems build up in Warnings, counts in Stats, and
 * CreateWebLog turns both into HTML.
 */
using Develope;
using GarraRex.Models;
using GarraRex.Models.Contents;
using Microsoft.AspNetCore.Hosting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Develope.Contents;
using Develope.WebModules.Models;
using Develope.WebModules.Services;

#pragma warning disable CA1822 // Mark members as static

namespace GarraRex.Services;



public abstract class ImportExportBase
{
    /// <summary>
    /// processFilesAsync also writes INFO lines here, so Warnings is non-empty once any file has
    /// been processed.
    /// </summary>
    public StringBuilder Warnings { get; set; } = new StringBuilder();
    public StringBuilder Stats { get; set; } = new StringBuilder();

    protected AbfSystem abfSystem;

    protected string getDirSuffix(AbfSystem? system = null)
    {
        // An explicit argument overrides the abfSystem field; any other system value throws.
        switch (system ?? abfSystem)
        {
            case AbfSystem.Hacker:
                return "hacker";
            case AbfSystem.Vlackovna:
                return "vlackovna";
            default:
                throw new NotImplementedException();
        }
    }

    protected virtual T importFile<T>(string filePath)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(T));
        using (var fileStream = File.OpenRead(filePath))
        {
            return (T)serializer.Deserialize(fileStream);
        }
    }

    protected Task processFiles(string path, string filePrefix, Action<string> processFile) => processFilesAsync(path, filePrefix, filePath => { processFile(filePath); return Task.CompletedTask; });

    protected async Task processFilesAsync(string path, string filePrefix, Func<string, Task> processFile)
    {
        DirectoryInfo d = new DirectoryInfo(path);
        // The regex also requires two digit groups, so prefix_1_2.xml passes while prefix_x.xml,
        // which the glob admits, is dropped.
        Regex regex = new Regex($"{filePrefix}_\\d+_\\d+\\.xml");

        // Files are handled in string order of name, so prefix_1_10.xml comes before
        // prefix_1_9.xml.
        IEnumerable<FileInfo> files = d.GetFiles($"{filePrefix}_*.xml").OrderBy(it => it.Name).Where(it => regex.IsMatch(it.Name));
        var bakDir = new DirectoryInfo(Path.Combine(path, "bak"));
        if (!bakDir.Exists) bakDir.Create();
        foreach (FileInfo file in files)
        {
            Warnings.AppendLine($"INFO: Processing file {file.Name} ...");
            Warnings.AppendLine("------------------------------------------");
            // The file is moved only after the callback finishes; if it throws, the loop ends and
            // the file stays in place.
            await processFile?.Invoke(file.FullName);
            Warnings.AppendLine("Done.");
            var newFile = new FileInfo(Path.Combine(bakDir.FullName, file.Name));
            var idx = 0;
            // When bak already holds the name, it tries name_0, name_1, … until one is free, so
            // earlier backups are never overwritten.
            while (newFile.Exists)
            {
                newFile = new FileInfo(Path.Combine(bakDir.FullName, $"{file.Name}_{idx++}"));
            }
            file.MoveTo(newFile.FullName);
        }
    }

    protected void importProductImages(Product product, RepositoryDbContext ctx, params string[] imgSources)
    {
        foreach (var imgSource in imgSources.Where(it => !string.IsNullOrWhiteSpace(it)))
        {
            // The leading "/" makes the match cover a whole file name: "a.jpg" matches ".../A.JPG"
            // but not ".../ba.jpg".
            var imgEnding = ("/" + imgSource).ToLower();
            // An existing gallery entry for this product and file name is kept as is, so running
            // the import again adds no duplicates.
            var galleryImage = ctx.Set<GalleryImage>().Where(it => it.ParentUUID == product.UUID && it.Image.ToLower().EndsWith(imgEnding)).FirstOrDefault();
            if (galleryImage == null)
            {
                galleryImage = new GalleryImage
                {
                    ParentUUID = product.UUID,
                    FolderName = "Products~katalog~Gallery",
                    Image = ImportImage(imgSource, "products-gallery"),
                    Repository = product.Repository
                };
                // ImportImage gives the URL even when the file is in neither the shop nor abf3; such
                // an image is not saved, so a later run imports it once the file is there.
                if (!string.IsNullOrWhiteSpace(galleryImage.Image) && File.Exists(Develope.Environment.Current.MapVirtualPath(galleryImage.Image)))
                {
                    ctx.Save(galleryImage);
                }
            }
        }
    }


    protected string dataInPath = string.Empty;
    protected string abfPath = string.Empty;


    public string ImportFile(String imgName, string subdir) => ImportFile(imgName, "/files/documents", subdir, "soubory");
    public string ImportImage(String imgName, string subdir) => ImportFile(imgName, "/files/shop-images", subdir, "images2|images");

    public string ImportFile(String imgName, String rootDir, string subdir, string remoteDirs)
    {
        // A blank name yields null, which importProductImages treats as nothing to save.
        if (string.IsNullOrWhiteSpace(imgName)) return null;
        var url = $"{rootDir}/{subdir}/{imgName}";
        var targetFile = new FileInfo(Develope.Environment.Current.MapVirtualPath(url));
        if (!targetFile.Directory.Exists)
        {
            targetFile.Directory.Create();
        }
        // An existing target is kept. Otherwise the first of foto, pdf and soubory under abfPath
        // that holds the name supplies the file. It is moved, not copied, so it leaves abf3. The
        // URL is returned whether or not a source was found.
        if (!targetFile.Exists)
        {
            var di = new DirectoryInfo(abfPath);
            foreach (var dir in "foto|pdf|soubory".Split('|'))
            {
                var sourceFile = new FileInfo(Path.Combine(di.FullName, dir, imgName));
                if (sourceFile.Exists)
                {
                    File.Move(sourceFile.FullName, targetFile.FullName);
                    break;
                }
            }
        }
        return url;
    }


    /// <summary>
    /// Looks for abf3 next to the content root, then under a sibling www folder. For example,
    /// content root /srv/app gives /srv/abf3 or /srv/www/abf3.
    /// </summary>
    public static String GetAbfDirectory(IWebHostEnvironment hostingEnvironment)
    {
        var di = new DirectoryInfo(hostingEnvironment.ContentRootPath);
        string path = Path.Combine(di.Parent.FullName, "abf3");
        if (!Directory.Exists(path))
        {
            path = Path.Combine(di.Parent.FullName, "www", "abf3");
        }
        if (!Directory.Exists(path))
        {
            throw new Exception("abf3 directory not exist");
        }
        return path;
    }



    /// <summary>
    /// Empty sections add nothing, and line breaks are turned into &lt;br /&gt; tags.
    /// </summary>
    public void CreateWebLog(StringBuilder sb)
    {

        if (Warnings.Length > 0)
        {
            sb.AppendLine("<strong>!!!!Warnings!!!!</strong><hr /><br />");
            sb.AppendLine(Warnings.ToString().Replace(System.Environment.NewLine, "<br />"));
        }
        if (Stats.Length > 0)
        {
            sb.AppendLine("<br /><strong>Stats</strong><hr /><br />");
            sb.AppendLine(Stats.ToString().Replace(System.Environment.NewLine, "<br />"));
        }
    }
}
