/*
 * Binds one dalsiobr_row element: an int zmena, a string c_zbozi and twenty string members mapped
 * to the elements o1 through o20, plus the inherited poradi_xml.
 */
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    [XmlRoot(ElementName = "dalsiobr_row")]
    public class Dalsiobr_row : ImportModelBase
    {
        /// <summary>
        /// An empty zmena fails to parse, and a missing one reads as 0.
        /// </summary>
        [XmlElement(ElementName = "zmena")]
        public int Zmena { get; set; }
        /// <summary>
        /// A string key, so values such as 00123 keep their leading zeros.
        /// </summary>
        [XmlElement(ElementName = "c_zbozi")]
        public string C_zbozi { get; set; }
        /// <summary>
        /// Each of the twenty string members is null when its element is missing and empty when the
        /// element is empty, so callers must check every slot separately.
        /// </summary>
        [XmlElement(ElementName = "o1")]
        public string O1 { get; set; }
        [XmlElement(ElementName = "o2")]
        public string O2 { get; set; }
        [XmlElement(ElementName = "o3")]
        public string O3 { get; set; }
        [XmlElement(ElementName = "o4")]
        public string O4 { get; set; }
        [XmlElement(ElementName = "o5")]
        public string O5 { get; set; }
        [XmlElement(ElementName = "o6")]
        public string O6 { get; set; }
        [XmlElement(ElementName = "o7")]
        public string O7 { get; set; }
        [XmlElement(ElementName = "o8")]
        public string O8 { get; set; }
        [XmlElement(ElementName = "o9")]
        public string O9 { get; set; }
        [XmlElement(ElementName = "o10")]
        public string O10 { get; set; }
        [XmlElement(ElementName = "o11")]
        public string O11 { get; set; }
        [XmlElement(ElementName = "o12")]
        public string O12 { get; set; }
        [XmlElement(ElementName = "o13")]
        public string O13 { get; set; }
        [XmlElement(ElementName = "o14")]
        public string O14 { get; set; }
        [XmlElement(ElementName = "o15")]
        public string O15 { get; set; }
        [XmlElement(ElementName = "o16")]
        public string O16 { get; set; }
        [XmlElement(ElementName = "o17")]
        public string O17 { get; set; }
        [XmlElement(ElementName = "o18")]
        public string O18 { get; set; }
        [XmlElement(ElementName = "o19")]
        public string O19 { get; set; }
        /// <summary>
        /// No element beyond o20 is mapped, so an o21 element would not bind to any member.
        /// </summary>
        [XmlElement(ElementName = "o20")]
        public string O20 { get; set; }
    }
}
