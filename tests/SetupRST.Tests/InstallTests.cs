using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Driver;
using Core.Hardware;
using Core.Inf;
using Core.Platform;
using Core.SystemApi;
using Interfaces.Core;
using Interfaces.Core.Cim;
using Interfaces.Core.Driver;
using Interfaces.Core.DriverInjection;
using Interfaces.Core.Inf;
using Interfaces.Core.LegacyUninstaller;
using Interfaces.Core.SystemApi;
using Interfaces.Core.Uefi;
using Interfaces.SetupProcedures;
using SetupRST.DependencyInjection;
using SetupRST.SetupProcedures;
using Xunit;

namespace SetupRST.Tests
{
    public class InstallTests
    {
        private const string Vmd = @"PCI\VEN_8086&DEV_9A0B", Ahci = @"PCI\VEN_8086&CC_0106", Raid = @"PCI\VEN_8086&CC_0104";
        private readonly Cim _cim = new Cim();
        private readonly Native _native = new Native();
        private readonly Injector _injector = new Injector();
        private readonly Registry _registry = new Registry();
        private readonly Uninstaller _rst = new Uninstaller(), _optane = new Uninstaller();
        private readonly FakeDowngradeGuard _guard = new FakeDowngradeGuard();
        private readonly PlatformConfiguration _platform;
        private readonly SetupModel _model;

        public InstallTests()
        {
            var logger = new MemoryLogger();
            var infs = new Infs();
            var infChecker = new InfChecker(logger, new HardwareChecker(logger, _cim));
            var methods = new BaseSetupProcedureMethods(logger, new FileSystem(), infChecker, new DriverInstaller(logger, _native), _injector, _registry);
            _native.IsPresent = id => _cim.Devices.Any(d => d?.Contains(id) == true);
            _platform = new PlatformConfiguration(null, infs, infChecker, null);
            var other = new FakeProcedure();
            _model = new SetupModel(logger, new FakeSecureDirectory(), new SetupProceduresRepository(
                new NoDriverSetupProcedure(logger, infs, _rst, _optane, methods),
                new RaidSetupProcedure(logger, infs, _rst, _optane, methods, _guard, new Uefi()),
                new VmdSetupProcedure(logger, infs, _rst, _optane, methods, _guard),
                new AhciSetupProcedure(logger, infs, _rst, _optane, methods, _guard),
                other, other, other), new FakeRebootPendingApi(), _guard, _platform);
        }

        private async Task<ISetupResult> Install(SetupConfig config, params string[] controller)
        {
            _cim.Devices.AddRange(new[] { controller, null, new[] { @"SWC\HSA" }, new[] { @"SWC\PIN" } });
            _platform.DetectPlatformConfiguration();
            return await _model.RunSetup(config);
        }

        /// <summary>
        /// Mono's WinForms needs an X display for the battery status, so that step's warning is
        /// left out.
        /// </summary>
        private static List<InternalErrorCode> Errors(ISetupResult result) =>
            result.Errors.Where(e => e != InternalErrorCode.SetupProcedure_SystemBatteryRegistrySettingFailed).ToList();

        [Fact]
        public async Task DefaultSilentInstallPutsTheDetectedDriverAndItsComponentsOn()
        {
            _native.RebootInf = "hsa.inf";
            var config = new SetupConfig { ConfiguredMode = SetupMode.Default, IsUiInstallationScheduled = true };

            var result = await Install(config, Vmd + "&REV_01", Vmd);

            Assert.Equal(SetupMode.VmdComponents, config.ConfiguredMode);
            Assert.True(result.IsSuccessful && result.NeedReboot);
            Assert.Empty(Errors(result));
            Assert.Equal(new List<string> { "vmd.inf", "pinning.inf", "hsa.inf", "hsaext.inf" }, _native.Installed);
            Assert.Equal(new List<string> { "vmd.inf" }, _injector.Injected);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { _rst.Cleans, _optane.Cleans, _guard.Installs });
            Assert.Equal(PackageVersions.KitVersion.ToString(), _registry.Values[@"SOFTWARE\Intel\IRST\Version"]);
        }

        [Fact]
        public async Task FailedBaseDriverStopsTheRun()
        {
            _native.FailingInf = "vmd.inf";

            var result = await Install(new SetupConfig { ConfiguredMode = SetupMode.VmdComponents, IsUiInstallationScheduled = true }, Vmd);

            Assert.False(result.IsSuccessful);
            Assert.Equal(new List<InternalErrorCode> { InternalErrorCode.DriverInstaller_DriverInstallFailed }, result.Errors.ToList());
            Assert.Equal(new List<string> { "vmd.inf" }, _native.Installed);
            Assert.Empty(_injector.Injected);
            Assert.Empty(_registry.Values);
        }

        [Theory]
        [InlineData("inject", InternalErrorCode.SetupProcedure_DriverInjectionFailed)]
        [InlineData("legacy", InternalErrorCode.SetupProcedure_LegacySoftwareUninstallFailed)]
        [InlineData("hsa.inf", InternalErrorCode.SetupProcedure_HsaInstallationFailed)]
        public async Task LaterFailureIsAWarning(string failing, InternalErrorCode expected)
        {
            _injector.Fail = failing == "inject";
            _rst.Fail = failing == "legacy";
            _native.FailingInf = failing;

            var result = await Install(new SetupConfig { ConfiguredMode = SetupMode.AhciComponents, IsUiInstallationScheduled = true }, Ahci);

            Assert.True(result.IsSuccessful);
            Assert.Equal(new List<InternalErrorCode> { expected }, Errors(result));
            Assert.True(_registry.Values.ContainsKey(@"SOFTWARE\Intel\IRST\Version"));
        }

        [Theory]
        [InlineData(SetupMode.VmdComponents, true, true, "vmd.inf pinning.inf hsa.inf hsaext.inf")]
        [InlineData(SetupMode.AhciComponents, true, true, "ahci.inf hsa.inf hsaext.inf")]
        [InlineData(SetupMode.VmdComponents, true, false, "vmd.inf")]
        [InlineData(SetupMode.VmdComponents, false, true, "pinning.inf hsa.inf hsaext.inf")]
        public async Task ModesInstallTheirComponents(SetupMode mode, bool driver, bool ui, string expected)
        {
            var config = new SetupConfig { ConfiguredMode = mode, IsBaseDriverInstallationScheduled = driver, IsUiInstallationScheduled = ui };

            await Install(config, Vmd, Ahci);

            Assert.Equal(expected.Split(' ').ToList(), _native.Installed);
        }

        [Theory]
        [InlineData(Vmd, SetupMode.VmdComponents, "vmd.inf")]
        [InlineData(Ahci, SetupMode.AhciComponents, "ahci.inf")]
        [InlineData(Raid, SetupMode.RaidComponents, "raid.inf")]
        public async Task DefaultModeFollowsThePresentController(string controller, SetupMode expected, string inf)
        {
            var config = new SetupConfig { ConfiguredMode = SetupMode.Default };

            await Install(config, controller);

            Assert.Equal(expected, config.ConfiguredMode);
            Assert.Equal(new List<string> { inf }, _native.Installed);
            Assert.Equal(1, new[] { _platform.IsVmdSupported, _platform.IsAhciSupported, _platform.IsRaidSupported }.Count(s => s));
        }

        [Theory]
        [InlineData(@"pci\ven_8086&dev_9a0b", true)]
        [InlineData(Vmd + "&REV_01", false)]
        [InlineData(@"PCI\VEN_8086", false)]
        public async Task InfMatchesAWholeHardwareIdIgnoringCase(string deviceId, bool expected)
        {
            _cim.Devices.AddRange(new[] { null, new[] { deviceId } });
            var checker = new InfChecker(new MemoryLogger(), new HardwareChecker(new MemoryLogger(), _cim));

            Assert.Equal(expected, await checker.CanBeInstalledAsync(new Infs().VmdInfDocument));
        }

        [Theory]
        [InlineData(0, 10, 50, 5)]
        [InlineData(10, 95, 100, 95)]
        [InlineData(95, 100, 0, 95)]
        public void StepProgressFillsItsRangeOfTheWhole(int from, int to, int step, int expected)
        {
            var reported = new List<int>();

            new CumulatedProgress(new Recorder(reported)).Get(from, to).Report(step);

            Assert.Equal(new List<int> { expected }, reported);
        }

        private class Recorder : IProgress<int>
        {
            private readonly List<int> _values;
            public Recorder(List<int> values) => _values = values;
            public void Report(int value) => _values.Add(value);
        }

        private class Inf : IInfDocument
        {
            public Inf(string name, params string[] ids) { Name = Path = name; HardwareIds = ids; }
            public string Name { get; }
            public string Path { get; }
            public string CatFile => null;
            public IEnumerable<string> DriverFiles => new string[0];
            public IEnumerable<string> HardwareIds { get; }
        }

        private class Infs : IInfRepository
        {
            public IInfDocument RaidInfDocument { get; } = new Inf("raid.inf", Raid);
            public IInfDocument AhciInfDocument { get; } = new Inf("ahci.inf", Ahci);
            public IInfDocument VmdInfDocument { get; } = new Inf("vmd.inf", @"PCI\VEN_8086&DEV_467F", Vmd);
            public IInfDocument HsaComponentInfDocument { get; } = new Inf("hsa.inf", @"SWC\HSA");
            public IInfDocument HsaExtensionInfDocument { get; } = new Inf("hsaext.inf");
            public IInfDocument PinningComponentInfDocument { get; } = new Inf("pinning.inf", @"SWC\PIN");
            public void Load(IDriverRepository driverRepository) { }
        }

        private class Cim : ICimHelper
        {
            public List<string[]> Devices { get; } = new List<string[]>();
            public IList<IDictionary<string, object>> Query(string wql) => Devices
                .Select((ids, i) => (IDictionary<string, object>)new Dictionary<string, object> { ["DeviceID"] = $"DEV{i}", ["HardwareID"] = ids }).ToList();
            public void InvokeMethod(string wql, string methodName) { }
        }

        /// <summary>
        /// Answers ERROR_NO_SUCH_DEVINST for a hardware ID without a present device.
        /// </summary>
        private class Native : INativeDriverInstaller
        {
            public Func<string, bool> IsPresent;
            public string FailingInf, RebootInf;
            public List<string> Installed { get; } = new List<string>();

            public int UpdateDriverForPlugAndPlayDevices(string hardwareId, string infPath, out bool needReboot)
            {
                needReboot = false;
                return IsPresent(hardwareId) ? DiInstallDriver(infPath, out needReboot) : unchecked((int)0xE000020B);
            }

            public int DiInstallDriver(string infPath, out bool needReboot)
            {
                Installed.Add(infPath);
                needReboot = infPath == RebootInf;
                return infPath == FailingInf ? 5 : 0;
            }
        }

        private class Injector : IDriverInjector
        {
            public bool Fail;
            public List<string> Injected { get; } = new List<string>();
            public Task InjectDriverToRecoveryPartitionsAsync(IInfDocument infDocument, IProgress<int> progress)
            {
                Injected.Add(infDocument.Name);
                return Fail ? throw new InvalidOperationException("reagentc exited with 2") : Task.CompletedTask;
            }
        }

        private class Registry : IRegistryApi
        {
            public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();
            public void SetValue(RegistryRootKeyName root, string keyPath, string valueName, object value, RegistryApiValueKind kind) => Values[$@"{keyPath}\{valueName}"] = value;
            public object GetValue(RegistryRootKeyName root, string keyPath, string valueName) => Values[$@"{keyPath}\{valueName}"];
        }

        private class Uninstaller : ILegacyUninstaller
        {
            public bool Fail;
            public int Cleans { get; private set; }
            public Task CleanAll()
            {
                Cleans++;
                return Fail ? throw new InvalidOperationException("msi") : Task.CompletedTask;
            }
        }

        private class Uefi : IUefiManager
        {
            public bool CheckIfUefiBasedSystem() => false;
            public bool CheckIfRstConfigVariablePresent() => false;
            public RstConfig RstConfig { get; set; }
        }
    }
}
