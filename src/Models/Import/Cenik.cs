/*
 * Maps a cenik XML root to its repeated cenik_row records for XmlSerializer.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    [XmlRoot(ElementName = "cenik")]
    public class Cenik
    {
        [XmlElement(ElementName = "cenik_row")]
        public List<Cenik_row> Cenik_row { get; set; }
    }
}
