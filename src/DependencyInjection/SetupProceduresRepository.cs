/*
 * Chooses which setup procedure runs for a configuration and sets the values it needs before
 * returning it. Each procedure is injected once and kept in a field, so Create returns the same
 * instance on every call and configures it through its properties. A later Create call for the
 * same mode therefore overwrites what an earlier caller received. The choice depends first on
 * whether base driver installation is scheduled and then on the configured mode.
 */
using Interfaces;
using Interfaces.Core;
using Interfaces.SetupProcedures;
using SetupRST.Core;

namespace SetupRST.DependencyInjection
{
    public class SetupProceduresRepository : IFactory<ISetupProcedure, ISetupConfig>
    {
        private readonly IBaseSetupProcedure _noDriverSetup;
        private readonly IBaseSetupProcedure _raidSetup;
        private readonly IBaseSetupProcedure _vmdSetup;
        private readonly IBaseSetupProcedure _ahciSetup;
        private readonly IExtractDriversSetupProcedure _extractDrivers;
        private readonly IRaidSwitchSetupProcedure _raidSwitch;
        private readonly IRaidSwitchFinalizeSetupProcedure _raidSwitchFinalize;

        public SetupProceduresRepository(
            IBaseSetupProcedure noDriverSetup,
            IBaseSetupProcedure raidSetup,
            IBaseSetupProcedure vmdSetup,
            IBaseSetupProcedure ahciSetup,
            IExtractDriversSetupProcedure extractDrivers,
            IRaidSwitchSetupProcedure raidSwitch,
            IRaidSwitchFinalizeSetupProcedure raidSwitchFinalize)
        {
            _noDriverSetup = noDriverSetup;
            _raidSetup = raidSetup;
            _vmdSetup = vmdSetup;
            _ahciSetup = ahciSetup;
            _extractDrivers = extractDrivers;
            _raidSwitch = raidSwitch;
            _raidSwitchFinalize = raidSwitchFinalize;
        }

        public ISetupProcedure Create(ISetupConfig args)
        {
            // When base driver installation is not scheduled, the mode is not checked at all, so
            // even RaidSwitch or ExtractDrivers yields the no-driver procedure.
            if (!args.IsBaseDriverInstallationScheduled)
            {
                _noDriverSetup.WillInstallHsa = args.IsUiInstallationScheduled;
                _noDriverSetup.WillInstallPinning = args.IsUiInstallationScheduled;
                return _noDriverSetup;
            }

            switch (args.ConfiguredMode)
            {
                case SetupMode.RaidSwitch:
                    _raidSwitch.WillInstallHsa = args.IsUiInstallationScheduled;
                    _raidSwitch.WillInstallPinning = args.IsUiInstallationScheduled;
                    _raidSwitch.NativeLauncherPath = args.NativeLauncherPath;
                    return _raidSwitch;

                case SetupMode.RaidSwitchResult:
                    // The unsigned code is cast to int and then to WindowsError; under the default
                    // unchecked conversion, a value above int.MaxValue becomes negative rather
                    // than failing.
                    _raidSwitchFinalize.SafeModeReturnCode = (Interfaces.Core.SystemApi.WindowsError)(int)args.SafeModeReturnCode;
                    _raidSwitchFinalize.SafeModeTmpDirectory = args.SafeModeTempDirectory;
                    return _raidSwitchFinalize;

                case SetupMode.RaidComponents:
                    _raidSetup.WillInstallHsa = args.IsUiInstallationScheduled;
                    _raidSetup.WillInstallPinning = args.IsUiInstallationScheduled;
                    return _raidSetup;

                case SetupMode.AhciComponents:
                    _ahciSetup.WillInstallHsa = args.IsUiInstallationScheduled;
                    // AHCI is the only mode whose pinning flag is fixed to false; its HSA flag
                    // still follows the UI flag.
                    _ahciSetup.WillInstallPinning = false;
                    return _ahciSetup;

                case SetupMode.VmdComponents:
                    _vmdSetup.WillInstallHsa = args.IsUiInstallationScheduled;
                    _vmdSetup.WillInstallPinning = args.IsUiInstallationScheduled;
                    return _vmdSetup;

                case SetupMode.ExtractDrivers:
                    _extractDrivers.DestinationRootDirectory = args.ExtractDriversRootPath;
                    return _extractDrivers;

                // Help and Default have no procedure of their own and throw the same exception as
                // any unrecognised mode, so a caller has to resolve Default to a concrete mode
                // before calling Create.
                case SetupMode.Help:
                case SetupMode.Default:
                default:
                    throw new SetupException(InternalErrorCode.SetupProcedure_UnexpectedSetupMode,
                        $"There's no valid setup procedure for mode {args.ConfiguredMode}");
            }
        }
    }
}
