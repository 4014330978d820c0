/*
 * Enumerates ten categories of map objects, from heroes and towers to chests and power-ups,
 * numbered 0 to 9.
 */
namespace Assets._AI
{
    public enum BotCache
    {
        Heroes,
        Towers,
        Commander,
        Fountain,
        ConquestPoints,
        IntelVendors,
        LaneWayPoints,
        Chests,
        Vendors,
        PowerUps
    }
}
