/*
 * Loads a set of XML export files into the shop's content repository, with one importer method per
 * file kind that deserializes the rows and then creates, updates or removes the matching records
 * by ImportId or another key. ImportFull is the entry point. It runs the importers in a fixed
 * order because later ones look up records that earlier ones wrote: products need categories,
 * variants need products, and addresses and special prices need users. A bad row mostly adds a
 * line to the inherited Warnings text and is skipped. An exception stops the run, is written to a
 * log file and, if it differs from the previous failure, is mailed. Each row's Zmena value,
 * checked through isDelete, decides between upsert and removal, and the watchdog check runs after
 * every run that passed the system check.
 */
using Develope.Contents;
using Develope.Payments.CSOB.Contents;
using Develope.Shop.Models;
using Develope.Web.Helpers;
using Develope.Web.Models;
using Develope.Web.Services;
using Develope.WebModules.Models;
using GarraRex.Models;
using GarraRex.Models.Contents;
using GarraRex.Models.Import;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Develope.Helpers;
using System.Threading.Tasks;
using Develope.Payments;
using Develope.Membership.Models;
using Develope.Membership.Services;
using Develope.Web.Config;
using Develope.WebModules.Services;
using Develope.Sites;
using GarraRex.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Identity;
using Develope.Shop.Configs;
using Develope.Helpers.Extension;
using System.IO;
using System.Xml.Serialization;
using Product = GarraRex.Models.Contents.Product;
using ProductVariant = GarraRex.Models.Contents.ProductVariant;
using ProductPrice = GarraRex.Models.Contents.ProductPrice;
using Tree = GarraRex.Models.Contents.Tree;
using Parameter = GarraRex.Models.Contents.Parameter;
using ParameterValue = GarraRex.Models.Contents.ParameterValue;

namespace GarraRex.Services
{
    /// <summary>
    /// Warnings, Stats, importFile, ImportImage, ImportFile, importProductImages, processFiles and
    /// the path fields are used here but not declared in this class, so they come from
    /// ImportExportBase. One instance collects warnings and stats across all importers of a run.
    /// </summary>
    public class ImportService : ImportExportBase
    {
        private TranslationService translationService;
        public WatchDogService watchDogService;
        private OrderService orderService;
        private MessageService messageService;

        /// <summary>
        /// The four services are received ready-made and kept for the instance's lifetime.
        /// ImportUsersAsync and ImportGlobalsCountries resolve MembershipService and CountryService
        /// themselves through Develope.Environment instead.
        /// </summary>
        public ImportService(TranslationService translationService, WatchDogService watchDogService, OrderService orderService, MessageService messageService)
        {
            this.translationService = translationService;
            this.watchDogService = watchDogService;
            this.orderService = orderService;
            this.messageService = messageService;
        }

        /// <summary>
        /// Finds the parent of a category id in which each pair of decimal digits is one level. The
        /// lowest non-zero pair is cleared. Example: 1020304 gives 1020300, 1020300 gives 1020000,
        /// and 1020000 gives 1000000. An id with no non-zero digits below the millions, such as
        /// 1000000, returns itself, which ImportCategories reads as "no parent".
        /// </summary>
        public int ParentSkupina(int id)
        {
            if (id % 100 > 0)
                return id / 100 * 100;
            else if (id % 10000 > 0)
                return id / 10000 * 10000;
            else if (id % 1000000 > 0)
                return id / 1000000 * 1000000;
            else
                return id;
        }

        bool release = false;
        /// <summary>
        /// Both Delete and RemoveFromWeb count as removal. Every importer handles them the same
        /// way, so there is no separate hide-only path.
        /// </summary>
        private bool isDelete(int zmena) { return zmena == (int)ZmenaEnum.Delete || zmena == (int)ZmenaEnum.RemoveFromWeb; }

        /// <summary>
        /// Static, so it is shared by all instances in the process and outlives a single run. It
        /// holds "message|stack trace" of the last logged failure so an identical repeat is neither
        /// logged nor mailed again.
        /// </summary>
        static string lastErrorException = "";

        /// <summary>
        /// The caller passes the parent folder of the data. Files are read from its data_in_
        /// subfolder for the given system.
        /// </summary>
        public async Task ImportFull(string path, bool release, AbfSystem abfSystem)
        {
            // This exception is thrown before the try block. A mismatched system is therefore not
            // written to a log file or mailed, and the watchdog check is not started.
            if (abfSystem != ReleaseConfig.CurrentSystem.Value)
                throw new Exception($"Different systems - import: {abfSystem.ToString()} release: {ReleaseConfig.CurrentSystem.Value.ToString()} ");

            // abfPath keeps the caller's folder, while path and dataInPath become the data_in_
            // subfolder. From here on, every processFiles call and the log file use that
            // subfolder.
            abfPath = path;
            dataInPath = path = Path.Combine(path, $"data_in_{getDirSuffix(abfSystem)}");
            this.release = release;
            this.abfSystem = abfSystem;

            Exception ex = null;
            try
            {
                // Both languages must exist in the "base" repository before the importers call
                // translate, which stores "en" and "de" translations.
                if (translationService.GetLanguageByCode("en", "base") == null)
                {
                    translationService.AddLanguage(new Language { Repository = "base", Code = "en", LanguageName = "English" });
                }

                if (translationService.GetLanguageByCode("de", "base") == null)
                {
                    translationService.AddLanguage(new Language { Repository = "base", Code = "de", LanguageName = "Deutsch" });
                }

                // The steps run strictly one after another. The first exception jumps to the catch
                // block, so any file kinds after it are not imported in that run.
                await processFiles(path, "meny", fp => ImportGlobalsCurrency(fp));
                await processFiles(path, "staty", fp => ImportGlobalsCountries(fp));

                // Categories come before products because ImportProducts reads the
                // ImportId-to-UUID map of trees once, at its start. Variants, related products,
                // other images and stock cards all look up products, so they follow "cenik".
                await processFiles(path, "skupiny", fp => ImportCategories(fp));
                await processFiles(path, "cenik", fp => ImportProducts(fp));
                await processFiles(path, "cenik_p", fp => ImportProductVariants(fp));
                await processFiles(path, "souvis", fp => ImportRelatedProducts(fp));
                await processFiles(path, "dalsiobr", fp => ImportOtherImages(fp));
                await processFiles(path, "karty", fp => ImportProductCards(fp));
                await processFiles(path, "karty_p", fp => ImportProductVariantsCards(fp));

                // "techpar" must come before "techlink", because ImportProductParameters throws
                // when a row names a parameter that is not stored yet.
                await processFiles(path, "techpar", fp => ImportParameters(fp));
                await processFiles(path, "techlink", fp => ImportProductParameters(fp));

                // Users come before "adresar" and "ceny_f", because both of those find their user
                // through the CisloFirmy value that ImportUsersAsync sets.
                await processFilesAsync(path, "nakupci", async fp => await ImportUsersAsync(fp));
                await processFiles(path, "adresar", fp => ImportAddresses(fp));

                await processFiles(path, "ceny_f", fp => ImportSpecialPrices(fp));

                // ImportOrders returns a Task, so it goes through the async variant like the users
                // import.
                await processFilesAsync(path, "hl_obj", fp => ImportOrders(fp));
            }
            catch (Exception importException)
            {
                ex = importException;
                ExceptionHelper.LogException<ImportService>(ex);
                // The page that started the import shows the warnings, so the failure goes there too.
                Warnings.AppendLine($"ERROR: {ex.Message}");
            }

            // The name becomes "yyyyMMdd_HHmmss-import.log", or "-import-ERROR.log" when the run
            // failed, stamped with the local time when the log is written.
            var importLogFile = ex == null ? "import" : "import-ERROR";
            importLogFile = $"{DateTime.Now:yyyyMMdd_HHmmss}-{importLogFile}.log";

            if (ex != null || Warnings.Length > 0)
            {
                // A run with only warnings always writes its log. A failed run is skipped only
                // when its message and stack trace equal the last recorded failure, so a recurring
                // error produces one log and one mail rather than one per run.
                if (ex == null || (string.IsNullOrEmpty(lastErrorException) || lastErrorException != ex.Message + "|" + ex.StackTrace))
                {
                    // This records the current failure, or clears the record on a warnings-only
                    // run, so the comparison above only matches an immediately repeated failure.
                    lastErrorException = ex == null ? "" : ex.Message + "|" + ex.StackTrace;

                    // The log goes to a "bak" folder inside the data_in_ subfolder.
                    // File.CreateText does not create folders, so that folder must already exist.
                    importLogFile = Path.Combine(path, "bak", importLogFile);

                    using (var sw = File.CreateText(importLogFile))
                    {
                        if (ex != null)
                        {
                            sw.WriteLine($"{DateTime.Now:dd.MM.yyyy HH:mm:ss} - ERROR: {ex.Message}");
                            sw.WriteLine("-----------------------------------------------------------------------");
                            // The whole inner-exception chain is written.
                            for (var inner = ex; inner != null; inner = inner.InnerException)
                            {
                                sw.WriteLine($"Exception: {inner.GetType().FullName}: {inner.Message} - ");
                                sw.WriteLine(inner.StackTrace ?? "");
                            }
                        }
                        sw.WriteLine("Warnings");
                        sw.WriteLine("-----------------------------------------------------------------------");
                        sw.WriteLine(Warnings.ToString());
                        sw.WriteLine("Stats");
                        sw.WriteLine("-----------------------------------------------------------------------");
                        sw.WriteLine(Stats.ToString());
                        sw.Close();
                    }


                    // Only a failed run is mailed. A run that merely has warnings leaves just the
                    // log file.
                    if (ex != null)
                    {
                        // The log file is attached and kept after sending. The mail body is the
                        // "message|stack trace" text stored above.
                        var mailConfig = new MailConfig()
                        {
                            SiteName = "base",
                            RecipientAddresses = "import-admin@company.example",
                            SenderAddress = "webmailer@shop.example",
                            Subject = $"Error importing ABF3 for {abfSystem}",
                            AttachmentFiles = new string[] { importLogFile },
                            DeleteAtachmentsAfterSend = false,

                            Text = lastErrorException
                        };

                        await messageService.SendMessage(mailConfig);
                    }
                }
            }
            else
                lastErrorException = "";

            // The line is added after the log file was written, so it appears only in Stats as
            // seen by the caller.
            Stats.AppendLine("Started check of watchdogs.");

            // The watchdog check runs after both successful and failed imports, because the
            // exception was caught above. CheckDogs is synchronous, and Task.Run moves it off the
            // calling thread while the method still awaits it.
            await Task.Run(() => { watchDogService.CheckDogs(); });
        }

        #region Category
        /// <summary>
        /// Upserts category trees keyed by the trimmed "Skupina" id. A parent is derived with
        /// ParentSkupina and linked when the tree is first created. Parents that appear later in
        /// the file are linked in a second pass.
        /// </summary>
        public void ImportCategories(string filePath, string repositoryName = "base")
        {
            Skupiny importData;

            XmlSerializer serializer = new XmlSerializer(typeof(Skupiny));
            using (FileStream fileStream = File.OpenRead(filePath))
            {
                importData = (Skupiny)serializer.Deserialize(fileStream);
            }
            int imported = 0;
            using (RepositoryDbContext ctx = RepositoryDbContext.Create(repositoryName))
            {
                // Snapshot of ImportId to UUID for all imported trees. It is updated as rows are
                // saved, so it also knows trees created earlier in this file.
                Dictionary<string, string> allTrees = ctx.Set<Tree>().Where(it => it.ImportId != null).ToDictionary(it => it.ImportId, it => it.UUID);
                Dictionary<Tree, string> noParent = new Dictionary<Tree, string>();

                // Rows are processed in Poradi_xml order. Parents listed before their children are
                // then found directly, and the rest go to noParent.
                foreach (var item in (importData.Skupiny_row.OrderBy(it => it.Poradi_xml)))
                {
                    var tree = ctx.Set<Tree>().Where(it => it.ImportId == item.Skupina.Trim()).FirstOrDefault();
                    if (tree == null && !isDelete(item.Zmena))
                    {
                        tree = new Tree() { Repository = repositoryName, FolderName = "Trees~katalog-category", ImportId = item.Skupina.Trim() };

                        // int.Parse accepts surrounding whitespace but throws on a non-numeric id,
                        // and that exception aborts the whole import.
                        var parentSkupinaId = ParentSkupina(int.Parse(item.Skupina));

                        // A parent id equal to the item's own id means a top-level category, which
                        // gets no parent.
                        if (parentSkupinaId.ToString() != item.Skupina.Trim())
                        {
                            // When the parent is not known yet, the new tree is remembered with
                            // its parent id and linked after all rows are processed.
                            if (allTrees.ContainsKey(parentSkupinaId.ToString()))
                                tree.ParentTreeUUID = allTrees[parentSkupinaId.ToString()];
                            else
                                noParent.Add(tree, parentSkupinaId.ToString());
                        }
                    }

                    // Removing a tree that does not exist is a no-op. A delete row never creates a
                    // tree, because the creation branch above excludes delete rows.
                    if (isDelete(item.Zmena))
                    {
                        if (tree != null)
                        {
                            ctx.DbContext.Remove(tree);
                        }
                    }
                    else
                    {
                        // Existing trees have their title, image, order and translations
                        // refreshed, but their parent is not changed. ParentTreeUUID is only set
                        // for a tree created in this run.
                        updateTree(item, tree);
                        ctx.Save(tree);
                        // The new or existing UUID is recorded, so later rows and the second pass
                        // can use this tree as a parent.
                        allTrees.SetValue(item.Skupina.Trim(), tree.UUID);
                        imported++;
                    }
                }

                // A parent that is still unknown after all rows throws, which stops ImportFull and
                // leaves the following file kinds unimported.
                foreach (var missing in noParent)
                {
                    if (!allTrees.ContainsKey(missing.Value))
                        throw new Exception("Nenalezen nadřazená skupina " + missing.Value + " pro " + missing.Key.Title);
                    missing.Key.ParentTreeUUID = allTrees[missing.Value];
                    ctx.Save(missing.Key);
                }

                // Removals made through DbContext.Remove only take effect here, after all rows and
                // the parent links are done.
                ctx.DbContext.SaveChanges();
            }

            Stats.AppendLine($"Imported/updates {imported} categories from {importData.Skupiny_row.Count()}");
        }

        /// <summary>
        /// Sequence comes from Tridit, not from Poradi_xml, which only orders the processing. The
        /// "en" and "de" titles come from Nazev_a and Nazev_n.
        /// </summary>
        private void updateTree(Skupiny_row item, Tree tree)
        {
            tree.Title = item.Nazev;
            tree.Image = ImportImage(item.Obrazek, "categories");
            tree.Sequence = item.Tridit;
            translate(tree, it => it.Title, "en", item.Nazev_a);
            translate(tree, it => it.Title, "de", item.Nazev_n);
        }
        #endregion

        #region Product
        /// <summary>
        /// Upserts products keyed by the trimmed C_zbozi. A new product needs a known category in
        /// Skupina. Each saved product also has its extra categories, documents and price lists
        /// synchronized in updateProduct.
        /// </summary>
        public void ImportProducts(string filePath, string repositoryName = "base")
        {
            Cenik importData = importFile<Cenik>(filePath);

            int imported = 0;
            using (RepositoryDbContext ctx = RepositoryDbContext.Create(repositoryName))
            {
                // Built once from the trees stored by ImportCategories, so categories must be
                // imported before this file.
                Dictionary<string, string> allSkupiny = ctx.Set<Tree>().Where(it => it.ImportId != null).ToDictionary(it => it.ImportId, it => it.UUID);


                foreach (var item in (
                    importData.Cenik_row.OrderBy(it => it.Poradi_xml)))
                {
                    var product = ctx.Set<Product>().Where(it => it.ImportId == item.C_zbozi.Trim()).FirstOrDefault();
                    if (product == null && !isDelete(item.Zmena))
                    {
                        product = new Product() { Repository = repositoryName, FolderName = "Products~katalog", ImportId = item.C_zbozi.Trim() };
                        // Only new products require a known category. The row is skipped with a
                        // warning, and nothing is created.
                        if (item.Skupina == null || !allSkupiny.ContainsKey(item.Skupina.Trim()))
                        {
                            Warnings.AppendLine($"Nenalezena kategorie id '{(item.Skupina ?? "NULL")}' pro produkt {item.Artikl} {item.Nazev}");
                            continue;
                        }
                        // The main category is set only at creation. A changed Skupina on a later
                        // import does not move an existing product.
                        product.TreeUUID = allSkupiny[item.Skupina.Trim()];
                    }

                    if (isDelete(item.Zmena))
                    {
                        if (product != null)
                        {
                            ctx.DbContext.Remove(product);
                        }
                    }
                    else
                    {
                        try
                        {
                            // Any exception while updating one product adds a warning naming the
                            // product, then is rethrown and stops the import run.
                            updateProduct(item, product, ctx);
                            ctx.Save(product);
                            imported++;
                        }
                        catch (Exception ex)
                        {
                            Warnings.AppendLine($"Error updating product {item.C_zbozi} {item.Nazev}: {ex.Message}");
                            throw;
                        }
                    }
                }

                ctx.DbContext.SaveChanges();
            }

            Stats.AppendLine($"Imported/updates {imported} products from {importData.Cenik_row.Count()}");
        }

        /// <summary>
        /// Reads the current base value through the compiled expression. A language value that is
        /// non-empty and differs from it is stored as a translation. An empty value, or one equal
        /// to the base text, removes any stored translation. Example: Title "Kladivo" with Nazev_a
        /// "Kladivo" removes the "en" title, so the base title is shown.
        /// </summary>
        private void translate<T>(T obj, Expression<Func<T, string>> property, string lang, string langValue) where T : ContentBase
        {
            var oldValue = property.Compile().Invoke(obj);
            if (!string.IsNullOrEmpty(langValue) && langValue != oldValue)
                translationService.AddTranslation(obj, lang, property.GetPropertyName(), langValue);
            else
                translationService.RemoveTranslation(obj, lang, property.GetPropertyName());
        }

        /// <summary>
        /// Copies the row's base fields onto the product, then synchronizes translations, extra
        /// categories, extra images, the six document slots and the price lists. The category and
        /// document steps query ctx, so the product must already carry its UUID.
        /// </summary>
        private void updateProduct(Cenik_row item, Product product, RepositoryDbContext ctx)
        {
            product.Title = item.Nazev;
            product.Code = item.Artikl;
            product.CodeEan = item.Barcode;
            product.ShortText = item.Popis;
            // The long text is the description and the promotion text joined by two line breaks.
            // The join happens even when one part is empty.
            product.Text = item.Dlouhy_popis + "<br/><br/>" + item.Popis_akce;
            product.Price = item.Cena_bd5;
            product.PriceWithVat = item.Cena_d5;
            // Sazba is a percentage and VatRate a fraction. For example, 21 becomes 0.21.
            // updateProductVariant multiplies it back by 100 for its comparison.
            product.VatRate = item.Sazba / 100;
            product.Weight = item.Obs_obalu ?? 0;
            // Small1 equal to 0 means published. Any other value hides the product.
            product.Published = item.Small1 == 0;
            product.Availability = item.Id_dostupnost;
            product.Sequence = item.Poradi;
            product.Image = ImportImage(item.Obrazek, "products");

            // Kod_akce "1" to "4" selects a fixed action key. An empty code clears it.
            switch (item.Kod_akce)
            {
                case "1":
                    product.ProductAction = "priprava";
                    break;
                case "2":
                    product.ProductAction = "novinky";
                    break;
                case "3":
                    product.ProductAction = "vyprodej";
                    break;
                case "4":
                    product.ProductAction = "akce";
                    break;
                case "":
                    product.ProductAction = "";
                    break;
                // An unknown code, including a null one, only adds a warning and leaves the
                // previous ProductAction in place.
                default:
                    Warnings.AppendLine($"Neznámý kód akce '{item.Kod_akce}' pro produkt {item.Artikl}");
                    break;
            }

            translate(product, it => it.Title, "en", item.Nazev_a);
            translate(product, it => it.Title, "de", item.Nazev_n);

            translate(product, it => it.ShortText, "en", item.Popis_a);
            translate(product, it => it.ShortText, "de", item.Popis_n);

            // With neither part translated, no translation is stored and the base text is shown.
            translate(product, it => it.Text, "en", string.IsNullOrEmpty(item.Dlouhy_popis_a + item.Popis_akce_a) ? null : item.Dlouhy_popis_a + "<br/><br/>" + item.Popis_akce_a);
            translate(product, it => it.Text, "de", string.IsNullOrEmpty(item.Dlouhy_popis_n + item.Popis_akce_n) ? null : item.Dlouhy_popis_n + "<br/><br/>" + item.Popis_akce_n);

            // These are the product's current links in the "catalog" category set. The loop below
            // strikes off every link that is still wanted.
            var trees = ctx.GetCategories<Product, Tree>(product, "catalog").ToList();

            // Char5 lists extra category ids separated by commas. They are trimmed, lower-cased
            // and deduplicated, so "A1, a1," yields one id.
            foreach (var skupina in item.Char5.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(it => it.Trim().ToLower()).Distinct())
            {
                // RemoveAll returns 0 when the product was not yet linked to that id. Only then is
                // the tree looked up case-insensitively and added.
                if (trees.RemoveAll(it => it.ImportId == skupina) == 0)
                {
                    var tree = ctx.Set<Tree>().Where(it => it.ImportId.ToLower() == skupina).FirstOrDefault();
                    if (tree == null)
                    {
                        Warnings.AppendLine($"Nenalezena další kategorie id '{skupina}' pro produkt {item.Artikl} {item.Nazev}");
                    }
                    else
                    {
                        ctx.AddToCategory(product, tree, "catalog");
                    }
                }
            }

            // Whatever remains was not named in Char5, so its link is removed. An empty Char5
            // removes all "catalog" links, and Char5 fully defines this set.
            foreach (var toRemove in trees)
            {
                ctx.RemoveFromCategory(product, toRemove, "catalog");
            }

            importProductImages(product, ctx, item.Obrazek2, item.Obrazek3);

            // Up to six document slots, each stored as a Document whose Title is the slot number.
            var docs = new Dictionary<int, string>
            {
                {1, item.Soubor1},
                {2, item.Soubor2 },
                {3, item.Soubor3 },
                {4, item.Soubor4 },
                {5, item.Soubor5},
                {6, item.Soubor6 }
            };

            // A slot's existing document is updated from its new value, or removed when the slot
            // becomes empty.
            foreach (var doc in docs)
            {
                // The slot is found by product UUID and the slot number as Title, so renumbering a
                // slot in the file replaces the document rather than moving it.
                var pDoc = ctx.Set<Document>().Where(it => it.ParentUUID == product.UUID && it.Title == doc.Key.ToString()).FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(doc.Value))
                {
                    pDoc ??= new Document() { ParentUUID = product.UUID, FolderName = "Products~katalog~Documents", Repository = product.Repository, Title = doc.Key.ToString() };
                    // A value containing "<" is treated as inline markup and stored as Text
                    // without a file.
                    if (doc.Value.Contains("<"))
                    {
                        pDoc.FileName = null;
                        pDoc.Text = doc.Value;
                    }
                    else
                    {
                        // An http or https link is stored as given. Any other value is handed to
                        // ImportFile, and its result becomes the file name.
                        if (doc.Value.ToLower().StartsWith("http://") || doc.Value.ToLower().StartsWith("https://"))
                        {
                            pDoc.FileName = doc.Value;
                        }
                        else
                            pDoc.FileName = ImportFile(doc.Value, "products-documents");
                        pDoc.Text = null;
                    }
                    ctx.Save(pDoc);
                }
                else if (pDoc != null)
                {
                    ctx.DbContext.Remove(pDoc);
                }
            }

            // A null variant UUID marks the product-level price rows, as opposed to the
            // per-variant rows written by updateProductVariant.
            updatePriceList(item, product, null, ctx);
        }
        #endregion

        #region ProductVariants
        /// <summary>
        /// Upserts variants keyed by the trimmed C_zbozi and attaches each to the product whose
        /// ImportId equals the trimmed Char1. Products must therefore be imported first.
        /// </summary>
        public void ImportProductVariants(string filePath, string repositoryName = "base")
        {
            Cenik_p importData;

            XmlSerializer serializer = new XmlSerializer(typeof(Cenik_p));
            using (FileStream fileStream = File.OpenRead(filePath))
            {
                importData = (Cenik_p)serializer.Deserialize(fileStream);
            }
            int imported = 0;
            using (RepositoryDbContext ctx = RepositoryDbContext.Create(repositoryName))
            {
                foreach (var item in (importData.Cenik_p_row.OrderBy(it => it.Poradi_xml)))
                {
                    var variant = ctx.Set<ProductVariant>().Where(it => it.ImportId == item.C_zbozi.Trim()).FirstOrDefault();
                    // A delete row for a variant that was never imported is skipped before the
                    // parent lookup.
                    if (variant == null)
                    {
                        if (isDelete(item.Zmena))
                            continue;
                        variant = new ProductVariant() { Repository = repositoryName, FolderName = "Products~katalog", ImportId = item.C_zbozi.Trim() };
                    }

                    // Without a parent product, the row is skipped with a warning. This also
                    // applies to delete rows, so such a variant stays in place.
                    var parentProduct = ctx.Set<Product>().Where(it => it.ImportId == item.Char1.Trim()).FirstOrDefault();
                    if (parentProduct == null)
                    {
                        Warnings.AppendLine($"Nenalezen produkt id '{item.Char1 ?? "NULL"}' pro variantu {item.Artikl} {item.Nazev}");
                        continue;
                    }

                    // The parent is reassigned on every update, so a changed Char1 moves the
                    // variant to another product.
                    variant.ProductUUID = parentProduct.UUID;

                    if (isDelete(item.Zmena))
                    {
                        if (variant != null)
                        {
                            ctx.DbContext.Remove(variant);
                        }
                    }
                    else
                    {
                        updateProductVariant(item, variant, parentProduct, ctx);
                        ctx.Save(variant);
                        imported++;
                    }
                }

                ctx.DbContext.SaveChanges();
            }

            Stats.AppendLine($"Imported/updates {imported} variants from {importData.Cenik_p_row.Count()}");
        }

        /// <summary>
        /// Variant fields mirror updateProduct. There is no action code, no category handling and
        /// no document handling, and the VAT rate is only compared, not stored.
        /// </summary>
        private void updateProductVariant(Cenik_p_row item, ProductVariant variant, Product parentProduct, RepositoryDbContext ctx)
        {
            variant.Title = item.Nazev;
            variant.Code = item.Artikl;
            variant.CodeEan = item.Barcode;
            variant.ShortText = item.Popis;
            variant.Text = item.Dlouhy_popis;
            variant.Price = item.Cena_bd5;
            variant.PriceWithVat = item.Cena_d5;
            variant.Weight = item.Obs_obalu ?? 0;
            variant.Published = item.Small1 == 0;
            variant.Availability = item.Id_dostupnost;
            variant.Colour = item.Odstin;
            variant.Image = ImportImage(item.Obrazek, "variants");

            translate(variant, it => it.Title, "en", item.Nazev_a);
            translate(variant, it => it.Title, "de", item.Nazev_n);

            translate(variant, it => it.ShortText, "en", item.Popis_a);
            translate(variant, it => it.ShortText, "de", item.Popis_n);

            translate(variant, it => it.Text, "en", item.Dlouhy_popis_a);
            translate(variant, it => it.Text, "de", item.Dlouhy_popis_n);

            // The variant's extra images are attached to the parent product, not to the variant.
            importProductImages(parentProduct, ctx, item.Obrazek2, item.Obrazek3);

            // Compares the parent's fractional rate, scaled to a percentage, with the variant's
            // Sazba after rounding. Example: 0.21 becomes 21, and Sazba 21 matches. Parent 0.15
            // against 21 only adds a warning.
            if (Math.Round(100 * (parentProduct.VatRate ?? 0)) != Math.Round(item.Sazba))
            {
                Warnings.AppendLine($"Rozdílná sazba u varianty {variant.Title} produktu {parentProduct.Title} : {parentProduct.VatRate} <> {item.Sazba}");
            }

            updatePriceList(item, parentProduct, variant.UUID, ctx);
        }

        /// <summary>
        /// Keeps one PriceList row per dealer level 1 to 9 for the product or variant, plus two
        /// optional promotion rows. Rows are matched on both ProductUUID and VariantUUID, so
        /// product-level rows (null variant) and each variant's rows are separate sets.
        /// </summary>
        private static void updatePriceList(ICenik item, Product parentProduct, string variantUUID, RepositoryDbContext ctx)
        {
            // Loaded once before any change. The promotion lookups below see only rows that were
            // already stored.
            var prices = ctx.Set<PriceList>().Where(it => it.ProductUUID == parentProduct.UUID && it.VariantUUID == variantUUID).ToList();

            // Dealer levels 1 to 9 are always written, whether or not the row existed.
            for (int i = 1; i <= 9; i++)
            {
                var price = prices.FirstOrDefault(it => it.Dealer == i);
                if (price == null)
                    price = new PriceList() { Repository = parentProduct.Repository, FolderName = parentProduct.FolderName + "~Prices", ProductUUID = parentProduct.UUID, VariantUUID = variantUUID, Dealer = i };

                // The property names are built at runtime. For i = 3, Cena_bd3 and Cena_d3 are
                // read. A renamed property in an ICenik type is therefore only noticed when the
                // import runs.
                price.Price = ReflectionHelper.GetPropertyValue<decimal>(item, $"Cena_bd{i}");
                price.PriceWithVat = ReflectionHelper.GetPropertyValue<decimal>(item, $"Cena_d{i}");
                ctx.Save(price);
            }

            // First promotion row, filled from the Akce_m_ fields.
            var actionPrice = prices.FirstOrDefault(it => it.Dealer == PriceList.DealerActionMo);

            // A promotion price exists until the end of its end date. An expired or missing end
            // date removes the stored row.
            if (item.Akce_m_do.HasValue && item.Akce_m_do.Value.AddDays(1) > DateTime.Now)
            {
                if (actionPrice == null)
                    actionPrice = new PriceList() { Repository = parentProduct.Repository, FolderName = parentProduct.FolderName + "~Prices", ProductUUID = parentProduct.UUID, VariantUUID = variantUUID, Dealer = PriceList.DealerActionMo };
                actionPrice.ActionFrom = item.Akce_m_od.AsNullable;
                actionPrice.ActionTo = item.Akce_m_do.AsNullable;
                actionPrice.Price = item.Cena_bd_akce_m;
                actionPrice.PriceWithVat = item.Cena_d_akce_m;
                ctx.Save(actionPrice);
            }
            else if (actionPrice != null)
                ctx.DbContext.Remove(actionPrice);

            // Second promotion row, filled from the Akce_ fields. Unlike the first, it also stores
            // the action code Kod_akce_vo.
            actionPrice = prices.FirstOrDefault(it => it.Dealer == PriceList.DealerActionVo);

            if (item.Akce_do.HasValue && item.Akce_do.Value.AddDays(1) > DateTime.Now)
            {
                if (actionPrice == null)
                    actionPrice = new PriceList() { Repository = parentProduct.Repository, FolderName = parentProduct.FolderName + "~Prices", ProductUUID = parentProduct.UUID, VariantUUID = variantUUID, Dealer = PriceList.DealerActionVo };
                actionPrice.ActionFrom = item.Akce_od.AsNullable;
                actionPrice.ActionTo = item.Akce_do.AsNullable;
                actionPrice.ActionCode = item.Kod_akce_vo;
                actionPrice.Price = item.Cena_bd_akce;
                actionPrice.PriceWithVat = item.Cena_d_akce;
                ctx.Save(actionPrice);
            }
            else if (actionPrice != null)
                ctx.DbContext.Remove(actionPrice);
        }

        #endregion

        #region Související
        /// <summary>
        /// Stores one RelatedProduct link per ordered pair of products. Both C_zbozi and
        /// C_zbozi_souvisejici must name imported products, or the row is skipped with a warning,
        /// even when it is a delete row.
        /// </summary>
        public void ImportRelatedProducts(string filePath, string repositoryName = "base")
        {
            Souvis importData;

            XmlSerializer serializer = new XmlSerializer(typeof(Souvis));
            using (FileStream fileStream = File.OpenRead(filePath))
            {
                importData = (Souvis)serializer.Deserialize(fileStream);
            }
            int imported = 0;
            using (RepositoryDbContext ctx = RepositoryDbContext.Create(repositoryName))
            {
                foreach (var item in (importData.Souvis_row.OrderBy(it => it.Poradi_xml)))
                {
                    var product = ctx.Set<Product>().Where(it => it.ImportId == item.C_zbozi).FirstOrDefault();
                    var productR = ctx.Set<Product>().Where(it => it.ImportId == item.C_zbozi_souvisejici).FirstOrDefault();

                    if (product == null)
                    {
                        Warnings.AppendLine($"Nenalezen nadřazený produkt id '{item.C_zbozi ?? "NULL"}' pro související {item.Artikl} {item.Nazev}");
                        continue;
                    }
                    if (productR == null)
                    {
                        Warnings.AppendLine($"Nenalezen související produkt id '{item.C_zbozi_souvisejici ?? "NULL"}' pro související {item.Artikl} {item.Nazev}");
                        continue;
                    }

                    // The pair is directional: a link from A to B does not match a row from B to
                    // A.
                    var link = ctx.Set<RelatedProduct>().Where(it => it.ProductUUID == product.UUID && it.RelatedProductUUID == productR.UUID).FirstOrDefault();
                    if (link == null && !isDelete(item.Zmena))
                    {
                        // The title comes from the row only when the link is created. Re-importing
                        // an existing link just saves it again.
                        link = new RelatedProduct { Repository = repositoryName, FolderName = "Products~katalog~RelatedProducts", ProductUUID = product.UUID, RelatedProductUUID = productR.UUID, Title = item.Nazev };
                    }

                    // A delete row removes only a link that exists.
                    if (isDelete(item.Zmena))
                    {
                        if (link != null)
                            ctx.DbContext.Remove(link);
                    }
                    else
                    {
                        ctx.Save(link);
                        imported++;
                    }
                }

                ctx.DbContext.SaveChanges();
            }

            Stats.AppendLine($"Imported/updates {imported} related products from {importData.Souvis_row.Count()}");
        }
        #endregion

        #region Amount
        /// <summary>
        /// Sets product stock from the "karty" rows. Rows are grouped by trimmed C_zbozi, and each
        /// group replaces the product's Amount.
        /// </summary>
        public void ImportProductCards(string filePath, string repositoryName = "base")
        {
            Karty importData;

            XmlSerializer serializer = new XmlSerializer(typeof(Karty));
            using (FileStream fileStream = File.OpenRead(filePath))
            {
                importData = (Karty)serializer.Deserialize(fileStream);
            }
            using (RepositoryDbContext ctx = RepositoryDbContext.Create(repositoryName))
            {
                // A product may have several card rows, and their balances are summed into one
                // Amount.
                foreach (var cards in importData.Karty_row.GroupBy(it => it.C_zbozi.Trim()))
                {
                    Product product = ctx.Set<Product>().Where(it => it.ImportId == cards.Key).FirstOrDefault();
                    if (product == null)
                    {
                        Warnings.AppendLine($"Není importován produkt s Id: {cards.Key} pro nastavení množství");
                        continue;
                    }

                    // Each row adds Sum_mnoz minus Sum_blok, with a missing value counted as 0.
                    // Example: rows 10/2 and 5/empty give 8 + 5 = 13. A group made only of delete
                    // rows sums to 0, and products absent from the file keep their Amount.
                    product.Amount = cards.Where(it => !isDelete(it.Zmena))
                        .Sum(it => (it.Sum_mnoz.AsNullable ?? 0) - (it.Sum_blok.AsNullable ?? 0));

                    ctx.Save(product);
                }
            }
        }

        /// <summary>
        /// Same stock calculation as ImportProductCards, applied to variants keyed by the trimmed
        /// C_zbozi of the "karty_p" rows.
        /// </summary>
        public void ImportProductVariantsCards(string filePath, string repositoryName = "base")
        {
            Karty_p importData;

            XmlSerializer serializer = new XmlSerializer(typeof(Karty_p));
            using (FileStream fileStream = File.OpenRead(filePath))
            {
                importData = (Karty_p)serializer.Deserialize(fileStream);
            }
            using (RepositoryDbContext ctx = RepositoryDbContext.Create(repositoryName))
            {
                foreach (var cards in importData.Karty_p_row.GroupBy(it => it.C_zbozi.Trim()))
                {
                    var variant = ctx.Set<ProductVariant>().Where(it => it.ImportId == cards.Key).FirstOrDefault();
                    if (variant == null)
                    {
                        Warnings.AppendLine($"Není importována varianta produktu s Id: {cards.Key} pro nastavení množství.");
                        continue;
                    }

                    variant.Amount = cards.Where(it => !isDelete(it.Zmena))
                        .Sum(it => (it.Sum_mnoz.AsNullable ?? 0) - (it.Sum_blok.AsNullable ?? 0));

                    ctx.Save(variant);
                }
            }
        }

        #endregion

        #region Parameter
        /// <summary>
        /// Upserts parameter definitions keyed by C_par, which is compared untrimmed. The product
        /// values for them come later from ImportProductParameters.
        /// </summary>
        public void ImportParameters(string filePath, string repositoryName = "base")
        {
            Techpar importData;

            XmlSerializer serializer = new XmlSerializer(typeof(Techpar));
            using (FileStream fileStream = File.OpenRead(filePath))
            {
                importData = (Techpar)serializer.Deserialize(fileStream);
            }
            int imported = 0;
            using (RepositoryDbContext ctx = RepositoryDbContext.Create(repositoryName))
            {
                foreach (var item in (importData.Techpar_row.OrderBy(it => it.Poradi_xml)))
                {
                    var par = ctx.Set<Parameter>().Where(it => it.ImportId == item.C_par).FirstOrDefault();
                    if (par == null && !isDelete(item.Zmena))
                    {
                        par = new Parameter() { Repository = repositoryName, FolderName = "Products~katalog~Parameters", ImportId = item.C_par };
                    }

                    if (isDelete(item.Zmena))
                    {
                        if (par != null)
                        {
                            ctx.DbContext.Remove(par);
                        }
                    }
                    else
                    {
                        updateParameter(item, par, ctx);
                        ctx.Save(par);
                        imported++;
                    }
                }

                ctx.DbContext.SaveChanges();
            }

            Stats.AppendLine($"Imported/updates {imported} parameters from {importData.Techpar_row.Count()}");
        }

        private void updateParameter(Techpar_row item, Parameter par, RepositoryDbContext ctx)
        {
            par.Name = item.Nazev_par;
            translate(par, it => it.Name, "en", item.Nazev_par_a);
            translate(par, it => it.Name, "de", item.Nazev_par_n);
        }
        /// <summary>
        /// Stores parameter values per product from the "techlink" rows. Each value belongs to a
        /// pair of parameter (by C_par) and product (by C_zbozi).
        /// </summary>
        public void ImportProductParameters(string filePath, string repositoryName = "base")
        {
            Techlink importData;

            XmlSerializer serializer = new XmlSerializer(typeof(Techlink));
            using (FileStream fileStream = File.OpenRead(filePath))
            {
                importData = (Techlink)serializer.Deserialize(fileStream);
            }
            int imported = 0;
            using (RepositoryDbContext ctx = RepositoryDbContext.Create(repositoryName))
            {
                foreach (var item in (importData.Techlink_row.OrderBy(it => it.Poradi_xml)))
                {
                    Parameter par = ctx.Set<Parameter>().Where(it => it.ImportId == item.C_par).FirstOrDefault();
                    Product product = ctx.Set<Product>().Where(it => it.ImportId == item.C_zbozi).FirstOrDefault();
                    // A missing parameter throws and stops the import run, while a missing product
                    // only adds a warning and skips the row.
                    if (par == null)
                    {
                        throw new Exception("Není importován parametr s Id: " + item.C_par);
                    }
                    else if (product == null)
                    {
                        Warnings.AppendLine($"Nenalezen produkt id '{item.C_zbozi ?? "NULL"}' pro parametr {par.Name}={item.Hodnota}");
                        continue;
                    }

                    // At most one value is kept per parameter and product. A second row for the
                    // same pair overwrites the first.
                    var parValue = ctx.Set<ParameterValue>().Where(it => it.ParameterUUID == par.UUID && it.ParentUUID == product.UUID).FirstOrDefault();
                    if (parValue == null && !isDelete(item.Zmena))
                    {
                        parValue = new ParameterValue() { Repository = repositoryName, FolderName = "Products~katalog~ParameterValues" };
                        parValue.ParameterUUID = par.UUID;
                        parValue.ParentUUID = product.UUID;
                    }

                    if (isDelete(item.Zmena))
                    {
                        if (parValue != null)
                        {
                            ctx.DbContext.Remove(parValue);
                        }
                    }
                    else
                    {
                        updateParameterValue(item, parValue, ctx);
                        ctx.Save(parValue);
                        imported++;
                    }
                }

                ctx.DbContext.SaveChanges();
            }

            Stats.AppendLine($"Imported/updates {imported} parameter values from {importData.Techlink_row.Count()}");
        }
        /// <summary>
        /// The value and its "en" and "de" translations follow the same rules as the other
        /// translated fields.
        /// </summary>
        private void updateParameterValue(Techlink_row item, ParameterValue parValue, RepositoryDbContext ctx)
        {
            parValue.Value = item.Hodnota;
            translate(parValue, it => it.Value, "en", item.Hodnota_a);
            translate(parValue, it => it.Value, "de", item.Hodnota_n);
        }
        #endregion

        /// <summary>
        /// Creates membership users from the "nakupci" rows, matched by email. Only new users are
        /// registered and get the row's password. Existing users only get CisloFirmy refreshed, and
        /// delete rows only produce a warning.
        /// </summary>
        public async Task ImportUsersAsync(string filePath, string repositoryName = "base")
        {
            Nakupci importData = importFile<Nakupci>(filePath);

            // Resolved through Develope.Environment rather than the constructor, on each call.
            var membershipService = Develope.Environment.GetService<MembershipService>();
            int imported = 0;
            int lowPassword = 0, emptyPassword = 0;
            using (RepositoryDbContext ctx = RepositoryDbContext.Create(repositoryName))
            {
                foreach (var item in (importData.Nakupci_row.OrderBy(it => it.Poradi_xml)))
                {
                    // An existing user is found by email, so changing the email in the data
                    // creates a second account.
                    CustomMembershipUser user = (CustomMembershipUser)membershipService.GetUserByEmail(item.Email);
                    if (user == null && !isDelete(item.Zmena))
                    {
                        // CisloFirmy joins Stredisko and C_firmy padded to six digits. Example:
                        // "01" and "123" give "01_000123". ImportAddresses and ImportSpecialPrices
                        // rebuild the same key to find the user.
                        user = new CustomMembershipUser
                        {
                            UserName = item.Email,
                            Email = item.Email,
                            EmailConfirmed = true,
                            FirstName = item.Jmeno,
                            Surname = item.Prijmeni,
                            MembershipUUID = "base",
                            FolderName = "Membership~Users",
                            CisloFirmy = string.IsNullOrEmpty(item.C_firmy) ? null : item.Stredisko + "_" + item.C_firmy.PadLeft(6, '0')
                        };

                        try
                        {
                            // The registered instance returned by RegisterUser replaces the local
                            // one, so later saves work on the stored user.
                            user = (CustomMembershipUser)await membershipService.RegisterUser(user);
                            // An empty password is only counted. The user is kept without a
                            // password.
                            if (string.IsNullOrWhiteSpace(item.Heslo))
                                emptyPassword++;
                            else
                            {
                                try
                                {
                                    try
                                    {
                                        // The first attempt runs under the normal password rules.
                                        // Its failure is caught and the password is retried with
                                        // the rules off.
                                        await membershipService.SetPasswordAsync(user, item.Heslo);
                                    }
                                    catch
                                    {
                                        // Counted before the retry, so the figure includes retries
                                        // that also fail.
                                        lowPassword++;
                                        // The switch holds only for this import's own calls,
                                        // not for other requests. The finally block below
                                        // always turns the rules back on.
                                        CustomPasswordValidator.DisablePasswordPolicy = true;
                                        try
                                        {
                                            await membershipService.SetPasswordAsync(user, item.Heslo);
                                        }
                                        catch { throw; }
                                    }
                                }
                                finally
                                {
                                    CustomPasswordValidator.DisablePasswordPolicy = false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while registering or setting the password adds a warning
                            // and skips the row. A user registered just before a failed password
                            // step stays registered.
                            Warnings.AppendLine($"Chyba importu uživatele: {item.Loginjmeno}, {item.Email}: {ex.Message}");
                            continue;
                        }
                    }

                    // Delete rows never remove an account; they only add a warning.
                    if (isDelete(item.Zmena))
                    {
                        Warnings.AppendLine($"Uživatel {user?.UserName ?? item.Email} byl smazán - NENÍ IMPLEMENTOVÁNO.");
                    }
                    else
                    {
                        // For existing users, an empty C_firmy leaves the stored CisloFirmy
                        // untouched.
                        if (!string.IsNullOrEmpty(item.C_firmy))
                        {
                            user.CisloFirmy = item.Stredisko + "_" + item.C_firmy.PadLeft(6, '0');
                        }
                        ctx.Save(user);
                        imported++;
                    }
                }

                ctx.DbContext.SaveChanges();
            }

            Stats.AppendLine($"Imported/updates {imported} users values from {importData.Nakupci_row.Count()} low password policy: {lowPassword} empty password: {emptyPassword}");
        }

        /// <summary>
        /// Attaches company data to users found by their CisloFirmy key. The address is created
        /// only once, while Dealer, IC and DIC are refreshed on every import.
        /// </summary>
        public void ImportAddresses(string filePath)
        {
            var importData = importFile<Adresar>(filePath);

            using (RepositoryDbContext ctx = RepositoryDbContext.Create("base"))
            {
                foreach (var firma in importData.Adresar_row.OrderBy(it => it.Poradi_xml))
                {
                    // Built the same way as in ImportUsersAsync. A user without CisloFirmy is
                    // compared as an empty string and never matches.
                    var user = ctx.Set<CustomMembershipUser>().Where(it => (it.CisloFirmy ?? "") == string.Format("{0}_{1}", firma.Stredisko, firma.C_firmy.PadLeft(6, '0'))).FirstOrDefault();
                    if (user == null)
                    {
                        Warnings.AppendLine($"Firma {firma.Firma} nemá přiřazeného uživatele.");
                        continue;
                    }

                    var address = ctx.Set<Address>().Where(it => it.ParentUUID == user.UUID).FirstOrDefault();
                    // An existing address is left as it is. Changed company, street or phone data
                    // in the file does not reach a user who already has an address.
                    if (address == null)
                    {
                        address = new Address()
                        {
                            Repository = "base",
                            FolderName = $"{user.FolderName ?? "Membership~Users"}~Addresses",
                            ParentUUID = user.UUID
                        };
                        address.Company = firma.Firma;
                        address.Street = firma.Ulice;
                        address.City = firma.Mesto;
                        address.PostCode = firma.Psc;
                        address.Country = firma.Zeme;
                        address.Phone = firma.Mobil1;
                        ctx.Save(address);
                    }

                    // These company fields are overwritten on every run, also for users that
                    // already have an address.
                    user.Dealer = firma.Dealer;
                    user.IC = firma.Ico;
                    user.DIC = firma.Dico;
                    ctx.Save(user);
                }
            }
        }

        /// <summary>
        /// Only the EUR row of the "meny" file is used: its rate goes into the shop configuration
        /// of site "base" and into the static EUR currency of CustomFrontCurrencyService.
        /// </summary>
        public void ImportGlobalsCurrency(string path)
        {
            var globalCurrency = importFile<Meny>(path);

            var conf = new ShopConfig() { SiteName = "base", ModuleKey = "eshop" }.AsActual();

            // A shop configuration without EUR throws, which stops the run before any other file
            // kind.
            var currency = conf?.Currencies?.FirstOrDefault(it => it.Currency == "EUR");
            if (currency == null)
                throw new Exception("Měna EUR nebyla nalezena.");

            var euroRow = globalCurrency.Meny_row.FirstOrDefault(it => it.Mena == "EUR");
            if (euroRow != null)
            {
                currency.Rate = euroRow.Kurs;
                // The static copy is updated together with the configuration, so the front end
                // uses the same rate that is saved.
                CustomFrontCurrencyService.EURCurrency.Rate = euroRow.Kurs;
            }

            // Saved even when the file has no EUR row, in which case the rate stays unchanged.
            PersistableHelper.Save(conf);
        }
        /// <summary>
        /// Countries are kept in a static dictionary keyed by the upper-case ISO code (Char1),
        /// which is then written out as JSON. Change codes 3 and 4 delete here.
        /// </summary>
        public void ImportGlobalsCountries(string path)
        {
            // Rows are taken in file order, not by Poradi_xml.
            var countryService = Develope.Environment.GetService<CountryService>();
            var globalCountry = importFile<Staty>(path);
            foreach (var row in globalCountry.Staty_row)
            {
                // The existing entry is found by C_zeme among the values, because its key is the
                // ISO code, which may be changing in this row.
                var oldRow = CountryService.Countries.Values.FirstOrDefault(it => it.C_zeme == row.C_zeme);

                if (isDelete(row.Zmena))
                {
                    if (oldRow != null)
                        CountryService.Countries.Remove(oldRow.Char1);
                    continue;
                }

                // Rows without an ISO code or without a name are skipped with a warning, and an
                // existing entry for that country stays as it was.
                if (string.IsNullOrWhiteSpace(row.Char1))
                {
                    Warnings.AppendLine($"Stát {row.C_zeme} nemá ISO kód");
                    continue;
                }
                row.Char1 = row.Char1.ToUpper();

                if (string.IsNullOrWhiteSpace(row.Jmeno_zeme))
                {
                    Warnings.AppendLine($"Stát {row.C_zeme} nemá název");
                    continue;
                }

                // An ISO code may only belong to one country. The entry that is this same
                // country's current row does not count as a duplicate.
                if (CountryService.Countries.TryGetValue(row.Char1, out Staty_row dup) && dup != oldRow)
                {
                    Warnings.AppendLine($"Stát {row.C_zeme} má duplicitní ISO kód s {dup.C_zeme}");
                    continue;
                }

                // When the ISO code changes, the entry under the old key is removed.
                if (oldRow != null && oldRow.Char1 != row.Char1)
                {
                    Warnings.AppendLine($"Stát {row.C_zeme} změna ISO kódu z {oldRow.Char1} na {row.Char1}");
                    CountryService.Countries.Remove(oldRow.Char1);
                }

                CountryService.Countries.SetValue(row.Char1.ToUpper(), row);
            }

            // The whole dictionary is rewritten, indented, with an encoder that allows all Unicode
            // ranges, so non-ASCII country names are written without escapes.
            File.WriteAllText(CountryService.CountriesJsonPath, CountryService.Countries.ToJson(o => { o.WriteIndented = true; o.Encoder = System.Text.Encodings.Web.JavaScriptEncoder.Create(System.Text.Unicode.UnicodeRanges.All); }), System.Text.Encoding.UTF8);

            // Country translations are refreshed after the file is written.
            countryService.TranslateCountries();
        }

        /// <summary>
        /// Applies order states from the "hl_obj" rows to web orders. Only update rows with Stav
        /// below 4 are considered, and each opens its own context.
        /// </summary>
        public async Task ImportOrders(string path)
        {
            Hl_obj_import importData = importFile<Hl_obj_import>(path);

            foreach (var order in importData.Hl_obj_row.OrderBy(it => it.Poradi_xml))
            {
                if (order.Zmena == (int)ZmenaEnum.Update && order.Stav < 4)
                {
                    // Stav is mapped to a state name, and an unmapped value yields "" and is
                    // ignored below.
                    var orderStat = OrderService.OrderStates.GetValue(order.Stav, "");

                    using (var ctx = RepositoryDbContext.Create("base"))
                    {

                        // The web order is matched by Number against Web_objednavka_id. It is read
                        // without tracking, because the change goes through orderService.
                        var ordr = ctx.Set<Order>().AsNoTracking().FirstOrDefault(it => it.Number == order.Web_objednavka_id);
                        // The state is changed only when it differs, so re-importing the same file
                        // does not repeat the change.
                        if (ordr != null && !string.IsNullOrEmpty(orderStat) && orderStat!= ordr.OrderState)
                        {
                            await orderService.ChangeOrderStateAsync(ordr, orderStat, true);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Resolves a C_zbozi code that may belong to a product or to a variant. A product match
        /// returns it with variant null. A variant match returns its parent product and the
        /// variant. No match returns null for both.
        /// </summary>
        private Product getProductOrVariant(string C_zbozi, out ProductVariant variant, RepositoryDbContext ctx = null)
        {
            // Without a context, one for "base" is opened only for this lookup and the call
            // repeats with it.
            if (ctx == null)
            {
                using (var cctx = RepositoryDbContext.Create("base"))
                    return getProductOrVariant(C_zbozi, out variant, cctx);
            }
            else
            {
                Product product = ctx.Set<Product>().FirstOrDefault(it => it.ImportId == C_zbozi);
                variant = null;
                if (product == null)
                {
                    // A code not found among products is tried as a variant code. If the variant's
                    // parent cannot be found, the variant is returned with a null product.
                    variant = ctx.Set<ProductVariant>().FirstOrDefault(it => it.ImportId == C_zbozi);
                    if (variant != null)
                    {
                        var productUUID = variant.ProductUUID;
                        product = ctx.Set<Product>().FirstOrDefault(it => it.UUID == productUUID);
                    }
                }

                return product;
            }
        }

        /// <summary>
        /// Stores customer-specific prices for products or variants. Each row opens its own context
        /// and is keyed by ImportId built from the firm and the goods code.
        /// </summary>
        public void ImportSpecialPrices(string path)
        {
            var importData = importFile<Ceny_f>(path);

            foreach (var o in importData.Ceny_f_row.OrderBy(it => it.Poradi_xml))
            {
                using (var ctx = RepositoryDbContext.Create("base"))
                {
                    // Example: Stredisko_firma "01", C_firmy "123" and C_zbozi "A7" give
                    // "01_123_A7". Here C_firmy is not padded, unlike the user lookup below.
                    var price = ctx.Set<ProductPrice>().FirstOrDefault(it => it.ImportId == $"{o.Stredisko_firma}_{o.C_firmy}_{o.C_zbozi}");

                    // A delete row is committed right away and skips the customer and product
                    // checks.
                    if (isDelete(o.Zmena))
                    {
                        if (price != null)
                        {
                            ctx.DbContext.Remove(price);
                            ctx.DbContext.SaveChanges();
                        }
                        continue;
                    }

                    // The customer key uses C_firmy padded to six digits, as in ImportUsersAsync.
                    // Rows for unknown customers are skipped without a warning.
                    var customer = ctx.Set<CustomMembershipUser>().FirstOrDefault(it => (it.CisloFirmy ?? "") == string.Format("{0}_{1}", o.Stredisko_firma, o.C_firmy.PadLeft(6, '0')));

                    if (customer == null)
                        continue;

                    ProductVariant variant;
                    var product = getProductOrVariant(o.C_zbozi, out variant, ctx);
                    if (product == null && variant == null)
                        continue;

                    if (price == null)
                    {
                        // The new price is tied to the product and, for a variant code, to the
                        // variant. The customer link exists only through the ImportId.
                        price = new ProductPrice() { Repository = "base", FolderName = "Products~katalog~Prices", ProductUUID = product?.UUID ?? variant.ProductUUID, VariantUUID = variant?.UUID, ImportId = $"{o.Stredisko_firma}_{o.C_firmy}_{o.C_zbozi}" };
                    }
                    price.Price = o.Cena_bd;
                    price.PriceWithVat = o.Cena_d;

                    ctx.Save(price);
                }
            }
        }

        /// <summary>
        /// Adds up to twenty extra images, O1 to O20, to products. A variant code attaches its
        /// images to the parent product.
        /// </summary>
        public void ImportOtherImages(string path)
        {
            var tab = importFile<Dalsiobr>(path);

            foreach (var o in tab.Dalsiobr_row.OrderBy(it => it.Poradi_xml))
            {
                using (var ctx = RepositoryDbContext.Create("base"))
                {
                    if (isDelete(o.Zmena))
                    {
                        // Delete rows cannot remove images and only add a warning.
                        Warnings.AppendLine($"Dalsiobr pro c_zbozi: '{o.C_zbozi}' není možné smazat");
                    }
                    else
                    {
                        ProductVariant variant;
                        var product = getProductOrVariant(o.C_zbozi, out variant, ctx);
                        if (product == null)
                            continue;

                        // All twenty slots are passed at once; this method does not check any of
                        // them.
                        importProductImages(product, ctx, o.O1, o.O2, o.O3, o.O4, o.O5, o.O6, o.O7, o.O8, o.O9, o.O10, o.O11, o.O12, o.O13, o.O14, o.O15, o.O16, o.O17, o.O18, o.O19, o.O20);
                    }

                }
            }
        }
    }
}
