/*
 * Maps an adresar XML root to its repeated adresar_row records for XmlSerializer.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    [XmlRoot(ElementName = "adresar")]
    public class Adresar
    {
        [XmlElement(ElementName = "adresar_row")]
        public List<Adresar_row> Adresar_row { get; set; }
    }
}
