/*
 * Product detail tab kinds; FixLabel gives each one its Czech caption.
 */
using Develope.Web.Helpers;

namespace GarraRex.Components
{
    public enum TabType
    {

        [FixLabel("Popis produktu")]
        Text,

        [FixLabel("Soubory ke stažení")]
        Files,

        [FixLabel("Videa")]
        Videos,

        [FixLabel("Podrobné parametry")]
        Parameters
    }
}
