/*
 * Binds one ceny_f_row element; unlike Cenik_p_row it implements no ICenik interface and only
 * inherits poradi_xml from ImportModelBase.
 */
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    [XmlRoot(ElementName = "ceny_f_row")]
    public class Ceny_f_row : ImportModelBase
    {
        [XmlElement(ElementName = "zmena")]
        public int Zmena { get; set; }
        [XmlElement(ElementName = "c_firmy")]
        public string C_firmy { get; set; }
        [XmlElement(ElementName = "stredisko_firma")]
        public string Stredisko_firma { get; set; }
        [XmlElement(ElementName = "c_zbozi")]
        public string C_zbozi { get; set; }
        [XmlElement(ElementName = "dealer")]
        public string Dealer { get; set; }
        /// <summary>
        /// Rabat is text, so it is not parsed as a number on import.
        /// </summary>
        [XmlElement(ElementName = "rabat")]
        public string Rabat { get; set; }
        /// <summary>
        /// Plain decimals: a missing element reads as 0, and a comma separator, as in 9,90, fails
        /// to parse.
        /// </summary>
        [XmlElement(ElementName = "cena_bd")]
        public decimal Cena_bd { get; set; }
        [XmlElement(ElementName = "cena_d")]
        public decimal Cena_d { get; set; }
    }
}
