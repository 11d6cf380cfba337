/*
 * Binds one hl_obj_row; web_objednavka_id is nillable, so xsi:nil reads as null, and a null value
 * is written as a nil element rather than omitted.
 */
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    [XmlRoot(ElementName = "hl_obj_row")]
    public class Hl_obj_row_import : ImportModelBase
    {
        [XmlElement(ElementName = "zmena")]
        public int Zmena { get; set; }
        [XmlElement(IsNullable = true, ElementName = "web_objednavka_id")]
        public string Web_objednavka_id { get; set; }
        [XmlElement(ElementName = "stav")]
        public int Stav { get; set; }
    }
}
