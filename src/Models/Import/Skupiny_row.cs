/*
 * Binds one skupiny_row element with its text, image and file members; only zmena and tridit are
 * ints, and everything else is a string. The ints fail on empty or non-integer text and read 0
 * when missing, while the strings read null when missing and empty when the element is empty.
 */
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    [XmlRoot(ElementName = "skupiny_row")]
    public class Skupiny_row : ImportModelBase
    {
        /// <summary>
        /// Parsed with XmlConvert rules, so 1.0 or an empty element makes deserialization throw.
        /// </summary>
        [XmlElement(ElementName = "zmena")]
        public int Zmena { get; set; }
        /// <summary>
        /// skupina is a string, so a code such as 010 keeps its leading zero.
        /// </summary>
        [XmlElement(ElementName = "skupina")]
        public string Skupina { get; set; }
        [XmlElement(ElementName = "nazev")]
        public string Nazev { get; set; }
        [XmlElement(ElementName = "nazev_a")]
        public string Nazev_a { get; set; }
        [XmlElement(ElementName = "nazev_n")]
        public string Nazev_n { get; set; }
        [XmlElement(ElementName = "typ_skupiny")]
        public string Typ_skupiny { get; set; }
        /// <summary>
        /// tridit is the only other int; a missing element reads as 0, which cannot be told apart
        /// from an explicit 0.
        /// </summary>
        [XmlElement(ElementName = "tridit")]
        public int Tridit { get; set; }
        [XmlElement(ElementName = "nazev_s")]
        public string Nazev_s { get; set; }
        [XmlElement(ElementName = "nazev_f")]
        public string Nazev_f { get; set; }
        [XmlElement(ElementName = "popis1")]
        public string Popis1 { get; set; }
        [XmlElement(ElementName = "dlouhy_popis")]
        public string Dlouhy_popis { get; set; }
        [XmlElement(ElementName = "popis_a")]
        public string Popis_a { get; set; }
        [XmlElement(ElementName = "popis_n")]
        public string Popis_n { get; set; }
        [XmlElement(ElementName = "popis_s")]
        public string Popis_s { get; set; }
        [XmlElement(ElementName = "popis_f")]
        public string Popis_f { get; set; }
        /// <summary>
        /// obrazek through obrazek_akce and soubor1 through soubor6 reuse element names found in
        /// Cenik_p_row, but they are separate members there.
        /// </summary>
        [XmlElement(ElementName = "obrazek")]
        public string Obrazek { get; set; }
        [XmlElement(ElementName = "obrazek2")]
        public string Obrazek2 { get; set; }
        [XmlElement(ElementName = "obrazek3")]
        public string Obrazek3 { get; set; }
        [XmlElement(ElementName = "obrazek_maly")]
        public string Obrazek_maly { get; set; }
        [XmlElement(ElementName = "obrazek_akce")]
        public string Obrazek_akce { get; set; }
        [XmlElement(ElementName = "soubor1")]
        public string Soubor1 { get; set; }
        [XmlElement(ElementName = "soubor2")]
        public string Soubor2 { get; set; }
        [XmlElement(ElementName = "soubor3")]
        public string Soubor3 { get; set; }
        [XmlElement(ElementName = "soubor4")]
        public string Soubor4 { get; set; }
        [XmlElement(ElementName = "soubor5")]
        public string Soubor5 { get; set; }
        [XmlElement(ElementName = "soubor6")]
        public string Soubor6 { get; set; }
        /// <summary>
        /// All members from titulek to klicova_slova are strings, so a null value is omitted rather
        /// than written when a row is serialized.
        /// </summary>
        [XmlElement(ElementName = "titulek")]
        public string Titulek { get; set; }
        [XmlElement(ElementName = "h1")]
        public string H1 { get; set; }
        [XmlElement(ElementName = "description")]
        public string Description { get; set; }
        [XmlElement(ElementName = "klicova_slova")]
        public string Klicova_slova { get; set; }
    }
}
