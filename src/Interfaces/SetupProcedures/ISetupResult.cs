/*
 * A step's outcome: whether it succeeded, whether a reboot is needed, and the error codes
 * gathered.
 */
using System.Collections.Generic;
using Interfaces.Core;

namespace Interfaces.SetupProcedures
{
    public interface ISetupResult
    {
        bool IsSuccessful { get; }
        bool NeedReboot { get; }
        IEnumerable<InternalErrorCode> Errors { get; }
    }
}
