/*
 * Maps the meny root, which also carries poradi_xml; its meny_row children fill one list in
 * document order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    [XmlRoot(ElementName = "meny")]
    public class Meny : ImportModelBase
    {
        [XmlElement(ElementName = "meny_row")]
        public List<Meny_row> Meny_row { get; set; }
    }
}
