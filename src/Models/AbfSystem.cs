/*
 * Two named systems whose members keep the implicit values 0 and 1.
 */
using Develope.Helpers;

namespace GarraRex.Models
{
    public enum AbfSystem
    {
        Hacker,
        Vlackovna
    }
}
