using System;
using Interfaces;
using Interfaces.Core.LegacyUninstaller;
using Interfaces.Core.Platform;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;
using Interfaces.SetupProcedures;
using Interfaces.ViewModels;

namespace ViewModels
{
    public class SetupStepViewModelsFactory : ISetupStepViewModelsFactory
    {
        public SetupStepViewModelsFactory(Lazy<ISetupModel> setupModel, Lazy<ILicenseLoader> licenseLoader,
            Lazy<ISystemRestartApi> systemRestartApi, Lazy<IPlatformConfiguration> platformConfiguration,
            Lazy<ILegacyUninstaller> legacyOptaneUninstaller, Lazy<ILegacyUninstaller> legacyRstUninstaller,
            ILogger logger, Version kitVersion, Lazy<IErrorCodesHandler> errorCodesHandler)
        {
        }
    }
}
