using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace Core.SystemApi
{
    public class GlobalAtomApi : IGlobalAtomApi
    {
        public GlobalAtomApi(ILogger logger)
        {
        }
    }
}
