/*
 * Pairs Web_objednavka_id with Cislo_platby. Neither is marked IsNullable, so the serializer
 * leaves out a null one instead of writing nil.
 */
using System.Xml.Serialization;

namespace GarraRex.Models.Export
{
    [XmlRoot(ElementName ="platby_row")]
    public class Platby_row
    {
        [XmlElement(ElementName ="web_objednavka_id")]
        public string Web_objednavka_id { get; set; }
        [XmlElement(ElementName =("cislo_platby"))]
        public string Cislo_platby {  get; set; }

    }
}
