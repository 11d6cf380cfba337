/*
 * Site banner that adds a Text field and uses a fixed Priority of 100.
 */
using Develope.Contents;

#nullable disable

namespace GarraRex.Models.Contents
{
    public class Banner : Develope.WebModules.Models.Banner
    {
        public override int Priority => 100;
        public string Text { get; set; }
    }
}
