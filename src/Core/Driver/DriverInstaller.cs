/*
 * Installs an INF's driver on a worker thread through the native installer and reports whether a
 * reboot is needed. Without forcing, the INF goes once to DiInstallDriver. With forcing, it is
 * pushed onto the devices of each hardware ID in turn, skipping IDs that have no present device
 * and combining the reboot flags with OR. Any other non-zero error throws a SetupException.
 */
using System.Threading.Tasks;
using Interfaces.Core;
using Interfaces.Core.Driver;
using Interfaces.Core.Inf;
using Interfaces.Logging;
using SetupRST.Core;

namespace Core.Driver
{
    public class DriverInstaller : IDriverInstaller
    {
        /// <summary>
        /// UpdateDriverForPlugAndPlayDevices' answer when no present device has the hardware ID.
        /// </summary>
        private const int ERROR_NO_SUCH_DEVINST = unchecked((int)0xE000020B);

        private readonly ILogger _logger;
        private readonly INativeDriverInstaller _nativeDriverInstaller;

        public DriverInstaller(ILogger logger, INativeDriverInstaller nativeDriverInstaller)
        {
            _logger = logger;
            _nativeDriverInstaller = nativeDriverInstaller;
        }

        /// <summary>
        /// With forceOnDevice the INF goes onto the devices of each of its hardware IDs; IDs without
        /// a present device are skipped.
        /// </summary>
        public Task<bool> InstallDriverAsync(IInfDocument infDocument, bool forceOnDevice)
        {
            return Task.Run(() =>
            {
                bool needReboot;
                if (!forceOnDevice)
                {
                    ThrowOnError(infDocument, _nativeDriverInstaller.DiInstallDriver(infDocument.Path, out needReboot));
                    return needReboot;
                }

                var anyNeedReboot = false;
                foreach (var hardwareId in infDocument.HardwareIds)
                {
                    var error = _nativeDriverInstaller.UpdateDriverForPlugAndPlayDevices(hardwareId, infDocument.Path, out needReboot);
                    if (error == ERROR_NO_SUCH_DEVINST)
                    {
                        _logger.Info($"No present device with {hardwareId}.");
                        continue;
                    }
                    ThrowOnError(infDocument, error);
                    anyNeedReboot |= needReboot;
                }
                // False when no hardware ID had a present device, which includes an INF with no
                // hardware IDs. IDs updated before a failing one stay updated.
                return anyNeedReboot;
            });
        }

        private static void ThrowOnError(IInfDocument infDocument, int error)
        {
            if (error != 0)
            {
                // X8 prints the code as eight hex digits of its two's-complement form, so
                // ERROR_NO_SUCH_DEVINST would read 0xE000020B.
                throw new SetupException(InternalErrorCode.DriverInstaller_DriverInstallFailed,
                    $"Installing {infDocument.Name} failed with error 0x{error:X8}.");
            }
        }
    }
}
