/*
 * Receives one "techlink_row" element during import. Zmena is parsed as an int, and the rest,
 * including C_par, C_zbozi and the Hodnota variants, stay as raw strings.
 */
namespace GarraRex.Models.Import
{
    [System.Xml.Serialization.XmlRoot(ElementName ="techlink_row")]
    public class Techlink_row : ImportModelBase
    {
		[System.Xml.Serialization.XmlElement(ElementName = "zmena")]
		public int Zmena { get; set; }
		/// <summary>
		/// C_par has the same element name as in Techpar_row, and C_zbozi the same as in
		/// Souvis_row, but no code here links the rows.
		/// </summary>
		[System.Xml.Serialization.XmlElement(ElementName = "c_par")]
		public string C_par { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "hodnota")]
		public string Hodnota { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "hodnota_a")]
		public string Hodnota_a { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "hodnota_n")]
		public string Hodnota_n { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "hodnota_s")]
		public string Hodnota_s { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "hodnota_f")]
		public string Hodnota_f { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "c_zbozi")]
		public string C_zbozi { get; set; }
	}
}
