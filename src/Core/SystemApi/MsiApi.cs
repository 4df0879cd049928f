using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace Core.SystemApi
{
    public class MsiApi : IMsiApi
    {
        public MsiApi(ILogger logger, IFileSystem fileSystem)
        {
        }
    }
}
