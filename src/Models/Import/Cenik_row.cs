/*
 * Describes one cenik_row element for XmlSerializer; it is the item type of the Cenik list and
 * also derives from ImportModelBase and implements ICenik. Each property binds to one child
 * element by the name in its XmlElement attribute, and its C# type decides conversion: strings are
 * kept verbatim, int and decimal fields go through invariant XML number parsing, obs_obalu is a
 * nullable decimal, and four date fields are typed XmlEmptyNullable<DateTime>. Nothing in the
 * class checks fields against each other, so for example the price columns and the akce date pairs
 * are loaded independently of one another.
 */
using System;
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    /// <summary>
    /// This XmlRoot name only matters when a row is the document root; inside Cenik the list
    /// property's XmlElement attribute names each row.
    /// </summary>
    [XmlRoot(ElementName = "cenik_row")]
    public class Cenik_row : ImportModelBase, ICenik
    {
        /// <summary>
        /// The ElementName strings, not the property names, fix the XML mapping, so renaming a
        /// property is harmless but editing a string breaks reading of existing files; names match
        /// case-sensitively and unrecognised elements are skipped.
        /// </summary>
        [XmlElement(ElementName = "zmena")]
        public int Zmena { get; set; }
        /// <summary>
        /// String fields keep the element text unchanged: an absent element leaves null and an
        /// empty element gives an empty string.
        /// </summary>
        [XmlElement(ElementName = "c_zbozi")]
        public string C_zbozi { get; set; }
        [XmlElement(ElementName = "barcode")]
        public string Barcode { get; set; }
        [XmlElement(ElementName = "artikl")]
        public string Artikl { get; set; }
        [XmlElement(ElementName = "nazev")]
        public string Nazev { get; set; }
        [XmlElement(ElementName = "nazev_a")]
        public string Nazev_a { get; set; }
        [XmlElement(ElementName = "nazev_n")]
        public string Nazev_n { get; set; }
        [XmlElement(ElementName = "popis")]
        public string Popis { get; set; }
        [XmlElement(ElementName = "nazev_s")]
        public string Nazev_s { get; set; }
        [XmlElement(ElementName = "nazev_f")]
        public string Nazev_f { get; set; }
        [XmlElement(ElementName = "popis_s")]
        public string Popis_s { get; set; }
        [XmlElement(ElementName = "popis_a")]
        public string Popis_a { get; set; }
        [XmlElement(ElementName = "popis_f")]
        public string Popis_f { get; set; }
        [XmlElement(ElementName = "popis_akce_s")]
        public string Popis_akce_s { get; set; }
        [XmlElement(ElementName = "popis_akce_f")]
        public string Popis_akce_f { get; set; }
        [XmlElement(ElementName = "popis_n")]
        public string Popis_n { get; set; }
        [XmlElement(ElementName = "dlouhy_popis")]
        public string Dlouhy_popis { get; set; }
        [XmlElement(ElementName = "dlouhy_popis_a")]
        public string Dlouhy_popis_a { get; set; }
        [XmlElement(ElementName = "dlouhy_popis_n")]
        public string Dlouhy_popis_n { get; set; }
        [XmlElement(ElementName = "kod_akce")]
        public string Kod_akce { get; set; }
        [XmlElement(ElementName = "obrazek")]
        public string Obrazek { get; set; }
        [XmlElement(ElementName = "obrazek2")]
        public string Obrazek2 { get; set; }
        [XmlElement(ElementName = "obrazek3")]
        public string Obrazek3 { get; set; }
        [XmlElement(ElementName = "zaruka")]
        public string Zaruka { get; set; }
        [XmlElement(ElementName = "baleni")]
        public string Baleni { get; set; }
        /// <summary>
        /// Obs_obalu is the only decimal? field, so an absent element leaves it null instead of 0;
        /// an empty element without xsi:nil still fails to parse, and when written, a null value
        /// comes out as an element marked xsi:nil.
        /// </summary>
        [XmlElement(ElementName = "obs_obalu")]
        public decimal? Obs_obalu { get; set; }
        [XmlElement(ElementName = "nazev_mj")]
        public string Nazev_mj { get; set; }
        [XmlElement(ElementName = "artikl_vyrobce")]
        public string Artikl_vyrobce { get; set; }
        /// <summary>
        /// The cena_bd and cena_d price columns are non-nullable decimals, so an absent price reads
        /// as 0 and cannot be told apart from a real zero; 99.90 reads as 99.90, while 99,90 or an
        /// empty element makes deserialization throw.
        /// </summary>
        [XmlElement(ElementName = "cena_bd1")]
        public decimal Cena_bd1 { get; set; }
        [XmlElement(ElementName = "cena_bd2")]
        public decimal Cena_bd2 { get; set; }
        [XmlElement(ElementName = "cena_bd3")]
        public decimal Cena_bd3 { get; set; }
        [XmlElement(ElementName = "cena_bd4")]
        public decimal Cena_bd4 { get; set; }
        [XmlElement(ElementName = "cena_bd5")]
        public decimal Cena_bd5 { get; set; }
        [XmlElement(ElementName = "cena_d1")]
        public decimal Cena_d1 { get; set; }
        [XmlElement(ElementName = "cena_d2")]
        public decimal Cena_d2 { get; set; }
        [XmlElement(ElementName = "cena_d3")]
        public decimal Cena_d3 { get; set; }
        [XmlElement(ElementName = "cena_d4")]
        public decimal Cena_d4 { get; set; }
        [XmlElement(ElementName = "cena_d5")]
        public decimal Cena_d5 { get; set; }
        [XmlElement(ElementName = "sazba")]
        public decimal Sazba { get; set; }
        [XmlElement(ElementName = "skupina")]
        public string Skupina { get; set; }
        [XmlElement(ElementName = "soubor1")]
        public string Soubor1 { get; set; }
        [XmlElement(ElementName = "soubor2")]
        public string Soubor2 { get; set; }
        /// <summary>
        /// Cena_bd6 to cena_bd9 and cena_d6 to cena_d9 are declared after the soubor fields;
        /// serialization writes elements in declaration order, so output places them here rather
        /// than next to cena_bd5, while reading accepts them in any order.
        /// </summary>
        [XmlElement(ElementName = "cena_bd6")]
        public decimal Cena_bd6 { get; set; }
        [XmlElement(ElementName = "cena_bd7")]
        public decimal Cena_bd7 { get; set; }
        [XmlElement(ElementName = "cena_bd8")]
        public decimal Cena_bd8 { get; set; }
        [XmlElement(ElementName = "cena_bd9")]
        public decimal Cena_bd9 { get; set; }
        [XmlElement(ElementName = "cena_d6")]
        public decimal Cena_d6 { get; set; }
        [XmlElement(ElementName = "cena_d7")]
        public decimal Cena_d7 { get; set; }
        [XmlElement(ElementName = "cena_d8")]
        public decimal Cena_d8 { get; set; }
        [XmlElement(ElementName = "cena_d9")]
        public decimal Cena_d9 { get; set; }
        [XmlElement(ElementName = "obrazek_maly")]
        public string Obrazek_maly { get; set; }
        [XmlElement(ElementName = "obrazek_akce")]
        public string Obrazek_akce { get; set; }
        [XmlElement(ElementName = "soubor3")]
        public string Soubor3 { get; set; }
        [XmlElement(ElementName = "soubor4")]
        public string Soubor4 { get; set; }
        [XmlElement(ElementName = "soubor5")]
        public string Soubor5 { get; set; }
        [XmlElement(ElementName = "soubor6")]
        public string Soubor6 { get; set; }
        [XmlElement(ElementName = "popis_akce")]
        public string Popis_akce { get; set; }
        [XmlElement(ElementName = "popis_akce_a")]
        public string Popis_akce_a { get; set; }
        [XmlElement(ElementName = "popis_akce_n")]
        public string Popis_akce_n { get; set; }
        [XmlElement(ElementName = "dlouhy_popis_s")]
        public string Dlouhy_popis_s { get; set; }
        [XmlElement(ElementName = "dlouhy_popis_f")]
        public string Dlouhy_popis_f { get; set; }
        /// <summary>
        /// Id_dostupnost is a non-nullable int: an absent element yields 0, and an empty or
        /// non-numeric element makes the whole row fail to deserialize.
        /// </summary>
        [XmlElement(ElementName = "id_dostupnost")]
        public int Id_dostupnost { get; set; }
        [XmlElement(ElementName = "dodaci_lhuta")]
        public string Dodaci_lhuta { get; set; }
        [XmlElement(ElementName = "velikost")]
        public string Velikost { get; set; }
        [XmlElement(ElementName = "rozmery")]
        public string Rozmery { get; set; }
        [XmlElement(ElementName = "netto")]
        public string Netto { get; set; }
        [XmlElement(ElementName = "odstin")]
        public string Odstin { get; set; }
        [XmlElement(ElementName = "jakost")]
        public string Jakost { get; set; }
        [XmlElement(ElementName = "objem")]
        public string Objem { get; set; }
        [XmlElement(ElementName = "min_odber")]
        public string Min_odber { get; set; }
        [XmlElement(ElementName = "skup1")]
        public string Skup1 { get; set; }
        [XmlElement(ElementName = "skup2")]
        public string Skup2 { get; set; }
        [XmlElement(ElementName = "skup3")]
        public string Skup3 { get; set; }
        [XmlElement(ElementName = "skup4")]
        public string Skup4 { get; set; }
        [XmlElement(ElementName = "skup5")]
        public string Skup5 { get; set; }
        [XmlElement(ElementName = "skup6")]
        public string Skup6 { get; set; }
        [XmlElement(ElementName = "skup7")]
        public string Skup7 { get; set; }
        [XmlElement(ElementName = "skup8")]
        public string Skup8 { get; set; }
        [XmlElement(ElementName = "klicova_slova")]
        public string Klicova_slova { get; set; }
        /// <summary>
        /// Poradi follows the same int rules, so a row without poradi gets 0 and sorts alongside
        /// any row that really carries 0.
        /// </summary>
        [XmlElement(ElementName = "poradi")]
        public int Poradi { get; set; }
        [XmlElement(ElementName = "obal")]
        public string Obal { get; set; }
        /// <summary>
        /// Small1 is an int while small2, small4 and small5 are strings, so only small1 is parsed
        /// and can fail on non-numeric text; no property maps small3, so a small3 element in the
        /// input is ignored.
        /// </summary>
        [XmlElement(ElementName = "small1")]
        public int Small1 { get; set; }
        [XmlElement(ElementName = "small2")]
        public string Small2 { get; set; }
        [XmlElement(ElementName = "small4")]
        public string Small4 { get; set; }
        [XmlElement(ElementName = "small5")]
        public string Small5 { get; set; }
        /// <summary>
        /// Num1 to num4 are strings, so numeric-looking text such as 1,5 or 1.5 is kept exactly as
        /// written and is never parsed here.
        /// </summary>
        [XmlElement(ElementName = "num1")]
        public string Num1 { get; set; }
        [XmlElement(ElementName = "num2")]
        public string Num2 { get; set; }
        [XmlElement(ElementName = "num3")]
        public string Num3 { get; set; }
        [XmlElement(ElementName = "num4")]
        public string Num4 { get; set; }
        [XmlElement(ElementName = "char1")]
        public string Char1 { get; set; }
        [XmlElement(ElementName = "char2")]
        public string Char2 { get; set; }
        [XmlElement(ElementName = "char3")]
        public string Char3 { get; set; }
        [XmlElement(ElementName = "char4")]
        public string Char4 { get; set; }
        [XmlElement(ElementName = "char5")]
        public string Char5 { get; set; }
        [XmlElement(ElementName = "kod_akce_vo")]
        public string Kod_akce_vo { get; set; }
        /// <summary>
        /// Akce_od and akce_do, like akce_m_od and akce_m_do below, are typed
        /// XmlEmptyNullable&lt;DateTime&gt; rather than DateTime, so their conversion follows that
        /// type instead of the built-in DateTime handling used for plain date fields.
        /// </summary>
        [XmlElement(ElementName = "akce_od")]
        public XmlEmptyNullable<DateTime> Akce_od { get; set; }
        [XmlElement(ElementName = "akce_do")]
        public XmlEmptyNullable<DateTime> Akce_do { get; set; }
        /// <summary>
        /// Unlike the akce dates, these two prices are non-nullable decimals, so a row that omits
        /// them reads 0 even if its akce dates are set.
        /// </summary>
        [XmlElement(ElementName = "cena_bd_akce")]
        public decimal Cena_bd_akce { get; set; }
        [XmlElement(ElementName = "cena_d_akce")]
        public decimal Cena_d_akce { get; set; }
        [XmlElement(ElementName = "akce_m_od")]
        public XmlEmptyNullable<DateTime> Akce_m_od { get; set; }
        [XmlElement(ElementName = "akce_m_do")]
        public XmlEmptyNullable<DateTime> Akce_m_do { get; set; }
        /// <summary>
        /// The akce_m prices follow the same decimal rules: absent means 0, and a comma separator
        /// or empty element makes deserialization throw.
        /// </summary>
        [XmlElement(ElementName = "cena_bd_akce_m")]
        public decimal Cena_bd_akce_m { get; set; }
        [XmlElement(ElementName = "cena_d_akce_m")]
        public decimal Cena_d_akce_m { get; set; }
        [XmlElement(ElementName = "vyrabi")]
        public string Vyrabi { get; set; }
        [XmlElement(ElementName = "vlastnost")]
        public string Vlastnost { get; set; }
        [XmlElement(ElementName = "baleno_paleta")]
        public string Baleno_paleta { get; set; }
        /// <summary>
        /// Zobrazeni is kept as raw text, so no set of allowed values is enforced when a row is
        /// loaded.
        /// </summary>
        [XmlElement(ElementName = "zobrazeni")]
        public string Zobrazeni { get; set; }
    }
}
