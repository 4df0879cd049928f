using System;
using System.Threading.Tasks;

namespace Interfaces.SetupProcedures
{
    public interface ISetupProcedure
    {
        /// <summary>
        /// Reports progress in percent.
        /// </summary>
        Task<ISetupResult> RunSetup(IProgress<int> progress);
    }
}
