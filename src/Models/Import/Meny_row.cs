/*
 * Binds one meny_row; zmena is a string here, unlike the int zmena of the other rows, so any text
 * is accepted.
 */
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    [XmlRoot(ElementName = "meny_row")]
    public class Meny_row : ImportModelBase
    {
        [XmlElement(ElementName = "zmena")]
        public string Zmena { get; set; }
        [XmlElement(ElementName = "c_meny")]
        public string C_meny { get; set; }
        [XmlElement(ElementName = "mena")]
        public string Mena { get; set; }
        /// <summary>
        /// A missing kurs reads as 0.
        /// </summary>
        [XmlElement(ElementName = "kurs")]
        public decimal Kurs { get; set; }
    }
}
