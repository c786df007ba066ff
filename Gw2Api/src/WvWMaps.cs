namespace Gw2Api
{
    /// <summary>
    /// The four WvW maps. Center, RedHome, BlueHome and GreenHome are the names that
    /// match_details.json gives the same maps, so either name parses to the same value.
    /// </summary>
    public enum WvWMaps
    {
        MAP_ETERNAL_BATTLEGROUNDS,
        MAP_RED,
        MAP_BLUE,
        MAP_GREEN,
        Center = MAP_ETERNAL_BATTLEGROUNDS,
        RedHome = MAP_RED,
        BlueHome = MAP_BLUE,
        GreenHome = MAP_GREEN
    }

    /// <summary>
    /// The owners an objective can have, named as match_details.json names them.
    /// </summary>
    public enum WvWFactions
    {
        Red,
        Blue,
        Green,
        Neutral
    }
}
