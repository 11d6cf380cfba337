/*
 * Adds an optional poradi_xml element to every class that derives from it; an absent element
 * leaves null.
 */
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    public class ImportModelBase
    {
        [XmlElement(ElementName = "poradi_xml")]
        public int? Poradi_xml { get; set; }
    }
}
