/*
 * Restarts the system through a single call that takes no arguments.
 */
namespace Interfaces.Core.SystemApi
{
    public interface ISystemRestartApi
    {
        void Restart();
    }
}
