/*
 * Combines two downgrade guards into one that refuses when either refuses, and installs both.
 */
using System;
using System.Threading.Tasks;
using Interfaces.Core.DowngradeGuard;

namespace Core.DowngradeGuard
{
    /// <summary>
    /// Allows only when both guards allow, and installs both.
    /// </summary>
    public class DowngradeGuardAggregate : IDowngradeGuard
    {
        private readonly IDowngradeGuard _msiDowngradeGuard;
        private readonly IDowngradeGuard _regDowngradeGuard;

        public DowngradeGuardAggregate(IDowngradeGuard msiDowngradeGuard, IDowngradeGuard regDowngradeGuard)
        {
            _msiDowngradeGuard = msiDowngradeGuard;
            _regDowngradeGuard = regDowngradeGuard;
        }

        /// <summary>
        /// &amp;&amp; short-circuits, so the registry guard is not asked when the MSI guard already
        /// refuses.
        /// </summary>
        public async Task<bool> IsAllowedAsync(Version version)
            => await _msiDowngradeGuard.IsAllowedAsync(version) && await _regDowngradeGuard.IsAllowedAsync(version);

        public async Task InstallAsync()
        {
            // The registry guard installs only after the MSI guard's task completes, and not at
            // all if that task throws.
            await _msiDowngradeGuard.InstallAsync();
            await _regDowngradeGuard.InstallAsync();
        }
    }
}
