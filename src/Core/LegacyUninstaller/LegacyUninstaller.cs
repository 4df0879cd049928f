using System;
using System.Threading.Tasks;
using Interfaces.Core.LegacyUninstaller;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace Core.LegacyUninstaller
{
    public class LegacyUninstaller : ILegacyUninstaller
    {
        public LegacyUninstaller(ILogger logger, IMsiApi msiApi, IGlobalAtomApi globalAtomApi,
            string firstUpgradeCode, string secondUpgradeCode, string label)
        {
        }

        public Task CleanAll() => throw new NotImplementedException("issue 6");
    }
}
