/*
 * XML root "adresar" that holds a list of Adresar_row entries, each written as an "adresar_row"
 * element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarraRex.Models.Export
{
    [XmlRoot(ElementName ="adresar")]
    public class Adresar
    {
        [XmlElement(IsNullable = true, ElementName = "adresar_row")]
        public System.Collections.Generic.List<Adresar_row> Adresar_row { get; set; }
    }
}
