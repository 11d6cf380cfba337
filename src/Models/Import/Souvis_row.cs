/*
 * Receives one "souvis_row" element during import. Zmena is parsed as an int, and every other
 * field is kept as raw text for later code to interpret. None is marked IsNullable, so a missing
 * element leaves its property null, or 0 for Zmena.
 */
namespace GarraRex.Models.Import
{
    [System.Xml.Serialization.XmlRoot(ElementName ="souvis_row")]
    public class Souvis_row : ImportModelBase
    {
        /// <summary>
        /// Zmena is a plain int, so an empty zmena element makes deserialization throw;
        /// XmlEmptyNullable handles that case by giving no value instead.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName ="zmena")]
        public int Zmena { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName ="c_zbozi")]
		public string C_zbozi { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName ="c_zbozi_souvisejici")]
		public string C_zbozi_souvisejici { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName ="artikl")]
		public string Artikl { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName ="nazev")]
		public string Nazev { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName ="nazev_a")]
		public string Nazev_a { get; set; }
		/// <summary>
		/// Nazev and its four suffixed variants are separate elements, and nothing here falls back
		/// from one to another when one is empty.
		/// </summary>
		[System.Xml.Serialization.XmlElement(ElementName ="nazev_n")]
		public string Nazev_n { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName ="nazev_s")]
		public string Nazev_s { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName ="nazev_f")]
		public string Nazev_f { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName ="mnoz")]
		public string Mnoz { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName ="je_soucasti")]
		public string Je_soucasti { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName ="volitelne")]
		public string Volitelne { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName ="pouze_s")]
		public string Pouze_s { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName ="nelze_s")]
		public string Nelze_s { get; set; }
	}
}
