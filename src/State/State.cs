/*
 * Declares three enums listing the options for key minimum, log clearing and security level
 * settings.
 */
namespace MimeTec.Applications.VPad.State
{
    public enum KeyMinimumConditions
    {
        Percent,
        Size
    }

    public enum LogClearConditions
    {
        Days,
        Session,
        Size
    }

    public enum SecurityLevels
    {
        Low,
        Medium,
        High
    }
}
