using System.Threading.Tasks;
using Interfaces.Core.Inf;

namespace Interfaces.Core.Driver
{
    public interface IDriverInstaller
    {
        /// <summary>
        /// Returns whether a reboot is needed.
        /// </summary>
        Task<bool> InstallDriverAsync(IInfDocument infDocument, bool forceOnDevice);
    }
}
