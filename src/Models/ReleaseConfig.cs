/*
 * Holds the current system in a static field shared by every caller in the process.
 */
namespace GarraRex.Models;

public class ReleaseConfig
{
    public static AbfSystem? CurrentSystem;

}
