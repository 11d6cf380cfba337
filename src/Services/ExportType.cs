/*
 * Export kinds numbered from 1; FixLabel gives each one a Czech display label.
 */
using Develope.Helpers;

namespace GarraRex.Services
{
    public enum ExportType
    {
        [FixLabel("Objednávky")]
        Order = 1,
        [FixLabel("Platby")]
        Payed = 2,
        [FixLabel("Uživatelé")]
        User = 3
    }
}
