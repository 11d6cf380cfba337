/*
 * XML root "platby" whose Platby_row list is written as repeated "platby_row" elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarraRex.Models.Export
{
    [XmlRoot(ElementName ="platby")]
    public class Platby
    {
        [XmlElement(ElementName =("platby_row"))]
        public List<Platby_row> Platby_row { get; set; }
    }
}
