/*
 * XML root "techpar", read into a list of Techpar_row entries from repeated "techpar_row"
 * elements.
 */
using System.Collections.Generic;

namespace GarraRex.Models.Import
{
    [System.Xml.Serialization.XmlRoot(ElementName ="techpar")]
    public class Techpar : ImportModelBase
    {
		[System.Xml.Serialization.XmlElement(ElementName = "techpar_row")]
		public List<Techpar_row> Techpar_row { get; set; }
	}
}
