/*
 * The units in which a cache lifetime is given. DataCache converts a lifetime in any of them into
 * milliseconds, the unit of its timestamps.
 */
namespace AlreNor.Services.DevTools.Cache
{
    public enum TIME_UNIT
    {
        Milliseconds,
        Seconds,
        Minutes,
        Hours
    }
}
