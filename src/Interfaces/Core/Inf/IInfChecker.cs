using System.Threading.Tasks;

namespace Interfaces.Core.Inf
{
    public interface IInfChecker
    {
        /// <summary>
        /// True when a present device matches one of the INF's hardware IDs.
        /// </summary>
        Task<bool> CanBeInstalledAsync(IInfDocument infDocument);
    }
}
