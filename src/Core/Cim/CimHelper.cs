using Interfaces.Core.Cim;
using Interfaces.Logging;

namespace Core.Cim
{
    public class CimHelper : ICimHelper
    {
        public CimHelper(ILogger logger)
        {
        }
    }
}
