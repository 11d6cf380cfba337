/*
 * Maps the nakupci root, which also carries poradi_xml; its nakupci_row children fill one list in
 * document order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    [XmlRoot(ElementName = "nakupci")]
    public class Nakupci : ImportModelBase
    {
        [XmlElement(ElementName = "nakupci_row")]
        public List<Nakupci_row> Nakupci_row { get; set; }
    }
}
