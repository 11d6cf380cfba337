/*
 * Queues order, payment and address-book records as XML strings in ExportData rows, and later
 * writes them out as XML files. ExportOrder, OrderPayed and ExportAddress build the row objects
 * and hand them to AddExportData, which serializes each one and stores one database row per call.
 * Export reads every queued row and groups the rows by type. For each ParentUUID it keeps only the
 * newest row, writes that type's file through a timestamped backup copy, and then deletes the
 * type's queued rows. Queueing and exporting both run under one static lock, and a type is skipped
 * while its previous output file is still present.
 */
using Develope.BlazorAdmin;
using Develope.Contents;
using Develope.Core.Helpers;
using Develope.Extensions;
using Develope.Helpers;
using Develope.Shop.Models;
using Develope.Shop.Services;
using Develope.Web.Helpers;
using GarraRex.Extensions;
using GarraRex.Models;
using GarraRex.Models.Contents;
using GarraRex.Models.Export;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using NUglify.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Product = GarraRex.Models.Contents.Product;
using ProductVariant = GarraRex.Models.Contents.ProductVariant;

namespace GarraRex.Services
{
    /// <summary>
    /// Warnings and the abfSystem field used below are not declared here and come from the base
    /// class.
    /// </summary>
    public class ExportService : ImportExportBase
    {
        /// <summary>
        /// Used only for the discount rate in ExportOrder.
        /// </summary>
        private ProductService productService;

        public ExportService(ProductService productService)
        {
            this.productService = productService;
        }

        #region helpers

        /// <summary>
        /// Returns the part before the first underscore, so "88_00123" gives "88". A value without
        /// an underscore is returned whole.
        /// </summary>
        private string GetStredisko(string cisloFirmy)
        {
            return cisloFirmy.Split('_')[0];
        }
        /// <summary>
        /// Takes the second underscore-separated part and strips its leading zeros, so "88_00123"
        /// gives "123" and "88_000" gives an empty string. A value without an underscore throws
        /// IndexOutOfRangeException.
        /// </summary>
        private string GetCisloFirmy(string cisloFirmy)
        {
            return cisloFirmy.Split('_')[1].TrimStart('0');
        }

        /// <summary>
        /// Serializes with the static type T, so the stored text must be read back with the same
        /// type. Export relies on this pairing: OrderExport for orders, Platby_row for payments and
        /// Adresar_row for addresses.
        /// </summary>
        private string serialize<T>(T data)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            var stringBuilder = new StringBuilder();

            using (var writer = new StringWriter(stringBuilder))
            {
                xmlSerializer.Serialize(writer, data);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// The string must have been written for type T, otherwise XmlSerializer throws
        /// InvalidOperationException.
        /// </summary>
        private T deserialize<T>(string data)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));

            using (var reader = new StringReader(data))
            {
                return (T)xmlSerializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Uses the runtime type of data rather than T. File.CreateText overwrites an existing file
        /// and fails when the directory is missing, so the data_out and bak directories must
        /// already exist.
        /// </summary>
        private void saveXml<T>(T data, string path)
        {
            XmlSerializer x = new XmlSerializer(data.GetType());
            using (var writer = File.CreateText(path))
            {
                x.Serialize(writer, data);
                writer.Close();
            }
        }

        /// <summary>
        /// Returns either the live path data_out_&lt;suffix&gt;/&lt;name&gt;_&lt;suffix&gt;.xml or
        /// a backup path data_out_&lt;suffix&gt;/bak/&lt;name&gt;_&lt;yyyyMMdd_HHmmss&gt;.xml. The
        /// export root is resolved once and reused by every later call.
        /// </summary>
        private string getFilePath(string fileName, bool bakFile = false)
        {
            string dirSuffix = getDirSuffix();

            string exportRoot = "";
            // Example: a data path of /srv/site/cms gives rootPath /srv/site and a root of
            // /srv/abf3. If that directory is missing, /srv/www/abf3 is used without checking that
            // it exists.
            if (exportDirRoot == null)
            {
                var cmsDir = new DirectoryInfo(CmsEnvironment.Current.CmsDataPhysicalPath);
                var rootPath = cmsDir.Parent;

                exportRoot = Path.Combine(rootPath.Parent.FullName, "abf3");
                if (!Directory.Exists(exportRoot))
                {
                    exportRoot = Path.Combine(rootPath.Parent.FullName, "www", "abf3");
                }
                exportDirRoot = exportRoot;
            }

            string dirPath = Path.Combine(exportDirRoot, "data_out_" + dirSuffix);
            if (bakFile)
            {
                // Uses local time to the second, so two backups of the same file within one second
                // get the same name and the later one overwrites the earlier.
                string dateNow = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                return Path.Combine(dirPath, "bak", fileName + "_" + dateNow + ".xml");
            }
            return Path.Combine(dirPath, fileName + "_" + dirSuffix + ".xml");
        }
        /// <summary>
        /// Checks only the live files, not the backups. Export uses it to leave a type's queued
        /// rows untouched while an earlier output file is still present.
        /// </summary>
        private bool checkFilesExistsAny(params string[] files)
        {
            foreach (var f in files)
                if (File.Exists(getFilePath(f, false)))
                    return true;
            return false;
        }
        #endregion

        /// <summary>
        /// Static, so one value is shared by every instance; it stays null until the first
        /// getFilePath call resolves it.
        /// </summary>
        static string exportDirRoot = null;

        /// <summary>
        /// Static, so queueing and exporting through any ExportService instance in this process
        /// never run at the same time.
        /// </summary>
        private static object exportLocker = new object();

        /// <summary>
        /// Runs the action under the shared lock. Any exception is logged and added to Warnings as
        /// its message and stack trace, and the method returns false instead of rethrowing.
        /// </summary>
        private bool tryWithLock(Action action)
        {
            lock (exportLocker)
            {
                try
                {
                    action();
                    return true;
                }
                catch (Exception ex)
                {
                    ex.LogException<ExportService>();
                    Warnings.AppendLine($"Chyba exportu : {ex.Message}");
                    Warnings.AppendLine(ex.StackTrace);

                    return false;
                }
            }
        }
        /// <summary>
        /// Fills a new T through the callback, writes it to the timestamped backup, then copies the
        /// backup over the live file. If building or writing the data throws, the live file is not
        /// touched.
        /// </summary>
        private void export<T>(string fileName, Action<T> process) where T : class, new()
        {
            var filePath = getFilePath(fileName, false);
            var bakPath = getFilePath(fileName, true);

            T data = new T();
            process(data);
            saveXml(data, bakPath);

            File.Copy(bakPath, filePath, true);
        }

        public void Export(AbfSystem abfSystem)
        {
            // This check runs outside tryWithLock, so a mismatch throws to the caller instead of
            // being logged.
            if (abfSystem != ReleaseConfig.CurrentSystem.Value)
            {
                throw new Exception($"Different systems - import: {abfSystem.ToString()} release: {ReleaseConfig.CurrentSystem.Value.ToString()} ");
            }
            // Stored on the instance before the locked export starts.
            this.abfSystem = abfSystem;


            tryWithLock(() =>
            {
                using (var db = RepositoryDbContext.Create("base"))
                {
                    // Loads every queued row into memory and groups the rows by their Type value.
                    var groups = db.Set<ExportData>().ToList().GroupBy(it => new { type = (ExportType)it.Type });
                    foreach (var group in groups)
                    {
                        var type = group.Key.type;
                        switch (type)
                        {
                            case ExportType.Order:
                                // If either file is present, both order files are skipped. The
                                // continue moves to the next group, and the order rows stay queued
                                // for a later call.
                                if (checkFilesExistsAny("hl_obj", "rad_obj"))
                                {
                                    continue;
                                }

                                // Writes one header row per order. For each ParentUUID only the
                                // row with the latest UtcCreationDate is used, so rows for order A
                                // queued at 10:00 and 10:05 yield only the 10:05 data.
                                export<Hl_obj>("hl_obj", (obj) =>
                                {
                                    obj.Hl_obj_row = new List<Hl_obj_row>();
                                    foreach (var groupByorders in group.GroupBy(it => it.ParentUUID))
                                    {
                                        var newestOrder = groupByorders.OrderByDescending(it => it.UtcCreationDate).First();
                                        obj.Hl_obj_row.Add(deserialize<OrderExport>(newestOrder.Data).Hl_Obj_Row);
                                    }
                                });
                                // Applies the same newest-per-order choice as the header file and
                                // deserializes each chosen row again. All item rows of every
                                // chosen order are appended, so both files cover the same orders.
                                export<Rad_obj>("rad_obj", (rows) =>
                                {
                                    rows.Rad_obj_row = new List<Rad_obj_row>();
                                    foreach (var groupByorders in group.GroupBy(it => it.ParentUUID))
                                    {
                                        var newestOrder = groupByorders.OrderByDescending(it => it.UtcCreationDate).First();
                                        rows.Rad_obj_row.AddRange(deserialize<OrderExport>(newestOrder.Data).Rad_obj_row);
                                    }
                                });

                                // Every queued row of the group is removed, including the older
                                // versions that were not exported. Only the newest row per
                                // ParentUUID is written. Each type's rows are removed as soon as
                                // its files are written, so a later type that throws does not
                                // have them exported again.
                                foreach (var itemToRemove in group)
                                    db.Remove(itemToRemove);
                                db.SaveChanges();

                                break;
                            case ExportType.Payed:
                                // Payments follow the same rule as orders: the type is skipped
                                // while its single file is still present.
                                if (checkFilesExistsAny("platby"))
                                {
                                    continue;
                                }

                                export<Platby>("platby", (obj) =>
                                {
                                    obj.Platby_row = new List<Platby_row>();
                                    foreach (var groupByorders in group.GroupBy(it => it.ParentUUID))
                                    {
                                        var newestOrder = groupByorders.OrderByDescending(it => it.UtcCreationDate).First();
                                        // The queued payment data is a bare Platby_row, matching
                                        // what OrderPayed serializes.
                                        obj.Platby_row.Add(deserialize<Platby_row>(newestOrder.Data));
                                    }
                                });

                                foreach (var itemToRemove in group)
                                    db.Remove(itemToRemove);
                                db.SaveChanges();
                                break;
                            case ExportType.User:
                                if (checkFilesExistsAny("adresar"))
                                {
                                    continue;
                                }

                                export<Adresar>("adresar", (obj) =>
                                {
                                    obj.Adresar_row = new List<Adresar_row>();
                                    foreach (var groupByorders in group.GroupBy(it => it.ParentUUID))
                                    {
                                        var newestOrder = groupByorders.OrderByDescending(it => it.UtcCreationDate).First();
                                        // Keyed by the user UUID passed from ExportAddress, so
                                        // only the latest address queued per user is written.
                                        obj.Adresar_row.Add(deserialize<Adresar_row>(newestOrder.Data));
                                    }
                                });

                                foreach (var itemToRemove in group)
                                    db.Remove(itemToRemove);
                                db.SaveChanges();

                                break;
                        }

                    }
                }
            });
        }

        /// <summary>
        /// Each call inserts a new row and never updates an older row for the same UUID; Export
        /// later picks the newest one. A failure here shows only in Warnings and the log.
        /// </summary>
        public void AddExportData<T>(ExportType type, T obj, string UUID) where T : class
        {

            tryWithLock(() =>
            {
                using (var db = RepositoryDbContext.Create("base"))
                {
                    var newData = new ExportData()
                    {
                        Repository = "base",
                        Type = (int)type,
                        Data = serialize(obj),
                        ParentUUID = UUID
                    };
                    db.Save(newData);
                }
            });
        }

        /// <summary>
        /// Builds a header row and item rows for the order and queues them under the order UUID. It
        /// throws when Date or PriceTotal is null or when the currency is neither CZK nor EUR.
        /// </summary>
        public void ExportOrder(OrderService orderService, Order order, CustomMembershipUser user)
        {
            var orderDeliveryService = new OrderDeliveryService(orderService);
            var data = new OrderExport();
            // Amounts are formatted with F2 in the current culture and any comma is replaced with
            // a dot, so 1234.5 becomes "1234.50" even where the culture would write "1234,50".
            data.Hl_Obj_Row = new Hl_obj_row()
            {
                Web_objednavka_id = order.Number,
                Zpusob_dodani = orderDeliveryService.GetDeliveryExport(order.DeliveryId, order.OrderSite ?? "base").LimitLength(40),
                Zpusob_platby = orderDeliveryService.GetPaymentExport(order.PaymentId, order.OrderSite ?? "base").LimitLength(20),
                Poznamka = order.Description,
                Firma = order.Address.Company.LimitLength(40),
                Jmeno_prijmeni = order.FullName.LimitLength(40),
                Ulice = order.Address.Street.LimitLength(40),
                Psc = order.Address.PostCode.LimitLength(5),
                Mesto = order.Address.City.LimitLength(30),
                Zeme = order.Address.Country.LimitLength(30),
                Datumvys = order.Date.Value.ToString("yyyy-MM-dd"),
                Castka = (order.PriceTotal.Value).ToString("F2").Replace(",", "."),
                Telefon = order.Address.Phone,
                Mail = order.Email.LimitLength(50),
                Variabilni = order.Number,

                Kod_meny = order.Currency switch
                {
                    "CZK" => "1",
                    "EUR" => "73",
                    _ => throw new Exception("Neznámá měna " + order.Currency)
                },
                Ico = order.IC.LimitLength(10),
                Dic = order.DIC.LimitLength(20),
                C_firmy = "0",
                Stredisko_firma = "0"
            };
            var hl_row = data.Hl_Obj_Row;

            // Without a company number both fields keep "0". With "88_00123" they become "123" and
            // "88".
            if (user != null && !string.IsNullOrEmpty(user.CisloFirmy))
            {
                hl_row.C_firmy = GetCisloFirmy(user.CisloFirmy);
                hl_row.Stredisko_firma = GetStredisko(user.CisloFirmy);

            }

            // Recipient fields are filled only when DeliveryAddress is present and not empty; a
            // null address counts as empty.
            if (!(order.DeliveryAddress?.IsEmpty ?? true))
            {
                hl_row.Prijemce_Firma = order.DeliveryAddress.Company.LimitLength(40);
                hl_row.Prijemce_Jmeno_prijmeni = order.DeliveryAddress.FullName.LimitLength(40);
                hl_row.Prijemce_Ulice = order.DeliveryAddress.Street.LimitLength(40);
                hl_row.Prijemce_Mesto = order.DeliveryAddress.City.LimitLength(40);
                hl_row.Prijemce_Psc = order.DeliveryAddress.PostCode.LimitLength(5);
                hl_row.Prijemce_Zeme = order.DeliveryAddress.Country.LimitLength(40);
            }

            data.Rad_obj_row = new List<Rad_obj_row>();
            int itemCounter = 0;
            // A new database context is opened for each item to look up its product and, when the
            // item names one, its variant.
            foreach (OrderItem item in order.Items)
            {
                itemCounter++;
                Product product;
                ProductVariant variant = null;
                using (var db = RepositoryDbContext.Create("base"))
                {
                    product = db.Set<Product>().FirstOrDefault(it => it.UUID == item.ProductUUID);
                    if (!string.IsNullOrEmpty(item.ProductVariantUUID))
                    {
                        variant = db.Set<ProductVariant>().FirstOrDefault(it => it.UUID == item.ProductVariantUUID);
                    }


                }

                // Gives the same value for every item, since it depends only on the user and the
                // currency. Example: a rabat of 0.1 and an ItemPrice of 200 give Cena_bd "220.00"
                // and Rabat "10.0".
                decimal rabat = productService.GetRabat(user, order.Currency);
                // C_zbozi takes the variant's ImportId and falls back to the product's when there
                // is no variant or its ImportId is empty. Sazba turns a VAT rate of 0.21 into
                // "21".
                var row = new Rad_obj_row()
                {
                    Web_objednavka_id = order.Number,
                    Web_radek_id = itemCounter.ToString(),
                    C_zbozi = string.IsNullOrEmpty(variant?.ImportId) ? product.ImportId : variant.ImportId,
                    Mnoz = item.Amount.GetValueOrDefault().ToString("F0"),
                    Sazba = (100m * product.VatRate.GetValueOrDefault()).ToString("F0"),
                    Cena_bd = ((1m + rabat) * item.ItemPrice.GetValueOrDefault()).ToString("F2").Replace(",", "."),
                    Cena_d = ((1m + rabat) * item.ItemPriceWithVat.GetValueOrDefault()).ToString("F2").Replace(",", "."),
                    Rabat = (100m * rabat).ToString("F1").Replace(",", ".")
                };
                data.Rad_obj_row.Add(row);
            }
            // Delivery and payment together become one extra row, added only when the delivery
            // price is positive, with a fixed rate of 21. For example, 99 + 22 = 121 gives Cena_d
            // "121.00" and Cena_bd "100.00", and after three items its row id is "4".
            if (order.DeliveryPrice > 0)
            {
                itemCounter++;
                var row = new Rad_obj_row()
                {
                    Web_objednavka_id = order.Number,
                    Web_radek_id = itemCounter.ToString(),
                    C_zbozi = orderDeliveryService.GetExportItemCode(order.DeliveryId.Value, order.PaymentId.Value).LimitLength(12),
                    Mnoz = "1",
                    Sazba = "21",
                    Cena_bd = ((order.DeliveryPrice.GetValueOrDefault() + order.PaymentPrice.GetValueOrDefault()) / 1.21m).ToString("F2").Replace(",", "."),
                    Cena_d = (order.DeliveryPrice.GetValueOrDefault() + order.PaymentPrice.GetValueOrDefault()).ToString("F2").Replace(",", "."),
                    Nazev = orderDeliveryService.GetDeliveryAndPaymentTitle(order.DeliveryId.GetValueOrDefault(), order.PaymentId.GetValueOrDefault(), order.OrderSite).LimitLength(50),
                };
                data.Rad_obj_row.Add(row);
            }


            // Only queues the order; the files are written by a later Export call.
            AddExportData(ExportType.Order, data, order.UUID);
        }

        /// <summary>
        /// Queues a payment record under the order UUID; Export keeps only the newest one per
        /// order.
        /// </summary>
        public void OrderPayed(OrderService orderService, Order order)
        {
            var row = new Platby_row()
            {
                Web_objednavka_id = order.Number,
                Cislo_platby = "ČSOB platba id: " + order.PaySystemCode,
            };

            AddExportData(ExportType.Payed, row, order.UUID);
        }

        /// <summary>
        /// A null address is replaced by one that holds only the user's names, so street, city and
        /// phone are exported empty. user must not be null.
        /// </summary>
        public void ExportAddress(Address address, CustomMembershipUser user)
        {
            if (address == null)
            {
                address = new Address()
                {
                    Name = user.FirstName,
                    Surname = user.Surname
                };
            }

            using (var db = RepositoryDbContext.Create("base"))
            {
                // A user without a company number gets the next value of the "88_" sequence and is
                // saved, so later exports reuse that same number.
                if (string.IsNullOrWhiteSpace(user.CisloFirmy))
                {
                    user.CisloFirmy = db.GetNextSequence<CustomMembershipUser>("88_", expression: it => it.CisloFirmy);
                    db.Save(user);
                }
            }

            // Firma falls back to the full name when no company is given. Positive Dealer values
            // are shifted down by one and other values become 4, so Dealer 3 exports 2 and Dealer
            // 0 exports 4.
            var row = new Adresar_row()
            {
                C_firmy = GetCisloFirmy(user.CisloFirmy),
                Stredisko = GetStredisko(user.CisloFirmy),
                Firma = string.IsNullOrEmpty(address.Company) ? address.FullName : address.Company,
                Ulice = address.Street,
                Mesto = address.City,
                Psc = address.PostCode,
                Mail1 = user.Email,
                Jmeno = address.Name.IfNullOrWhiteSpace(user.FirstName),
                Prijmeni = address.Surname.IfNullOrWhiteSpace(user.Surname),
                Telefon = address.Phone,
                C_zeme = 1,
                Rabat = 0,
                Dealer = user.Dealer > 0 ? user.Dealer - 1 : 4,
                C_meny = 1,
                Dph_na_dokladu = 1,
                Registrovany = 1,
                Ico = user.IC,
                Dico = user.DIC

            };
            // Keyed by the user UUID, so only the latest address queued for each user reaches the
            // file.
            AddExportData(ExportType.User, row, user.UUID);
        }
    }
}
