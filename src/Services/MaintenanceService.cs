/*
 * Moves legacy image files from an old folder into foto, and reports images named in imported ABF
 * XML files that exist nowhere. CopyImages takes image names from text files and copies each one
 * that has no destination yet. It copies only when no product, variant, tree node or gallery image
 * already refers to that name, unless told to ignore those references. CheckMissingImages sets the
 * inherited abfPath first, then reads image columns from copies of the system's bak XML files and
 * appends a warning for each name it finds nowhere.
 */
using Develope.Contents;
using Develope.WebModules.Models;
using GarraRex.Models;
using GarraRex.Models.Contents;
using GarraRex.Models.Import;

using System.Text;
using Tree = GarraRex.Models.Contents.Tree;

namespace GarraRex.Services
{
	public class MaintenanceService : ImportExportBase
	{

		/// <summary>
		/// Returns every content of the four kinds whose Image ends with the given file name,
		/// ignoring case.
		/// </summary>
		public IEnumerable<ContentBase> GetContentsWithImage(string img)
		{
			// The leading slash limits the match to a whole file name: "a.jpg" matches "/x/A.JPG"
			// but not "/x/ba.jpg", nor an Image with no slash at all.
			var imgEnd = "/" + img.ToLower();
			using var c = RepositoryDbContext.Create("base");
			// The empty array types the union as ContentBase so the four entity sets can be
			// joined. ToList runs each query before the context is disposed, and Union drops
			// duplicates.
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
			// The file obrazek.txt must exist, because ReadAllLines throws when it is missing;
			// obrazek_skupiny.txt is optional.
			var lines = File.ReadAllLines(obrFile).ToList();
			var osFile = Path.Combine(path, "obrazek_skupiny.txt");
			if (File.Exists(osFile))
			{
				lines.AddRange(File.ReadAllLines(osFile));
			}
			// Quotes are trimmed first and whitespace second, so "'a.jpg'" becomes "a.jpg". Blank
			// lines are dropped.
			var paths = lines
				.Select(it => it.Trim('\'').Trim())
				.Where(it => !string.IsNullOrWhiteSpace(it))
				.ToList();
			foreach (var imagePath in paths)
			{
				var source = new FileInfo(Path.Combine(path, "old", imagePath));
				if (!source.Exists)
				{
					log.AppendLine($"Soubor '{source.FullName}' neexistuje.");
					continue;
				}
				var dest = new FileInfo(Path.Combine(path, "foto", imagePath));
				if (!dest.Exists)
				{
					// This step queries the database once for each image without a destination. A
					// referenced image is skipped and left in old.
					if (ignoreContents || !GetContentsWithImage(imagePath).Any())
						source.CopyTo(dest.FullName);
					else
						continue;
				}
				// The source is removed once the destination has the file; an image still in use
				// and not copied stays in old.
				source.Delete();
			}
		}

		/// <summary>
		/// Reports, as warnings, each image named in the system's imported ABF files (those in
		/// data_in_&lt;system&gt;/bak) that is neither in abf3/foto nor already under /files/shop-images.
		/// </summary>
		public async Task CheckMissingImages(string abfPath, AbfSystem system)
		{
			// Sets the inherited abfPath before any base helper runs.
			this.abfPath = abfPath;
			var bak = Path.Combine(abfPath, $"data_in_{getDirSuffix(system)}", "bak");
			// processFiles moves what it reads, so it reads copies of the imported files.
			var tmp = Directory.CreateTempSubdirectory("abf-images").FullName;
			try
			{
				// When bak is missing, no files are copied and no image is reported.
				foreach (var file in Directory.Exists(bak) ? Directory.GetFiles(bak, "*.xml") : new string[0])
					File.Copy(file, Path.Combine(tmp, Path.GetFileName(file)));

				// Collects the image columns of four file kinds. Null or blank names are filtered
				// out below, and Distinct reports each name once.
				var images = (await getAllXmlItems<Cenik>(tmp, "cenik")).Values.SelectMany(it => it.Cenik_row).SelectMany(it => new[] { it.Obrazek, it.Obrazek2, it.Obrazek3 })
					.Concat((await getAllXmlItems<Cenik_p>(tmp, "cenik_p")).Values.SelectMany(it => it.Cenik_p_row).SelectMany(it => new[] { it.Obrazek, it.Obrazek2, it.Obrazek3 }))
					.Concat((await getAllXmlItems<Skupiny>(tmp, "skupiny")).Values.SelectMany(it => it.Skupiny_row).Select(it => it.Obrazek))
					.Concat((await getAllXmlItems<Dalsiobr>(tmp, "dalsiobr")).Values.SelectMany(it => it.Dalsiobr_row).SelectMany(o => new[] { o.O1, o.O2, o.O3, o.O4, o.O5, o.O6, o.O7, o.O8, o.O9, o.O10, o.O11, o.O12, o.O13, o.O14, o.O15, o.O16, o.O17, o.O18, o.O19, o.O20 }));

				var shopImages = new DirectoryInfo(Develope.Environment.Current.MapVirtualPath("/files/shop-images"));
				foreach (var image in images.Where(it => !string.IsNullOrWhiteSpace(it)).Distinct())
				{
					// An image counts as present if it is in abfPath/foto or anywhere below
					// shop-images. The name is used as the search pattern.
					if (!File.Exists(Path.Combine(abfPath, "foto", image)) && !(shopImages.Exists && shopImages.EnumerateFiles(image, SearchOption.AllDirectories).Any()))
						Warnings.AppendLine($"Chybí obrázek '{image}'");
				}
			}
			finally
			{
				// Runs even when reading fails, so the temporary copies never remain.
				Directory.Delete(tmp, true);
			}
		}

		/// <summary>
		/// Parses each file processFiles hands to the callback and keys the result by file name.
		/// Dictionary.Add throws if two files share a name.
		/// </summary>
		private async Task<Dictionary<string, T>> getAllXmlItems<T>(string path, string filePrefix)
		{
			var result = new Dictionary<string, T>();
			await processFiles(path, filePrefix, f => result.Add(Path.GetFileName(f), base.importFile<T>(f)));
			return result;
		}
	}
}
