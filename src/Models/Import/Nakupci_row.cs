/*
 * Binds one nakupci_row element; apart from the int zmena, every member is a string, so flags and
 * codes arrive as raw text and are not checked here.
 */
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    [XmlRoot(ElementName = "nakupci_row")]
    public class Nakupci_row : ImportModelBase
    {
        /// <summary>
        /// zmena must parse as an int, so empty text fails the read.
        /// </summary>
        [XmlElement(ElementName = "zmena")]
        public int Zmena { get; set; }
        [XmlElement(ElementName = "loginjmeno")]
        public string Loginjmeno { get; set; }
        /// <summary>
        /// c_firmy, stredisko and sklad are kept as strings, so leading zeros survive.
        /// </summary>
        [XmlElement(ElementName = "c_firmy")]
        public string C_firmy { get; set; }
        [XmlElement(ElementName = "stredisko")]
        public string Stredisko { get; set; }
        [XmlElement(ElementName = "cis_prim")]
        public string Cis_prim { get; set; }
        [XmlElement(ElementName = "cele_jmeno")]
        public string Cele_jmeno { get; set; }
        [XmlElement(ElementName = "heslo")]
        public string Heslo { get; set; }
        [XmlElement(ElementName = "sklad")]
        public string Sklad { get; set; }
        [XmlElement(ElementName = "uroven_opravneni")]
        public string Uroven_opravneni { get; set; }
        /// <summary>
        /// The three zobrazovat_ members are strings rather than bool, so their values pass through
        /// as written and must be interpreted by callers.
        /// </summary>
        [XmlElement(ElementName = "zobrazovat_objednavky")]
        public string Zobrazovat_objednavky { get; set; }
        [XmlElement(ElementName = "zobrazovat_faktury")]
        public string Zobrazovat_faktury { get; set; }
        [XmlElement(ElementName = "zobrazovat_prijemky")]
        public string Zobrazovat_prijemky { get; set; }
        [XmlElement(ElementName = "email")]
        public string Email { get; set; }
        [XmlElement(ElementName = "skryt_skupiny")]
        public string Skryt_skupiny { get; set; }
        /// <summary>
        /// dph is a string as well: an empty element gives an empty string, while a missing one
        /// gives null.
        /// </summary>
        [XmlElement(ElementName = "dph")]
        public string Dph { get; set; }
        [XmlElement(ElementName = "titul1")]
        public string Titul1 { get; set; }
        [XmlElement(ElementName = "jmeno")]
        public string Jmeno { get; set; }
        [XmlElement(ElementName = "prijmeni")]
        public string Prijmeni { get; set; }
    }
}
