/*
 * Declares an internal callback signature that takes a percent value as a long.
 */
namespace MimeTec.Applications.VPad.Utilities
{
    internal delegate void EntCounterDelegate(long percent);
}
