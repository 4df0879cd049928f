using System.Threading.Tasks;

namespace Interfaces.Core.LegacyUninstaller
{
    public interface ILegacyUninstaller
    {
        /// <summary>
        /// Removes every installed product of the legacy software.
        /// </summary>
        Task CleanAll();
    }
}
