/*
 * Stock availability states; XmlEnum sets the text each member is written as, or read from, in XML
 * instead of its name.
 */
using Develope.Helpers;
using System.Xml.Serialization;

namespace GarraRex.Models
{
    public enum AvailabilityEnum
    {
        [XmlEnum("ihned")]
        Instock,

        [XmlEnum("na objednavku")]
        PreOrder,

        [XmlEnum("skladem do par dni")]
        InPreparation,

        [XmlEnum("neni skladem")]
        SoldOut,

        [XmlEnum("nelze objednat")]
        OutOfStore,
        [XmlEnum("skladem na dotaz")]
        UponRequest
    }
}
