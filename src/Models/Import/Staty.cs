/*
 * XML root "staty", read into a list of Staty_row entries from repeated "staty_row" elements.
 */
using System.Collections.Generic;

namespace GarraRex.Models.Import
{
    [System.Xml.Serialization.XmlRoot(ElementName ="staty")]
    public class Staty : ImportModelBase
    {
		[System.Xml.Serialization.XmlElement(ElementName = "staty_row")]
		public List<Staty_row> Staty_row { get; set; }
	}
}
