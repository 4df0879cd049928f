/*
 * Runs setup from a config, checks the minimal version condition, and raises ProgressChanged with
 * progress numbers.
 */
using System;
using System.Threading.Tasks;

namespace Interfaces.SetupProcedures
{
    public interface ISetupModel
    {
        event EventHandler<int> ProgressChanged;

        Task<bool> IsMinimalVersionConditionMet(ISetupConfig config);

        Task<ISetupResult> RunSetup(ISetupConfig config);
    }
}
