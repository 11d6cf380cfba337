/*
 * Maps the karty root: its karty_row children sit directly under it and fill one list in document
 * order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    [XmlRoot(ElementName = "karty")]
    public class Karty
    {
        [XmlElement(ElementName = "karty_row")]
        public List<Karty_row> Karty_row { get; set; }
    }
}
