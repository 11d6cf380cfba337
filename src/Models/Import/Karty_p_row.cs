/*
 * Binds one karty_p_row; its members match Karty_row element by element, yet the two types are
 * separate, so a change to one does not carry over to the other.
 */
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    [XmlRoot(ElementName = "karty_p_row")]
    public class Karty_p_row : ImportModelBase
    {
        [XmlElement(ElementName = "zmena")]
        public int Zmena { get; set; }
        [XmlElement(ElementName = "stredisko")]
        public string Stredisko { get; set; }
        [XmlElement(ElementName = "sklad")]
        public string Sklad { get; set; }
        [XmlElement(ElementName = "c_zbozi")]
        public string C_zbozi { get; set; }
        /// <summary>
        /// The quantities use XmlEmptyNullable&lt;decimal&gt; rather than a plain decimal.
        /// </summary>
        [XmlElement(ElementName = "sum_mnoz")]
        public XmlEmptyNullable<decimal> Sum_mnoz { get; set; }
        [XmlElement(ElementName = "sum_blok")]
        public XmlEmptyNullable<decimal> Sum_blok { get; set; }
    }
}
