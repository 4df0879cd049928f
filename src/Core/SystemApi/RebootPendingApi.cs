using System;
using Interfaces.Core;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace Core.SystemApi
{
    public class RebootPendingApi : IRebootPendingApi
    {
        public RebootPendingApi(ILogger logger, IGlobalAtomApi globalAtomApi)
        {
        }

        public bool IsRebootPending
        {
            get => throw new NotImplementedException("issue 6");
            set => throw new NotImplementedException("issue 6");
        }
    }
}
