/*
 * Immutable outcome of a setup step: success, whether a reboot is needed, and any error codes. A
 * constructor call with no codes leaves Errors as an empty array.
 */
using System.Collections.Generic;
using Interfaces.Core;
using Interfaces.SetupProcedures;

namespace SetupRST.SetupProcedures
{
    public class SetupResult : ISetupResult
    {
        public SetupResult(bool isSuccessful, bool needReboot, params InternalErrorCode[] errors)
        {
            IsSuccessful = isSuccessful;
            NeedReboot = needReboot;
            Errors = errors;
        }

        public bool IsSuccessful { get; }
        public bool NeedReboot { get; }
        public IEnumerable<InternalErrorCode> Errors { get; }
    }
}
