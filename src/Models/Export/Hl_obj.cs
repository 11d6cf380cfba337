/*
 * XML root "hl_obj" that holds a list of Hl_obj_row entries, each written as an "hl_obj_row"
 * element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarraRex.Models.Export
{
    [XmlRoot(ElementName ="hl_obj")]
    public class Hl_obj
    {
        [XmlElement(IsNullable = true, ElementName = "hl_obj_row")]
        public System.Collections.Generic.List<Hl_obj_row> Hl_obj_row { get; set; }
    }
}
