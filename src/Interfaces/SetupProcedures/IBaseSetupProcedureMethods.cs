/*
 * Each Try* step reports its outcome as an ISetupResult instead of throwing, so a procedure can
 * gather the errors and reboot flags and decide whether to go on; SetInstalledVersionRegistry
 * returns no result.
 */
using System;
using System.Threading.Tasks;
using Interfaces.Core.Inf;

namespace Interfaces.SetupProcedures
{
    /// <summary>
    /// Steps shared by the setup procedures. The Try* methods never throw.
    /// </summary>
    public interface IBaseSetupProcedureMethods
    {
        /// <summary>
        /// The caller chooses forceOnDevice and checkDeviceExist; the AHCI procedure passes true
        /// for both and stops when the returned result is not successful.
        /// </summary>
        Task<ISetupResult> TryInstallDriver(IInfDocument infDocument, IProgress<int> progress, bool forceOnDevice, bool checkDeviceExist);
        Task<ISetupResult> TryInjectDriver(IInfDocument infDocument, IProgress<int> injectionProgress);
        Task<ISetupResult> TrySetSystemOnBatteryRegistry(IInfDocument infDocument);
        Task<ISetupResult> TrySetMupComponentRegistry();
        Task<ISetupResult> TryInstallPinningComponent(IInfDocument pinningComponentInfDocument, IProgress<int> progress);
        Task<ISetupResult> TryInstallHsaExtension(IInfDocument hsaExtensionInfDoc, IProgress<int> progress);
        Task<ISetupResult> TryInstallHsaComponent(IInfDocument hsaComponentInfDoc, IProgress<int> progress);
        Task SetInstalledVersionRegistry();
    }
}
