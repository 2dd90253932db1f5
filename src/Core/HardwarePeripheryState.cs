/*
 * Lists the two connection states that StateChanged events carry.
 */
namespace Melbeto.Communication.Core
{
    public enum HardwarePeripheryState
    {
        Closed,
        Opened
    }
}
