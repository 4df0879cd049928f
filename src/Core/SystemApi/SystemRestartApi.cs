using System;
using Interfaces.Core.Cim;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace Core.SystemApi
{
    public class SystemRestartApi : ISystemRestartApi
    {
        public SystemRestartApi(ICimHelper cimHelper, ILogger logger)
        {
        }

        public void Restart() => throw new NotImplementedException("issue 8");
    }
}
