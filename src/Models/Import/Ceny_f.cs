/*
 * Maps the ceny_f root: its ceny_f_row children sit directly under it and fill one list in
 * document order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    [XmlRoot(ElementName = "ceny_f")]
    public class Ceny_f
    {
        [XmlElement(ElementName = "ceny_f_row")]
        public List<Ceny_f_row> Ceny_f_row { get; set; }
    }
}
