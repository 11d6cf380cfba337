/*
 * Puts one Hl_obj_row and a Rad_obj_row list under "order_export". These have no XmlElement
 * attribute, so their tags come from the property names.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarraRex.Models.Export
{
    [XmlRoot(ElementName ="order_export")]
    public class OrderExport
    {
        public Hl_obj_row Hl_Obj_Row { get; set; }
        public List<Rad_obj_row> Rad_obj_row { get; set; }
    }
}
