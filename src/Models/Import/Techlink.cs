/*
 * XML root "techlink", read into a list of Techlink_row entries from repeated "techlink_row"
 * elements.
 */
using System.Collections.Generic;

namespace GarraRex.Models.Import
{
    [System.Xml.Serialization.XmlRoot(ElementName ="techlink")]
    public class Techlink : ImportModelBase
    {
		[System.Xml.Serialization.XmlElement(ElementName = "techlink_row")]
		public List<Techlink_row> Techlink_row { get; set; }
	}
}
