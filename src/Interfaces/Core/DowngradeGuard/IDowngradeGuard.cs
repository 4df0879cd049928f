using System;
using System.Threading.Tasks;

namespace Interfaces.Core.DowngradeGuard
{
    public interface IDowngradeGuard
    {
        /// <summary>
        /// False when a newer version than the given one is installed.
        /// </summary>
        Task<bool> IsAllowedAsync(Version version);

        /// <summary>
        /// Records the kit's version, so that older kits refuse later.
        /// </summary>
        Task InstallAsync();
    }
}
