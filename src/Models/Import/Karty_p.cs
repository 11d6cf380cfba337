/*
 * Maps the karty_p root: its karty_p_row children sit directly under it and fill one list in
 * document order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    [XmlRoot(ElementName = "karty_p")]
    public class Karty_p
    {
        [XmlElement(ElementName = "karty_p_row")]
        public List<Karty_p_row> Karty_p_row { get; set; }
    }
}
