/*
 * Maps the cenik_p root: its cenik_p_row children sit directly under it and fill one list in
 * document order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    [XmlRoot(ElementName = "cenik_p")]
    public class Cenik_p
    {
        [XmlElement(ElementName = "cenik_p_row")]
        public List<Cenik_p_row> Cenik_p_row { get; set; }
    }
}
