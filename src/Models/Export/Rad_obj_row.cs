/*
 * Describes one "rad_obj_row" element. All fields are nullable strings, so any number reaches the
 * XML exactly as the caller formatted it. A null field appears as an element with xsi:nil="true".
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace GarraRex.Models.Export
{
    [XmlRoot(ElementName ="rad_obj_row")]
    public class Rad_obj_row
    {
        /// <summary>
        /// Web_objednavka_id has the same element name as in Hl_obj_row and Platby_row.
        /// Web_radek_id has no counterpart in those rows.
        /// </summary>
        [XmlElement(IsNullable = true, ElementName = "web_objednavka_id")]
        public string Web_objednavka_id { get; set; }
        [XmlElement(IsNullable = true, ElementName = "web_radek_id")]
        public string Web_radek_id { get; set; }
        [XmlElement(IsNullable = true, ElementName = "c_zbozi")]
        public string C_zbozi { get; set; }
        [XmlElement(IsNullable = true, ElementName = "mnoz")]
        public string Mnoz { get; set; }
        [XmlElement(IsNullable = true, ElementName = "cena_bd")]
        public string Cena_bd { get; set; }
        [XmlElement(IsNullable = true, ElementName = "cena_d")]
        public string Cena_d { get; set; }
        [XmlElement(IsNullable = true, ElementName = "sazba")]
        public string Sazba { get; set; }
        [XmlElement(IsNullable = true, ElementName = "rabat")]
        public string Rabat { get; set; }
        [XmlElement(IsNullable = true, ElementName = "artikl")]
        public string Artikl { get; set; }
        [XmlElement(IsNullable = true, ElementName = "nazev")]
        public string Nazev { get; set; }
        [XmlElement(IsNullable = true, ElementName = "doplnujici_popis")]
        public string Doplnujici_popis { get; set; }
	}
}
