/*
 * Receives one "techpar_row" element during import. Zmena is parsed as an int, and C_par and the
 * five Nazev_par variants are kept as text.
 */
namespace GarraRex.Models.Import
{
    [System.Xml.Serialization.XmlRoot(ElementName ="techpar_row")]
    public class Techpar_row : ImportModelBase
    {
		/// <summary>
		/// An empty zmena element makes the import throw, because an empty string does not parse as
		/// an int.
		/// </summary>
		[System.Xml.Serialization.XmlElement(ElementName = "zmena")]
		public int Zmena { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "c_par")]
		public string C_par { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "nazev_par")]
		public string Nazev_par { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "nazev_par_a")]
		public string Nazev_par_a { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "nazev_par_n")]
		public string Nazev_par_n { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "nazev_par_s")]
		public string Nazev_par_s { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName = "nazev_par_f")]
		public string Nazev_par_f { get; set; }
	}
}
