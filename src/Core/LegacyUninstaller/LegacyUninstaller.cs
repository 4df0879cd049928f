/*
 * CleanAll runs on a thread-pool task. It takes the two upgrade codes in the order given, asks
 * Windows Installer for the installed products related to each, and removes them one at a time.
 * When a removal reports that a reboot is required, it adds the shared reboot-pending global atom,
 * which RebootPendingApi reads back as a pending reboot. An exception from enumeration or removal
 * stops the loop and faults the returned task.
 */
using System.Threading.Tasks;
using Core.SystemApi;
using Interfaces.Core.LegacyUninstaller;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace Core.LegacyUninstaller
{
    /// <summary>
    /// Removes the installed products of two upgrade codes; a removal that needs a reboot leaves
    /// the reboot-pending atom.
    /// </summary>
    public class LegacyUninstaller : ILegacyUninstaller
    {
        private readonly ILogger _logger;
        private readonly IMsiApi _msiApi;
        private readonly IGlobalAtomApi _globalAtomApi;
        private readonly string[] _upgradeCodes;
        /// <summary>
        /// Used only in the log message for each removal.
        /// </summary>
        private readonly string _label;

        public LegacyUninstaller(ILogger logger, IMsiApi msiApi, IGlobalAtomApi globalAtomApi,
            string firstUpgradeCode, string secondUpgradeCode, string label)
        {
            _logger = logger;
            _msiApi = msiApi;
            _globalAtomApi = globalAtomApi;
            _upgradeCodes = new[] { firstUpgradeCode, secondUpgradeCode };
            _label = label;
        }

        public Task CleanAll() => Task.Run(() =>
        {
            foreach (var upgradeCode in _upgradeCodes)
            {
                foreach (var product in _msiApi.GetRelatedProducts(upgradeCode))
                {
                    _logger.Info($"Removing legacy {_label} product {product}");
                    if (_msiApi.RemoveProduct(product))
                    {
                        // Called once for every product whose removal needs a reboot, without
                        // checking whether the atom is already there.
                        _globalAtomApi.Add(RebootPendingApi.AtomName);
                    }
                }
            }
        });
    }
}
