/*
 * Tests SetupModel's mode resolution and run bookkeeping, with fakes for the procedures, platform
 * detection, downgrade guard, reboot-pending flag and data directory. RAID, VMD and AHCI each get
 * their own fake so a test can see which one ran. Default is resolved from the platform flags, and
 * only install modes ask the downgrade guard about the kit version. A run that needs a reboot sets
 * the reboot-pending flag, reports progress 100, and disposes the data directory once.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Interfaces.Core;
using SetupRST.Core;
using SetupRST.DependencyInjection;
using SetupRST.SetupProcedures;
using Xunit;

namespace SetupRST.Tests
{
    public class SetupModelTests
    {
        private readonly FakeProcedure _raid = new FakeProcedure();
        private readonly FakeProcedure _vmd = new FakeProcedure();
        private readonly FakeProcedure _ahci = new FakeProcedure();
        private readonly FakePlatformConfiguration _platform = new FakePlatformConfiguration();
        private readonly FakeDowngradeGuard _guard = new FakeDowngradeGuard();
        private readonly FakeRebootPendingApi _rebootPending = new FakeRebootPendingApi();
        private readonly FakeSecureDirectory _dataDirectory = new FakeSecureDirectory();
        private readonly SetupModel _model;

        public SetupModelTests()
        {
            var other = new FakeProcedure();
            // The slots are no-driver, RAID, VMD, AHCI, extract, switch and finalize. The shared
            // fake fills the four that are not watched.
            var repository = new SetupProceduresRepository(other, _raid, _vmd, _ahci, other, other, other);
            _model = new SetupModel(new MemoryLogger(), _dataDirectory, repository, _rebootPending, _guard, _platform);
        }

        [Theory]
        [InlineData(true, true, true, SetupMode.VmdComponents)]
        [InlineData(false, true, true, SetupMode.AhciComponents)]
        [InlineData(false, false, true, SetupMode.RaidComponents)]
        public async Task DefaultModeDetectsVmdThenAhciThenRaid(bool vmd, bool ahci, bool raid, SetupMode expected)
        {
            _platform.IsVmdSupported = vmd;
            _platform.IsAhciSupported = ahci;
            _platform.IsRaidSupported = raid;
            var config = new SetupConfig { ConfiguredMode = SetupMode.Default };

            await _model.RunSetup(config);

            Assert.Equal(expected, config.ConfiguredMode);
            // Exactly one of the three watched procedures ran.
            Assert.Equal(1, _raid.Runs + _vmd.Runs + _ahci.Runs);
        }

        [Fact]
        public async Task DefaultModeWithoutControllerFails()
        {
            // The platform flags are left as constructed, so no controller mode can be chosen and
            // RunSetup throws.
            var exception = await Assert.ThrowsAsync<SetupException>(() => _model.RunSetup(new SetupConfig { ConfiguredMode = SetupMode.Default }));

            Assert.Equal(InternalErrorCode.Setup_PlatformNotSupported, exception.InternalErrorCode);
        }

        [Theory]
        [InlineData(SetupMode.Default, true)]
        [InlineData(SetupMode.RaidComponents, true)]
        [InlineData(SetupMode.AhciComponents, true)]
        [InlineData(SetupMode.VmdComponents, true)]
        [InlineData(SetupMode.Help, false)]
        [InlineData(SetupMode.ExtractDrivers, false)]
        [InlineData(SetupMode.RaidSwitch, false)]
        [InlineData(SetupMode.RaidSwitchResult, false)]
        public async Task OnlyInstallModesAskTheDowngradeGuard(SetupMode mode, bool asks)
        {
            // The guard refuses, so every mode that asks gets false.
            _guard.Allowed = false;

            var met = await _model.IsMinimalVersionConditionMet(new SetupConfig { ConfiguredMode = mode });

            Assert.Equal(!asks, met);
            // Asked records each version passed to the guard. Here that is the kit version once,
            // or nothing.
            Assert.Equal(asks ? new List<System.Version> { PackageVersions.KitVersion } : new List<System.Version>(), _guard.Asked);
        }

        [Fact]
        public async Task RebootNeedingResultMarksRebootPendingAndProgressEndsAt100()
        {
            _raid.Result = new SetupResult(true, true);
            var reported = new List<int>();
            _model.ProgressChanged += (sender, value) => reported.Add(value);

            // RaidComponents names the procedure directly, so no detection happens here.
            var result = await _model.RunSetup(new SetupConfig { ConfiguredMode = SetupMode.RaidComponents });

            Assert.True(result.NeedReboot);
            Assert.True(_rebootPending.IsRebootPending);
            Assert.Equal(new List<int> { 100 }, reported);
            // The data directory is disposed exactly once, at the end of the run.
            Assert.Equal(1, _dataDirectory.Disposals);
        }
    }
}
