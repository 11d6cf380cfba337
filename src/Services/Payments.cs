using Develope.Helpers;

namespace GarraRex.Services
{
    /// <summary>
    /// Values must match the payment IDs in the database; OrderConversion compares Kartou with
    /// order.PaymentId.
    /// </summary>
    public enum Payments
    {
        /// <summary>
        /// Hodnoty musí odpovídat databázi (id v položkách ceníku)
        /// </summary>
        
        Hotove = 1,

        Dobirkou = 2,

        Prevodem = 3,

        Kartou = 4
    }
}
