using System.Threading.Tasks;

namespace Interfaces
{
    public interface ILicenseLoader
    {
        /// <summary>
        /// Null until LoadLicenseAsync has run.
        /// </summary>
        string LicenseText { get; }

        Task LoadLicenseAsync();
    }
}
