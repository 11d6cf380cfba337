/*
 * Declares a contract for a price-list record with a regular and a second set of promotion dates
 * and prices, and a change-kind enum with explicit values 1 to 5.
 */
using System;

#nullable enable

namespace GarraRex.Models.Import
{

    /// <summary>
    /// Provede aktualizace v základním ceníku (object Cenik).
    /// </summary>
    public interface ICenik
    {
        int? Poradi_xml { get; set; }
        string Kod_akce_vo { get; set; }
        XmlEmptyNullable<DateTime> Akce_od { get; set; }
        XmlEmptyNullable<DateTime> Akce_do { get; set; }
        decimal Cena_bd_akce { get; set; }
        decimal Cena_d_akce { get; set; }

        XmlEmptyNullable<DateTime> Akce_m_od { get; set; }
        XmlEmptyNullable<DateTime> Akce_m_do { get; set; }
        decimal Cena_bd_akce_m { get; set; }
        decimal Cena_d_akce_m { get; set; }

    }

    /// <summary>
    /// Explicit values start at 1, so default(ZmenaEnum) is 0 and matches no member.
    /// </summary>
    public enum ZmenaEnum
    {
        Insert = 1,
        Update = 2,
        Delete = 3,

        RemoveFromWeb = 4,
        AddToWeb = 5
    }
}
