using Develope.Contents;
using Develope.WebModules.Models;
using GarraRex.Models;
using GarraRex.Models.Contents;
using GarraRex.Models.Import;
using GarraRex.Models.Orders;

using System.Text;

namespace GarraRex.Services
{
	public class MaintenanceService : ImportExportBase
	{

		public IEnumerable<ContentBase> GetContentsWithImage(string img)
		{
			// Matching is case-insensitive on the final path segment; the leading slash keeps
			// "a.jpg" from matching "ba.jpg".
			var imgEnd = "/" + img.ToLower();
			using var c = RepositoryDbContext.Create("base");
			return new ContentBase[0]
				.Union(from it in c.Set<Product>() where it.Image.ToLower().EndsWith(imgEnd) select it)
				.Union(from it in c.Set<ProductVariant>() where it.Image.ToLower().EndsWith(imgEnd) select it)
				.Union(from it in c.Set<Tree>() where it.Image.ToLower().EndsWith(imgEnd) select it)
				.Union(from it in c.Set<GalleryImage>() where it.Image.ToLower().EndsWith(imgEnd) select it)
				.ToList();
		}

		public void CopyImages(string path, StringBuilder log, bool ignoreContents = false)
		{
			var obrFile = Path.Combine(path, "obrazek.txt");
			var lines = File.ReadAllLines(obrFile).ToList();
			var osFile = Path.Combine(path, "obrazek_skupiny.txt");
			if (File.Exists(osFile))
			{
				lines.AddRange(File.ReadAllLines(osFile));
			}
			// Surrounding single quotes and spaces are stripped and blank lines dropped; the
			// second list file is optional, the first must exist.
			var paths = lines
				.Select(it => it.Trim('\'').Trim())
				.Where(it => !string.IsNullOrWhiteSpace(it))
				.ToList();
			foreach (var path2 in paths)
			{
				var source = new FileInfo(Path.Combine(path, "old", path2));
				if (!source.Exists)
				{
					log.AppendLine($"Soubor '{source.FullName}' neexistuje.");
					continue;
				}
				var dest = new FileInfo(Path.Combine(path, "foto", path2));
				if (!dest.Exists)
				{
					// Copying happens only when no product, variant, tree or gallery image refers
					// to the file, unless ignoreContents skips that lookup.
					if (ignoreContents || !GetContentsWithImage(path2).Any())
						source.CopyTo(dest.FullName);
				}
				// The source is removed even when no copy was made, whether the destination
				// already existed or the image is still in use, so each listed file is processed
				// once.
				source.Delete();
			}
		}

		private async Task<Dictionary<string, T>> getAllXmlItems<T>(string path, string filePrefix)
		{
			var result = new Dictionary<string, T>();
			// Keys are file names, so two files with the same name make Add throw.
			await processFiles(path, filePrefix, f => result.Add(Path.GetFileName(f), base.importFile<T>(f)));
			return result;
		}
	}
}
