using Develope.Helpers;

namespace GarraRex.Services
{
    /// <summary>
    /// <remarks>
    /// Konstanty musi být unikátní i se stejným 'name' (protože jsou mapované na 
    /// stejnou položku v db).
    /// </remarks>
    /// </summary>
    public enum Deliveries
    {
        /// <summary>
        /// Values map to database delivery items, so each must stay unique and unchanged.
        /// </summary>
        Osobni_odber = 1,
        Ceska_posta = 2,
        Ceska_posta_nadrozmer = 3,
        PPL = 4,
        Ceska_posta_na_postu = 5,
        Ceska_posta_na_postu_nadrozmer = 6,
        Mimo_EU = 7
    }

    /// <summary>
    /// NotSelected = 0 is the default for an unset location.
    /// </summary>
    public enum DeliveryLocationType
    {
        NotSelected=0,
        Czech = 1,
        EU = 2,
        OutsideEU  = 3
    }
}
