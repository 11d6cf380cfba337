/*
 * XML root "souvis", read into a list of Souvis_row entries from repeated "souvis_row" elements.
 */
using System.Collections.Generic;

namespace GarraRex.Models.Import
{
    [System.Xml.Serialization.XmlRoot(ElementName ="souvis")]
    public class Souvis : ImportModelBase
    {
		[System.Xml.Serialization.XmlElement(ElementName = "souvis_row")]
		public List<Souvis_row> Souvis_row { get; set; }
	}
}
