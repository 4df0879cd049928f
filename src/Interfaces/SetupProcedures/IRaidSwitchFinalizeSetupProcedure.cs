/*
 * A procedure that takes the safe-mode return code and temp folder of a RAID switch.
 */
using Interfaces.Core;
using Interfaces.Core.SystemApi;

namespace Interfaces.SetupProcedures
{
    public interface IRaidSwitchFinalizeSetupProcedure : ISetupProcedure
    {
        WindowsError SafeModeReturnCode { get; set; }
        ISecureDirectory SafeModeTmpDirectory { get; set; }
    }
}
