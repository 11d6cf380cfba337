/*
 * Maps the hl_obj root, which inherits poradi_xml; an hl_obj_row child marked xsi:nil becomes a
 * null entry in the list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
    [XmlRoot(ElementName = "hl_obj")]
    public class Hl_obj_import : ImportModelBase
    {
        [XmlElement(IsNullable = true, ElementName = "hl_obj_row")]
        public List<Hl_obj_row_import> Hl_obj_row { get; set; }
    }
}
