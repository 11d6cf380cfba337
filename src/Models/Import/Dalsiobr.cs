/*
 * Maps the dalsiobr root: its dalsiobr_row children sit directly under it and fill one list in
 * document order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    [XmlRoot(ElementName = "dalsiobr")]
    public class Dalsiobr
    {
        [XmlElement(ElementName = "dalsiobr_row")]
        public List<Dalsiobr_row> Dalsiobr_row { get; set; }
    }
}
