using System.Threading.Tasks;

namespace Interfaces.Core.Driver
{
    public interface IDriverRepository
    {
        IDriverBundle VmdDriver { get; }

        /// <summary>
        /// Holds both the AHCI and the RAID INF.
        /// </summary>
        IDriverBundle LegacyDriver { get; }
        IDriverBundle HsaComponent { get; }
        IDriverBundle HsaExtension { get; }
        IDriverBundle PinningComponent { get; }

        /// <summary>
        /// Extracts every bundle into the setup data directory.
        /// </summary>
        void LoadBundles(ISecureDirectory dataDirectory);

        /// <summary>
        /// Extracts one bundle into a folder named after it under the given directory.
        /// </summary>
        Task ExtractDriverPackageAsync(IDriverBundle bundle, ISecureDirectory directory);
    }
}
