/*
 * Receives one "staty_row" element during import and adds three computed properties: an upper-case
 * ISOCode stored in Char1, a Translated dictionary and a DeliveryLocation category. XmlIgnore and
 * JsonIgnore keep these out of both XML and System.Text.Json output.
 */
using Develope.Helpers;
using GarraRex.Services;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GarraRex.Models.Import
{
	[System.Xml.Serialization.XmlRoot(ElementName = "staty_row")]
	public class Staty_row : ImportModelBase
	{
		[System.Xml.Serialization.XmlElement(ElementName = "zmena")]
		public int Zmena { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "c_zeme")]
		public int C_zeme { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "jmeno_zeme")]
		public string Jmeno_zeme { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "region")]
		public string Region { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "small1")]
		public string Small1 { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "small2")]
		public string Small2 { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "small3")]
		public string Small3 { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "num1")]
		public string Num1 { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "num2")]
		public string Num2 { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "num3")]
		public string Num3 { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "char1")]
		public string Char1 { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "char2")]
		public string Char2 { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "char3")]
		public string Char3 { get; set; }

		[System.Xml.Serialization.XmlIgnore]
		[JsonIgnore]
		public String ISOCode
		{
			get
			{
				// Both the getter and the setter go through Char1. Each upper-cases the value and
				// turns null into an empty string, so setting "ab" stores "AB".
				return (Char1 ?? "").ToUpper();
			}
			set
			{
				Char1 = (value ?? "").ToUpper();
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		[JsonIgnore]
		public Dictionary<string, string> Translated { get; set; }

		[System.Xml.Serialization.XmlIgnore]
		[JsonIgnore]
		public DeliveryLocationType DeliveryLocation { 
			get {
				// A C_zeme of 1 gives Czech whatever Region holds. Otherwise a Region of "eu" in
				// any case gives EU, and anything else, null included, gives OutsideEU. For
				// example, C_zeme 2 with Region "Eu" gives EU.
				return C_zeme == 1 ? DeliveryLocationType.Czech : ((Region ?? "").ToUpper() == "EU" ? DeliveryLocationType.EU : DeliveryLocationType.OutsideEU);
			}
		}
	}
}
