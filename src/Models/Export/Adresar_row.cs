/*
 * Describes one row of the "adresar" XML, and each property maps to a lower-case child element.
 * The string properties are marked IsNullable, so XmlSerializer writes a null one as an element
 * with xsi:nil="true" instead of leaving it out. The numeric properties are value types and are
 * always written.
 */
using System;
using System.Xml.Serialization;

namespace GarraRex.Models.Export
{
    [XmlRoot(ElementName ="adresar_row")]
    public class Adresar_row
    {
        [XmlElement(IsNullable = true, ElementName = "c_firmy")]
        public String C_firmy { get; set; }
        [XmlElement(IsNullable = true, ElementName = "stredisko")]
        public String Stredisko { get; set; }
        [XmlElement(IsNullable = true, ElementName = "firma")]
        public String Firma { get; set; }
        [XmlElement(IsNullable = true, ElementName = "firma2")]
        public String Firma2 { get; set; }
        [XmlElement(IsNullable = true, ElementName = "ulice")]
        public String Ulice { get; set; }
        [XmlElement(IsNullable = true, ElementName = "mesto")]
        public String Mesto { get; set; }
        [XmlElement(IsNullable = true, ElementName = "psc")]
        public String Psc { get; set; }
        /// <summary>
        /// C_zeme is an Int32 without IsNullable, so a row whose caller never sets it still writes
        /// 0 here.
        /// </summary>
        [XmlElement(ElementName = "c_zeme")]
        public Int32 C_zeme { get; set; }
        /// <summary>
        /// XmlSerializer writes a Decimal in invariant form, with a dot as the separator, so 12.5
        /// appears as 12.5 whatever the current culture is.
        /// </summary>
        [XmlElement(ElementName = "rabat")]
        public Decimal Rabat { get; set; }
        [XmlElement(IsNullable = true, ElementName = "heslo")]
        public String Heslo { get; set; }
        [XmlElement(IsNullable = true, ElementName = "ico")]
        public String Ico { get; set; }
        [XmlElement(IsNullable = true, ElementName = "dico")]
        public String Dico { get; set; }
        /// <summary>
        /// Dealer, C_meny, Dph_na_dokladu and Registrovany are Int32 elements as well, so each one
        /// appears in every row and defaults to 0.
        /// </summary>
        [XmlElement(ElementName = "dealer")]
        public Int32 Dealer { get; set; }
        [XmlElement(IsNullable = true, ElementName = "telefon")]
        public String Telefon { get; set; }
        [XmlElement(IsNullable = true, ElementName = "fax")]
        public String Fax { get; set; }
        [XmlElement(IsNullable = true, ElementName = "mobil1")]
        public String Mobil1 { get; set; }
        [XmlElement(IsNullable = true, ElementName = "mail1")]
        public String Mail1 { get; set; }
        [XmlElement(IsNullable = true, ElementName = "jmeno")]
        public String Jmeno { get; set; }
        [XmlElement(IsNullable = true, ElementName = "prijmeni")]
        public String Prijmeni { get; set; }
        [XmlElement(IsNullable = true, ElementName = "skryt_skupiny")]
        public String Skryt_skupiny { get; set; }
        [XmlElement(ElementName = "c_meny")]
        public Int32 C_meny { get; set; }
        [XmlElement(ElementName = "dph_na_dokladu")]
        public Int32 Dph_na_dokladu { get; set; }
        [XmlElement(IsNullable = true, ElementName = "poznamka")]
        public String Poznamka { get; set; }
        /// <summary>
        /// C_firmy_fakturacni and Stredisko_fakturacni are separate from C_firmy and Stredisko, and
        /// setting one pair does not fill the other.
        /// </summary>
        [XmlElement(IsNullable = true, ElementName = "c_firmy_fakturacni")]
        public String C_firmy_fakturacni { get; set; }
        [XmlElement(IsNullable = true, ElementName = "stredisko_fakturacni")]
        public String Stredisko_fakturacni { get; set; }
        [XmlElement(IsNullable = true, ElementName = "kod_nadrizeny")]
        public String Kod_nadrizeny { get; set; }
        [XmlElement(IsNullable = true, ElementName = "region")]
        public String Region { get; set; }
        [XmlElement(ElementName = "registrovany")]
        public Int32 Registrovany { get; set; }
    }
}
