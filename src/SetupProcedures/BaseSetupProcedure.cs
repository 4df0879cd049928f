using System;
using System.Threading.Tasks;
using Interfaces.Core.Inf;
using Interfaces.Core.LegacyUninstaller;
using Interfaces.Logging;
using Interfaces.SetupProcedures;

namespace SetupRST.SetupProcedures
{
    public abstract class BaseSetupProcedure : IBaseSetupProcedure
    {
        protected readonly ILogger _logger;
        protected readonly IInfRepository _infRepository;
        protected readonly IBaseSetupProcedureMethods _baseMethods;

        protected BaseSetupProcedure(ILogger logger, IInfRepository infRepository,
            ILegacyUninstaller legacyRstUninstaller, ILegacyUninstaller legacyOptaneUninstaller,
            IBaseSetupProcedureMethods baseMethods)
        {
            _logger = logger;
            _infRepository = infRepository;
            _baseMethods = baseMethods;
        }

        public bool WillInstallHsa { get; set; }
        public bool WillInstallPinning { get; set; }

        public Task<ISetupResult> RunSetup(IProgress<int> progress) => throw new NotImplementedException("issue 5");

        protected abstract Task<ISetupResult> RunSetupCore(ICumulatedProgress progress);
    }
}
