/*
 * Describes one adresar_row element for XmlSerializer. Each public property binds to one child
 * element through the name in its XmlElement attribute, and the property's C# type decides how
 * that element's text is converted. Rows are normally read as items of the Adresar list, so in
 * that case the element name comes from the Adresar property's attribute rather than from this
 * class's XmlRoot.
 */
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    /// <summary>
    /// This XmlRoot name only takes effect when a single row is serialized or deserialized on its
    /// own as the document root.
    /// </summary>
    [XmlRoot(ElementName = "adresar_row")]
    public class Adresar_row : ImportModelBase
    {
        /// <summary>
        /// The ElementName strings define the mapping, not the C# property names, so a property can
        /// be renamed freely while changing a string stops existing files from filling it; matching
        /// is case-sensitive, and an element matching no name is passed over rather than failing
        /// the read.
        /// </summary>
        [XmlElement(ElementName = "zmena")]
        public int Zmena { get; set; }
        /// <summary>
        /// String fields take the element text as written: a missing element leaves null, while an
        /// empty element such as &lt;c_firmy/&gt; gives an empty string.
        /// </summary>
        [XmlElement(ElementName = "c_firmy")]
        public string C_firmy { get; set; }
        [XmlElement(ElementName = "stredisko")]
        public string Stredisko { get; set; }
        /// <summary>
        /// Int fields such as zmena, dealer and c_zeme stay 0 when their element is absent, but an
        /// empty element like &lt;dealer/&gt; makes deserialization throw, because an empty string
        /// is not a valid integer.
        /// </summary>
        [XmlElement(ElementName = "dealer")]
        public int Dealer { get; set; }
        [XmlElement(ElementName = "firma")]
        public string Firma { get; set; }
        [XmlElement(ElementName = "firma2")]
        public string Firma2 { get; set; }
        [XmlElement(ElementName = "ulice")]
        public string Ulice { get; set; }
        [XmlElement(ElementName = "mesto")]
        public string Mesto { get; set; }
        [XmlElement(ElementName = "psc")]
        public string Psc { get; set; }
        [XmlElement(ElementName = "zeme")]
        public string Zeme { get; set; }
        /// <summary>
        /// Rabat is parsed with invariant XML number rules, so 12.5 reads as 12.5 while 12,5 fails
        /// the whole deserialization, and an absent element reads as 0.
        /// </summary>
        [XmlElement(ElementName = "rabat")]
        public decimal Rabat { get; set; }
        [XmlElement(ElementName = "dodavatel")]
        public string Dodavatel { get; set; }
        [XmlElement(ElementName = "odberatel")]
        public string Odberatel { get; set; }
        [XmlElement(ElementName = "mena")]
        public string Mena { get; set; }
        [XmlElement(ElementName = "kod_zakaznika")]
        public string Kod_zakaznika { get; set; }
        [XmlElement(ElementName = "registrovany")]
        public string Registrovany { get; set; }
        [XmlElement(ElementName = "dph")]
        public string Dph { get; set; }
        [XmlElement(ElementName = "finance")]
        public string Finance { get; set; }
        [XmlElement(ElementName = "ico")]
        public string Ico { get; set; }
        [XmlElement(ElementName = "dico")]
        public string Dico { get; set; }
        [XmlElement(ElementName = "cast_mesta")]
        public string Cast_mesta { get; set; }
        [XmlElement(ElementName = "internet_id")]
        public string Internet_id { get; set; }
        [XmlElement(ElementName = "dph_na_dokladu")]
        public string Dph_na_dokladu { get; set; }
        [XmlElement(ElementName = "c_zeme")]
        public int C_zeme { get; set; }
        [XmlElement(ElementName = "iso_kod")]
        public string Iso_kod { get; set; }
        [XmlElement(ElementName = "typ_karty")]
        public string Typ_karty { get; set; }
        [XmlElement(ElementName = "body")]
        public string Body { get; set; }
        [XmlElement(ElementName = "kod_nadrizeny")]
        public string Kod_nadrizeny { get; set; }
        [XmlElement(ElementName = "hotovost")]
        public string Hotovost { get; set; }
        [XmlElement(ElementName = "c_firmy_fakturacni")]
        public string C_firmy_fakturacni { get; set; }
        [XmlElement(ElementName = "stredisko_fakturacni")]
        public string Stredisko_fakturacni { get; set; }
        [XmlElement(ElementName = "mobil1")]
        public string Mobil1 { get; set; }
        [XmlElement(ElementName = "mobil2")]
        public string Mobil2 { get; set; }
        [XmlElement(ElementName = "mobil3")]
        public string Mobil3 { get; set; }
        [XmlElement(ElementName = "splatnost")]
        public string Splatnost { get; set; }
        [XmlElement(ElementName = "mail_svatek")]
        public string Mail_svatek { get; set; }
        [XmlElement(ElementName = "mail_zpravy")]
        public string Mail_zpravy { get; set; }
        [XmlElement(ElementName = "region")]
        public string Region { get; set; }
        [XmlElement(ElementName = "tyka_se")]
        public string Tyka_se { get; set; }
        [XmlElement(ElementName = "uhrada")]
        public string Uhrada { get; set; }
    }
}
