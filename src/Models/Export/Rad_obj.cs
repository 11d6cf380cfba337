/*
 * XML root "rad_obj" that holds a list of Rad_obj_row entries, each written as a "rad_obj_row"
 * element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarraRex.Models.Export
{
    [XmlRoot(ElementName ="rad_obj")]
    public class Rad_obj
    {
        [XmlElement(IsNullable = true, ElementName = "rad_obj_row")]
        public System.Collections.Generic.List<Rad_obj_row> Rad_obj_row { get; set; }
    }
}
