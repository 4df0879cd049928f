/*
 * Checks how SetupProceduresRepository picks a procedure for a SetupConfig and sets that
 * procedure's properties before returning it. Each of the seven constructor slots gets its own
 * fake, so Assert.Same can tell which one came back. Component modes get HSA and pinning flags
 * from IsUiInstallationScheduled, and AHCI never takes pinning. With base driver installation off,
 * any mode yields the no-driver procedure. Switch, finalize and extract receive their paths and
 * codes, and modes with no procedure throw.
 */
using Interfaces.Core;
using Interfaces.Core.SystemApi;
using SetupRST.Core;
using SetupRST.DependencyInjection;
using SetupRST.SetupProcedures;
using Xunit;

namespace SetupRST.Tests
{
    public class SetupProceduresRepositoryTests
    {
        private readonly FakeProcedure _noDriver = new FakeProcedure();
        private readonly FakeProcedure _raid = new FakeProcedure();
        private readonly FakeProcedure _vmd = new FakeProcedure();
        private readonly FakeProcedure _ahci = new FakeProcedure();
        private readonly FakeProcedure _extract = new FakeProcedure();
        private readonly FakeProcedure _raidSwitch = new FakeProcedure();
        private readonly FakeProcedure _finalize = new FakeProcedure();
        private readonly SetupProceduresRepository _repository;

        public SetupProceduresRepositoryTests()
        {
            _repository = new SetupProceduresRepository(_noDriver, _raid, _vmd, _ahci, _extract, _raidSwitch, _finalize);
        }

        [Theory]
        [InlineData(SetupMode.RaidComponents, true)]
        [InlineData(SetupMode.VmdComponents, true)]
        [InlineData(SetupMode.AhciComponents, false)]
        [InlineData(SetupMode.RaidSwitch, true)]
        public void ComponentModesGetTheirProcedureWithUiFlags(SetupMode mode, bool pinning)
        {
            // RaidSwitch falls to the last arm.
            var expected = mode switch
            {
                SetupMode.RaidComponents => _raid,
                SetupMode.VmdComponents => _vmd,
                SetupMode.AhciComponents => _ahci,
                _ => _raidSwitch
            };

            // NativeLauncherPath is set so the RaidSwitch row also has the argument it needs.
            var procedure = _repository.Create(new SetupConfig { ConfiguredMode = mode, IsUiInstallationScheduled = true, NativeLauncherPath = "launcher" });

            Assert.Same(expected, procedure);
            Assert.True(expected.WillInstallHsa);
            Assert.Equal(pinning, expected.WillInstallPinning);
        }

        [Fact]
        public void OnlyDriverClearsTheUiFlags()
        {
            // The flags are set to true beforehand, so the test shows Create clearing them, not
            // just leaving them at default.
            _vmd.WillInstallHsa = _vmd.WillInstallPinning = true;

            _repository.Create(new SetupConfig { ConfiguredMode = SetupMode.VmdComponents, IsUiInstallationScheduled = false });

            Assert.False(_vmd.WillInstallHsa);
            Assert.False(_vmd.WillInstallPinning);
        }

        [Fact]
        public void NoDriverWinsOverEveryMode()
        {
            // RaidComponents is ignored here because the base driver is off.
            var procedure = _repository.Create(new SetupConfig
            {
                ConfiguredMode = SetupMode.RaidComponents,
                IsBaseDriverInstallationScheduled = false,
                IsUiInstallationScheduled = true
            });

            Assert.Same(_noDriver, procedure);
            // The no-driver procedure still gets both UI flags from IsUiInstallationScheduled.
            Assert.True(_noDriver.WillInstallHsa && _noDriver.WillInstallPinning);
        }

        [Fact]
        public void SwitchModesGetTheirArguments()
        {
            var directory = new FakeSecureDirectory();

            _repository.Create(new SetupConfig { ConfiguredMode = SetupMode.RaidSwitch, NativeLauncherPath = "launcher.exe" });
            // The int 3010 is assigned to the procedure as WindowsError.SUCCESS_REBOOT_REQUIRED,
            // and the temp directory is passed through as the same instance.
            var finalize = _repository.Create(new SetupConfig { ConfiguredMode = SetupMode.RaidSwitchResult, SafeModeReturnCode = 3010, SafeModeTempDirectory = directory });
            var extract = _repository.Create(new SetupConfig { ConfiguredMode = SetupMode.ExtractDrivers, ExtractDriversRootPath = "out" });

            Assert.Equal("launcher.exe", _raidSwitch.NativeLauncherPath);
            Assert.Same(_finalize, finalize);
            Assert.Equal(WindowsError.SUCCESS_REBOOT_REQUIRED, _finalize.SafeModeReturnCode);
            Assert.Same(directory, _finalize.SafeModeTmpDirectory);
            Assert.Same(_extract, extract);
            Assert.Equal("out", _extract.DestinationRootDirectory);
        }

        [Theory]
        [InlineData(SetupMode.Default)]
        [InlineData(SetupMode.Help)]
        public void ModesWithoutProcedureThrow(SetupMode mode)
        {
            var exception = Assert.Throws<SetupException>(() => _repository.Create(new SetupConfig { ConfiguredMode = mode }));

            Assert.Equal(InternalErrorCode.SetupProcedure_UnexpectedSetupMode, exception.InternalErrorCode);
        }
    }
}
