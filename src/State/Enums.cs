namespace MimeTec.Applications.VPad
{
    /// <summary>
    /// The languages of the resource dictionaries; the order is the index LanguageManager uses.
    /// </summary>
    public enum Languages
    {
        English,
        French,
        German,
        Italian,
        Japanese,
        Portuguese,
        Spanish
    }

    /// <summary>
    /// The states of the Logger.
    /// </summary>
    public enum LogStates
    {
        Running,
        Paused,
        Stopped
    }

    /// <summary>
    /// The tiers ExceptionManager sorts exceptions into, from the most severe.
    /// </summary>
    public enum ExceptionTierEnum
    {
        Critical,
        Error,
        Caution,
        Information
    }
}
