/*
 * Builds the setup's object graph by hand. The constructor only records a factory for each service
 * in a Lazy field, and each public property returns that field's Value, so a service and the
 * services it depends on are created the first time something reads it. Because many factories
 * read other properties, one first read can create a whole chain of services. Each service built
 * this way is a single shared instance for the life of the repository. Dispose releases only the
 * setup data directory.
 */
using Core;
using Core.Cim;
using Core.Config;
using Core.DowngradeGuard;
using Core.Driver;
using Core.DriverInjection;
using Core.EmbeddedResources;
using Core.Hardware;
using Core.Inf;
using Core.LegacyUninstaller;
using Core.Platform;
using Core.RaidSwitch;
using Core.SystemApi;
using Core.Uefi;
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
using SetupRST.SetupProcedures;
using System;
using ViewModels;
using SetupRST.Tools;

namespace SetupRST.DependencyInjection
{
	public class SetupDependenciesRepository : ISetupDependeciesRepository
	{
		#region Members

		public ILogger Logger { get; }

		private ISecureDirectory _setupDataDirectory;
		/// <summary>
		/// Unlike the other services this is not a Lazy field: the getter creates a SecureDirectory
		/// on the first read, stores it, and returns the stored instance afterwards.
		/// </summary>
		public ISecureDirectory SetupDataDirectory => ObjectExtensions.IsNull(_setupDataDirectory) ?
			_setupDataDirectory = new SecureDirectory(FileSystem) : _setupDataDirectory;

		/// <summary>
		/// Each call yields a new SecureDirectory, separate from SetupDataDirectory. It is handed
		/// to the MSI downgrade guard and the RAID switch procedure, which can then create
		/// directories of their own.
		/// </summary>
		private Func<ISecureDirectory> _secureDirectoryCreator;

		public IFileSystem FileSystem { get; }

		/// <summary>
		/// A Lazy built from only a factory uses the thread-safe ExecutionAndPublication mode, so
		/// each factory below runs at most once even if two threads read the property at the same
		/// time.
		/// </summary>
		private Lazy<IEmbeddedResourceExtractor> _embeddedResourceExtractor;
		public IEmbeddedResourceExtractor EmbeddedResourceExtractor => _embeddedResourceExtractor.Value;

		/// <summary>
		/// One CimHelper instance is shared by the hardware checker, the driver injector and the
		/// system restart API. It has no public property.
		/// </summary>
		private Lazy<ICimHelper> _cimHelper;

		private Lazy<IHardwareChecker> _hardwareChecker;
		public IHardwareChecker HardwareChecker => _hardwareChecker.Value;

		private Lazy<IDriverInstaller> _driverInstaller;
		public IDriverInstaller DriverInstaller => _driverInstaller.Value;

		private Lazy<IDriverInjector> _driverInjector;
		public IDriverInjector DriverInjector => _driverInjector.Value;

		private Lazy<ISystemRestartApi> _systemRestartApi;

		private Lazy<IInfChecker> _infChecker;
		public IInfChecker InfChecker => _infChecker.Value;

		private Lazy<IInfRepository> _infRepository;
		public IInfRepository InfRepository => _infRepository.Value;

		private Lazy<IInfParser> _infParser;

		private Lazy<IUefiManager> _uefiManager;

		private Lazy<ILicenseLoader> _licenseLoader;
		public ILicenseLoader LicenseLoader => _licenseLoader.Value;

		private Lazy<IDriverRepository> _driverRepository;
		public IDriverRepository DriverRepository => _driverRepository.Value;

		private Lazy<IRaidSwitch> _raidSwitch;
		public IRaidSwitch RaidSwitch => _raidSwitch.Value;

		private Lazy<IPlatformConfiguration> _platformConfiguration;

		private Lazy<IMsiApi> _msiApi;
		public IMsiApi MsiApi => _msiApi.Value;

		private Lazy<IGlobalAtomApi> _globalAtomApi;
		public IGlobalAtomApi GlobalAtomApi => _globalAtomApi.Value;

		private Lazy<ILegacyUninstaller> _legacyRstUninstaller;
		public ILegacyUninstaller LegacyRstUninstaller => _legacyRstUninstaller.Value;

		private Lazy<ILegacyUninstaller> _legacyOptaneUninstaller;
		public ILegacyUninstaller LegacyOptaneUninstaller => _legacyOptaneUninstaller.Value;

		private Lazy<ISetupModel> _setupModel;
		public ISetupModel SetupModel => _setupModel.Value;

		private Lazy<IFactory<ISetupProcedure, ISetupConfig>> _setupProceduresRepository;
		public IFactory<ISetupProcedure, ISetupConfig> SetupProceduresRepository => _setupProceduresRepository.Value;

		private Lazy<ISetupStepViewModelsFactory> _stepsFactory;

		private Lazy<IRebootPendingApi> _rebootPendingApi;

		private Lazy<IDowngradeGuard> _downgradeGuard;

		private Lazy<IMainViewModel> _mainViewModel;

		private Lazy<INativeDriverInstaller> _nativeDriverInstaller;

		private Lazy<ISetupConfig> _setupConfig;
		public ISetupConfig SetupConfig => _setupConfig.Value;

		private Lazy<IWizardRouter> _wizardRouter;

		#region Inject testability

		public ISystemRestartApi SystemRestartApi => _systemRestartApi.Value;
		public IRebootPendingApi RebootPendingApi => _rebootPendingApi.Value;
		public IMainViewModel MainViewModel => _mainViewModel.Value;
		public IDowngradeGuard DowngradeGuard => _downgradeGuard.Value;
		public IPlatformConfiguration PlatformConfiguration => _platformConfiguration.Value;
		public IWizardRouter Router => _wizardRouter.Value;
		#endregion //Inject testability

		private Lazy<IBaseSetupProcedureMethods> _baseSetupProcedureMethods;
		private Lazy<IRegistryApi> _regApi;

		private Lazy<IErrorCodesHandler> _errorCodesHandler;
		public IErrorCodesHandler ErrorCodesHandler => _errorCodesHandler.Value;
		#endregion //Members

		#region Constructors

		/// <summary>
		/// Assigns every field but builds no service. The order of the assignments does not matter,
		/// because no factory runs until a property is read after construction. config and
		/// closeAction are captured and used only when the setup config and the main view model are
		/// first built.
		/// </summary>
		public SetupDependenciesRepository(ILogger logger, IFileSystem fileSystem, Config config, Action<WindowsError> closeAction)
		{
			Logger = logger;
			FileSystem = fileSystem;

			_secureDirectoryCreator = () => { return new SecureDirectory(FileSystem); };

			_embeddedResourceExtractor = new Lazy<IEmbeddedResourceExtractor>(
				() => { return new EmbeddedResourceExtractor(Logger); });

			_cimHelper = new Lazy<ICimHelper>(() =>
			{
				return new CimHelper(Logger);
			});

			_nativeDriverInstaller = new Lazy<INativeDriverInstaller>(() => { return new NewdevLibWrapper(); });

			_hardwareChecker = new Lazy<IHardwareChecker>(() =>
			{ return new HardwareChecker(Logger, _cimHelper.Value); });

			_driverInstaller = new Lazy<IDriverInstaller>(()
				=> { return new DriverInstaller(Logger, _nativeDriverInstaller.Value); });

			// The injector gets a factory that makes a SecureDirectory for a given argument
			// instead of one fixed directory, so it can create as many as it needs.
			_driverInjector = new Lazy<IDriverInjector>(() => { return new DriverInjector(Logger, FileSystem, _cimHelper.Value, d => { return new SecureDirectory(FileSystem, d); }); });

			_infParser = new Lazy<IInfParser>(() => { return new InfParser(FileSystem); });

			_uefiManager = new Lazy<IUefiManager>(() => { return new UefiManager(); });

			_licenseLoader = new Lazy<ILicenseLoader>(() => { return new Tools.LicenseLoader(EmbeddedResourceExtractor); });

			_driverRepository = new Lazy<IDriverRepository>(
				() => { return new DriverRepository(Logger, EmbeddedResourceExtractor, FileSystem); });

			_raidSwitch = new Lazy<IRaidSwitch>(() =>
			{ return new global::Core.RaidSwitch.RaidSwitch(Logger, _uefiManager.Value, FileSystem); });

			_infChecker = new Lazy<IInfChecker>(() => { return new InfChecker(Logger, HardwareChecker); });

			// The INF repository receives a factory mapping a name to a new InfDocument, together
			// with the shared parser and file system.
			_infRepository = new Lazy<IInfRepository>(
				() => { return new InfRepository(name => { return new InfDocument(name); }, _infParser.Value, FileSystem); });

			_platformConfiguration = new Lazy<IPlatformConfiguration>(
				() => { return new PlatformConfiguration(RaidSwitch, InfRepository, InfChecker, HardwareChecker); });

			_msiApi = new Lazy<IMsiApi>(() => { return new MsiApi(Logger,FileSystem); });

			_globalAtomApi = new Lazy<IGlobalAtomApi>(() => { return new GlobalAtomApi(Logger); });

			// Both legacy uninstallers are the same class and share the MSI and global atom APIs.
			// They differ only in the two identifier strings and the label passed last.
			_legacyRstUninstaller = new Lazy<ILegacyUninstaller>(
				() => { return new LegacyUninstaller(Logger, MsiApi, GlobalAtomApi, "{DBEC3A35-04A8-4A70-BD7B-F42654758956}", "{409CB30E-E457-4008-9B1A-ED1B9EA21140}", "IRST"); });

			_legacyOptaneUninstaller = new Lazy<ILegacyUninstaller>(()
				=> { return new LegacyUninstaller(Logger, MsiApi, GlobalAtomApi, "{110f000e-ef82-47d9-8034-3ee8c85df1d2}", "{fca73a1d-2062-4ba7-9951-8bd39116b154}", "Optane"); });

			_systemRestartApi = new Lazy<ISystemRestartApi>(() => { return new SystemRestartApi(_cimHelper.Value, Logger); });
			_rebootPendingApi = new Lazy<IRebootPendingApi>(()
				=> { return new RebootPendingApi(Logger, GlobalAtomApi); });
			_regApi = new Lazy<IRegistryApi>(() => { return new RegistryApi(); });

			_baseSetupProcedureMethods = new Lazy<IBaseSetupProcedureMethods>(() =>
			{
				// _regApi gives these base methods and the registry downgrade guard the same
				// RegistryApi instance.
				return new BaseSetupProcedureMethods(Logger, FileSystem, InfChecker, DriverInstaller, DriverInjector, _regApi.Value);
			});

			// The two concrete guards exist only in these locals captured by the aggregate's
			// factory. They are built together when DowngradeGuard is first read and cannot be
			// reached any other way.
			var msiDowngradeGuard = new Lazy<IDowngradeGuard>(
				() => { return new MsiDowngradeGuard(Logger, _secureDirectoryCreator, EmbeddedResourceExtractor, MsiApi, GlobalAtomApi); });

			var regDowngradeGuard = new Lazy<IDowngradeGuard>(
				() => { return new RegDowngradeGuard(Logger, _regApi.Value); });

			_downgradeGuard = new Lazy<IDowngradeGuard>(() =>
			{ return new DowngradeGuardAggregate(msiDowngradeGuard.Value, regDowngradeGuard.Value); });

			// All seven procedures are constructed at once when the repository is first requested.
			// This also creates InfRepository, both uninstallers, DowngradeGuard,
			// DriverRepository, RaidSwitch and the UEFI manager. Five of the procedures share the
			// single BaseSetupProcedureMethods instance.
			_setupProceduresRepository = new Lazy<IFactory<ISetupProcedure, ISetupConfig>>(() =>
			{
				return new SetupProceduresRepository(
					new NoDriverSetupProcedure(Logger, InfRepository, LegacyRstUninstaller, LegacyOptaneUninstaller, _baseSetupProcedureMethods.Value),
					new RaidSetupProcedure(Logger, InfRepository, LegacyRstUninstaller, LegacyOptaneUninstaller, _baseSetupProcedureMethods.Value, DowngradeGuard, _uefiManager.Value),
					new VmdSetupProcedure(Logger, InfRepository, LegacyRstUninstaller, LegacyOptaneUninstaller, _baseSetupProcedureMethods.Value, DowngradeGuard),
					new AhciSetupProcedure(Logger, InfRepository, LegacyRstUninstaller, LegacyOptaneUninstaller, _baseSetupProcedureMethods.Value, DowngradeGuard),
					new ExtractDriversSetupProcedure(Logger, InfRepository, DriverRepository, FileSystem),
					new RaidSwitchSetupProcedure(Logger, InfRepository, InfChecker, DriverRepository, RaidSwitch, _secureDirectoryCreator),
					new RaidSwitchFinalizeSetupProcedure(Logger, RaidSwitch, InfRepository, LegacyRstUninstaller, LegacyOptaneUninstaller, DowngradeGuard, _baseSetupProcedureMethods.Value)); });

			_setupConfig = new Lazy<ISetupConfig>(() =>
			{
				// The two negative switches are inverted here. NoDriver true gives
				// IsBaseDriverInstallationScheduled false, and OnlyDriver true gives
				// IsUiInstallationScheduled false. With both false, the driver and the UI are both
				// scheduled.
				return new SetupRST.SetupProcedures.SetupConfig
				{
					ConfiguredMode = config.SetupMode,
					ExtractDriversRootPath = config.ExtractDriversRootPath,
					IsBaseDriverInstallationScheduled = !config.NoDriver,
					IsUiInstallationScheduled = !config.OnlyDriver,
					SafeModeReturnCode = config.SafeModeInstReturnCode,
					SafeModeTempDirectory = config.SafeModeInstDir,
					NativeLauncherPath = config.NativeLauncherPath
				};
			});

			_setupModel = new Lazy<ISetupModel>(
				() =>
				{
					// Reading SetupModel creates the setup data directory, the procedures
					// repository, the reboot pending API, the downgrade guard and the platform
					// configuration if they do not exist yet.
					return new SetupRST.SetupProcedures.SetupModel(Logger, SetupDataDirectory,
						SetupProceduresRepository, RebootPendingApi, DowngradeGuard, PlatformConfiguration);
				});

			_errorCodesHandler = new Lazy<IErrorCodesHandler>(() => { return new ErrorCodesHandler(); });

			// The steps factory receives the Lazy wrappers themselves, not their values. Building
			// it therefore does not create the model, license loader, restart API or uninstallers;
			// each is created only when the factory reads it.
			_stepsFactory = new Lazy<ISetupStepViewModelsFactory>(
				() => { return new ViewModels.SetupStepViewModelsFactory(_setupModel, _licenseLoader, _systemRestartApi, _platformConfiguration, _legacyOptaneUninstaller, _legacyRstUninstaller, Logger, PackageVersions.KitVersion, _errorCodesHandler); });

			_mainViewModel = new Lazy<IMainViewModel>(()
				=> { return new ViewModels.MainViewModel(closeAction); });

			_wizardRouter = new Lazy<IWizardRouter>(() =>
			{
				// Passing MainViewModel.SwitchStep and InvokeApplicationClose as delegates reads
				// MainViewModel. Creating the router therefore also creates the main view model
				// with the captured closeAction.
				return new WizardRouter(_stepsFactory.Value, SetupConfig,_errorCodesHandler.Value, MainViewModel.SwitchStep,
					MainViewModel.InvokeApplicationClose);
			});
		}
		#endregion //Constructors

		#region IDisposible Support

		public void Dispose()
		{
			// This read goes through the getter, so if no directory was made earlier one is
			// created now and then disposed. Directories produced by _secureDirectoryCreator are
			// not disposed here.
			if (SetupDataDirectory.IsNotNull())
			{
				SetupDataDirectory.Dispose();
			}
		}
		#endregion //IDisposible Support
	}
}
