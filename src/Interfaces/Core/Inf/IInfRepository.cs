using Interfaces.Core.Driver;

namespace Interfaces.Core.Inf
{
    public interface IInfRepository
    {
        IInfDocument RaidInfDocument { get; }
        IInfDocument AhciInfDocument { get; }
        IInfDocument VmdInfDocument { get; }
        IInfDocument HsaComponentInfDocument { get; }
        IInfDocument HsaExtensionInfDocument { get; }
        IInfDocument PinningComponentInfDocument { get; }

        /// <summary>
        /// Finds the INF documents in the bundles that the driver repository has loaded.
        /// </summary>
        void Load(IDriverRepository driverRepository);
    }
}
