/*
 * Maps the skupiny root, which also carries poradi_xml; its skupiny_row children fill one list in
 * document order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    [XmlRoot(ElementName = "skupiny")]
    public class Skupiny : ImportModelBase
    {
        [XmlElement(ElementName = "skupiny_row")]
        public List<Skupiny_row> Skupiny_row { get; set; }
    }
}
