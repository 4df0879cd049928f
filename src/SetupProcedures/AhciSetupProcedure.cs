using System;
using System.Threading.Tasks;
using Interfaces.Core.DowngradeGuard;
using Interfaces.Core.Inf;
using Interfaces.Core.LegacyUninstaller;
using Interfaces.Logging;
using Interfaces.SetupProcedures;

namespace SetupRST.SetupProcedures
{
    public class AhciSetupProcedure : BaseSetupProcedure
    {
        public AhciSetupProcedure(ILogger logger, IInfRepository infRepository,
            ILegacyUninstaller legacyRstUninstaller, ILegacyUninstaller legacyOptaneUninstaller,
            IBaseSetupProcedureMethods baseMethods, IDowngradeGuard downgradeGuard)
            : base(logger, infRepository, legacyRstUninstaller, legacyOptaneUninstaller, baseMethods)
        {
        }

        protected override Task<ISetupResult> RunSetupCore(ICumulatedProgress progress) => throw new NotImplementedException("issue 5");
    }
}
