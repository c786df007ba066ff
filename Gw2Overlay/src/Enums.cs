namespace Gw2Overlay
{
    public enum AudioNotification
    {
        None,
        Voice
    }

    /// <summary>
    /// How a borderland objective is spoken: by name, by its direction and type ("North-East
    /// Tower"), or by direction except keeps, which keep the last word of their name.
    /// </summary>
    public enum NamingConvention
    {
        Names,
        Cardinal,
        CardinalExceptKeeps
    }

    /// <summary>
    /// Whether a capturing world is spoken by its name or by its colour.
    /// </summary>
    public enum SpokenWorldNames
    {
        Names,
        Colors
    }

    /// <summary>
    /// Whether the map is spoken after the objective: Auto speaks it while more than one window
    /// is open.
    /// </summary>
    public enum SpeakMapNames
    {
        Auto,
        On,
        Off
    }

    /// <summary>
    /// The Size menu's sizes: each value is the window's width and height.
    /// </summary>
    public enum GraphWindowSizes
    {
        Small = 200,
        Medium = 300,
        Large = 400,
        XLarge = 500,
        XXLarge = 600
    }
}
