/*
 * Describes one "hl_obj_row" element. Every property is a string mapped to a lower-case child
 * element, so the caller must turn any number or date into text before serializing. All properties
 * are marked IsNullable, so a null one is written as an element with xsi:nil="true" rather than
 * left out. The row is used in two places: inside the Hl_obj list and on its own in OrderExport.
 */
using System.Xml.Serialization;

namespace GarraRex.Models.Export
{
    [XmlRoot(ElementName ="hl_obj_row")]
    public class Hl_obj_row
    {
        [XmlElement(IsNullable = true, ElementName = "web_objednavka_id")]
        public string Web_objednavka_id { get; set; }
        [XmlElement(IsNullable = true, ElementName = "c_firmy")]
        public string C_firmy { get; set; }
        [XmlElement(IsNullable = true, ElementName = "stredisko_firma")]
        public string Stredisko_firma { get; set; }
        [XmlElement(IsNullable = true, ElementName = "kod_meny")]
        public string Kod_meny { get; set; }
        [XmlElement(IsNullable = true, ElementName = "zpusob_dodani")]
        public string Zpusob_dodani { get; set; }
        [XmlElement(IsNullable = true, ElementName = "zpusob_platby")]
        public string Zpusob_platby { get; set; }
        [XmlElement(IsNullable = true, ElementName = "poznamka")]
        public string Poznamka { get; set; }
        [XmlElement(IsNullable = true, ElementName = "firma")]
        public string Firma { get; set; }
        [XmlElement(IsNullable = true, ElementName = "jmeno_prijmeni")]
        public string Jmeno_prijmeni { get; set; }
        [XmlElement(IsNullable = true, ElementName = "ulice")]
        public string Ulice { get; set; }
        [XmlElement(IsNullable = true, ElementName = "psc")]
        public string Psc { get; set; }
        [XmlElement(IsNullable = true, ElementName = "mesto")]
        public string Mesto { get; set; }
        [XmlElement(IsNullable = true, ElementName = "zeme")]
        public string Zeme { get; set; }
        /// <summary>
        /// The serializer applies no format to Datumvys or Datumdod, and the text the caller stores
        /// is written unchanged.
        /// </summary>
        [XmlElement(IsNullable = true, ElementName = "datumvys")]
        public string Datumvys { get; set; }
        [XmlElement(IsNullable = true, ElementName = "datumdod")]
        public string Datumdod { get; set; }
        /// <summary>
        /// If a number is stored in Castka, its format (for example 12,50 against 12.50) comes from
        /// the caller's ToString culture, not from XmlSerializer's invariant decimal form.
        /// </summary>
        [XmlElement(IsNullable = true, ElementName = "castka")]
        public string Castka { get; set; }
        [XmlElement(IsNullable = true, ElementName = "nakupci")]
        public string Nakupci { get; set; }
        [XmlElement(IsNullable = true, ElementName = "telefon")]
        public string Telefon { get; set; }
        [XmlElement(IsNullable = true, ElementName = "fax")]
        public string Fax { get; set; }
        [XmlElement(IsNullable = true, ElementName = "mail")]
        public string Mail { get; set; }
        [XmlElement(IsNullable = true, ElementName = "kurs")]
        public string Kurs { get; set; }
        /// <summary>
        /// C_firmy_prijemce through Prijemce_Zeme match C_firmy, Stredisko_firma, Firma,
        /// Jmeno_prijmeni, Ulice, Psc, Mesto and Zeme by name but are set separately. Nulls are
        /// still written, as nil elements.
        /// </summary>
        [XmlElement(IsNullable = true, ElementName = "c_firmy_prijemce")]
        public string C_firmy_prijemce { get; set; }
        [XmlElement(IsNullable = true, ElementName = "stredisko_prijemce")]
        public string Stredisko_prijemce { get; set; }
        [XmlElement(IsNullable = true, ElementName = "odberni_misto")]
        public string Odberni_misto { get; set; }
        [XmlElement(IsNullable = true, ElementName = "variabilni")]
        public string Variabilni { get; set; }
        /// <summary>
        /// ElementName, not the property name, sets the tag, so Prijemce_Firma is still written as
        /// prijemce_firma.
        /// </summary>
        [XmlElement(IsNullable = true, ElementName = "prijemce_firma")]
        public string Prijemce_Firma { get; set; }
        [XmlElement(IsNullable = true, ElementName = "prijemce_jmeno_prijmeni")]
        public string Prijemce_Jmeno_prijmeni { get; set; }
        [XmlElement(IsNullable = true, ElementName = "prijemce_ulice")]
        public string Prijemce_Ulice { get; set; }
        [XmlElement(IsNullable = true, ElementName = "prijemce_psc")]
        public string Prijemce_Psc { get; set; }
        [XmlElement(IsNullable = true, ElementName = "prijemce_mesto")]
        public string Prijemce_Mesto { get; set; }
        [XmlElement(IsNullable = true, ElementName = "prijemce_zeme")]
        public string Prijemce_Zeme { get; set; }
        [XmlElement(IsNullable = true, ElementName = "ico")]
        public string Ico { get; set; }
        [XmlElement(IsNullable = true, ElementName = "dic")]
        public string Dic { get; set; }
        /// <summary>
        /// Id_fakturacni and Id_dodaci end the row, and a null value here also gives an element
        /// marked xsi:nil rather than no element.
        /// </summary>
        [XmlElement(IsNullable = true, ElementName = "id_fakturacni")]
        public string Id_fakturacni { get; set; }
        [XmlElement(IsNullable = true, ElementName = "id_dodaci")]
        public string Id_dodaci { get; set; }
	}
}
