/*
 * Holds a flag, read and set, for whether a reboot is pending.
 */
namespace Interfaces.Core
{
    public interface IRebootPendingApi
    {
        bool IsRebootPending { get; set; }
    }
}
