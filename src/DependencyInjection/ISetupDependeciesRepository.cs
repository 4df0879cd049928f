/*
 * Declares the contract for a single holder of the setup's shared services. Each collaborator,
 * from logging and driver handling to view models and the wizard router, is exposed as a get-only
 * property, so consumers read ready-made instances instead of building them. It extends
 * IDisposable, so the owner of the holder disposes it when setup ends.
 */
using Core.Cim;
using Interfaces;
using Interfaces.Core;
using Interfaces.Core.Cim;
using Interfaces.Core.DowngradeGuard;
using Interfaces.Core.Driver;
using Interfaces.Core.DriverInjection;
using Interfaces.Core.EmbeddedResource;
using Interfaces.Core.Hardware;
using Interfaces.Core.Inf;
using Interfaces.Core.LegacyUninstaller;
using Interfaces.Core.Platform;
using Interfaces.Core.RaidSwitch;
using Interfaces.Core.SystemApi;
using Interfaces.Core.Uefi;
using Interfaces.Logging;
using Interfaces.SetupProcedures;
using Interfaces.ViewModels;
using System;
using Core.Config;

namespace SetupRST.DependencyInjection
{
	public interface ISetupDependeciesRepository : IDisposable
	{
		ILogger Logger { get; }

		IEmbeddedResourceExtractor EmbeddedResourceExtractor { get; }

		IDriverInstaller DriverInstaller { get; }
		IHardwareChecker HardwareChecker { get; }
		IDriverInjector DriverInjector { get; }
		IInfRepository InfRepository { get; }
		IDriverRepository DriverRepository { get; }

		IRaidSwitch RaidSwitch { get; }
		IInfChecker InfChecker { get; }

		ILicenseLoader LicenseLoader { get; }
		IMsiApi MsiApi { get; }
		IGlobalAtomApi GlobalAtomApi { get; }
		/// <summary>
		/// Two properties share the ILegacyUninstaller type, so implementations and consumers must
		/// tell them apart by property name rather than by type.
		/// </summary>
		ILegacyUninstaller LegacyRstUninstaller { get; }
		ILegacyUninstaller LegacyOptaneUninstaller { get; }
		ISetupModel SetupModel { get; }
		IFactory<ISetupProcedure, ISetupConfig> SetupProceduresRepository { get; }
		ISystemRestartApi SystemRestartApi { get; }
		IRebootPendingApi RebootPendingApi { get; }
		IMainViewModel MainViewModel { get; }
		IDowngradeGuard DowngradeGuard { get; }

		IPlatformConfiguration PlatformConfiguration { get; }
		ISecureDirectory SetupDataDirectory { get; }
		ISetupConfig SetupConfig { get; }
		IWizardRouter Router { get;  }

		IErrorCodesHandler ErrorCodesHandler { get;  }
	}
}
