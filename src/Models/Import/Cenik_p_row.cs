/*
 * Describes one cenik_p_row element for System.Xml.Serialization. Each property is bound by its
 * ElementName, so XML matching follows the attribute string rather than the C# property name. The
 * int and decimal members are parsed with invariant XML rules: a missing element leaves 0, while
 * an empty or malformed one makes deserialization throw. String members read a missing element as
 * null and an empty one as an empty string. The class also inherits poradi_xml from
 * ImportModelBase and implements ICenik, so renaming members may break that interface.
 */
using System;
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    /// <summary>
    /// Applies only when a row is serialized or read as its own root; inside Cenik_p, the list's
    /// XmlElement name governs instead.
    /// </summary>
    [XmlRoot(ElementName = "cenik_p_row")]
    public class Cenik_p_row : ImportModelBase, ICenik
    {
        /// <summary>
        /// Non-nullable int: an empty zmena element, or text such as 1.0, fails to parse, and an
        /// absent element yields 0, which cannot be told apart from an explicit 0.
        /// </summary>
        [XmlElement(ElementName = "zmena")]
        public int Zmena { get; set; }
        /// <summary>
        /// Kept as a string, so leading zeros and non-numeric codes survive unchanged; for example,
        /// 00123 stays 00123 rather than becoming 123.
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
        /// The only nullable decimal in this class: a missing obs_obalu leaves null, whereas the
        /// plain decimal members below fall back to 0.
        /// </summary>
        [XmlElement(ElementName = "obs_obalu")]
        public decimal? Obs_obalu { get; set; }
        [XmlElement(ElementName = "nazev_mj")]
        public string Nazev_mj { get; set; }
        [XmlElement(ElementName = "artikl_vyrobce")]
        public string Artikl_vyrobce { get; set; }
        /// <summary>
        /// Decimals follow XmlConvert format with a point separator, so 12.50 reads as 12.50 but
        /// 12,50 fails whatever the machine's culture. Cena_bd1 to Cena_bd5 and Cena_d1 to Cena_d5
        /// all follow this rule and default to 0 when missing.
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
        /// <summary>
        /// Sazba is a plain decimal as well, so an absent element cannot be distinguished from a
        /// zero value.
        /// </summary>
        [XmlElement(ElementName = "sazba")]
        public decimal Sazba { get; set; }
        [XmlElement(ElementName = "skupina")]
        public string Skupina { get; set; }
        [XmlElement(ElementName = "soubor1")]
        public string Soubor1 { get; set; }
        [XmlElement(ElementName = "soubor2")]
        public string Soubor2 { get; set; }
        /// <summary>
        /// Cena_bd6 to Cena_d9 are declared after soubor2, so serialization writes them there
        /// rather than next to Cena_bd5; when reading, XmlSerializer matches these elements by
        /// name.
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
        /// A non-nullable int like zmena: an empty id_dostupnost fails to parse, and a missing one
        /// reads as 0.
        /// </summary>
        [XmlElement(ElementName = "id_dostupnost")]
        public int Id_dostupnost { get; set; }
        [XmlElement(ElementName = "dodaci_lhuta")]
        public string Dodaci_lhuta { get; set; }
        [XmlElement(ElementName = "velikost")]
        public string Velikost { get; set; }
        [XmlElement(ElementName = "rozmery")]
        public string Rozmery { get; set; }
        /// <summary>
        /// Netto, objem and min_odber are held as strings, so any text, including an empty element,
        /// is accepted and no numeric check happens during import.
        /// </summary>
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
        /// <summary>
        /// skup1 to skup8 are independent string members, and each reads null when its element is
        /// missing, so code reading them must allow null in any of the eight.
        /// </summary>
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
        [XmlElement(ElementName = "poradi")]
        public string Poradi { get; set; }
        [XmlElement(ElementName = "obal")]
        public string Obal { get; set; }
        /// <summary>
        /// Small1 is an int, while Small2, Small4 and Small5 are strings, so only small1 must
        /// contain a valid integer; no small3 element is mapped, so one would not bind to any
        /// member.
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
        /// num1 to num4 are strings, so their text is not parsed as a number during
        /// deserialization.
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
        /// Read as XmlEmptyNullable&lt;DateTime&gt; rather than DateTime, so akce_od, akce_do,
        /// akce_m_od and akce_m_do take their handling of element content from that wrapper type.
        /// </summary>
        [XmlElement(ElementName = "akce_od")]
        public XmlEmptyNullable<DateTime> Akce_od { get; set; }
        [XmlElement(ElementName = "akce_do")]
        public XmlEmptyNullable<DateTime> Akce_do { get; set; }
        /// <summary>
        /// Nothing in this class links these two decimals to the date members above; each binds on
        /// its own and reads 0 when absent.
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
        /// The same rule applies to this pair: missing elements give 0, and a malformed number
        /// fails the whole Deserialize call.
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
        /// This is the last declared member, so it is written last when a row is serialized; as a
        /// string, a null value is omitted from the output rather than written empty.
        /// </summary>
        [XmlElement(ElementName = "zobrazeni")]
        public string Zobrazeni { get; set; }
    }
}
