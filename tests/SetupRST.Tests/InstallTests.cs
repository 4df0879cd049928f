/*
 * Runs the real no-driver, RAID, VMD and AHCI procedures through SetupModel. They work against the
 * INF documents of the loaded bundles, while one Machine fake stands in for every Windows-facing
 * service. The constructor wires InfChecker, HardwareChecker, DriverInstaller and
 * PlatformConfiguration over that Machine. Install adds the controller and some decoy devices,
 * re-runs platform detection, then runs setup. Each test reads back what the Machine recorded:
 * installed INF names in order, the injected INF, cleanup calls, registry values, and the errors
 * on the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Core.Config;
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
    public class InstallTests : IDisposable
    {
        /// <summary>
        /// VMD is matched by device ID, while AHCI and RAID are class-code IDs (CC_0106, CC_0104).
        /// </summary>
        private const string Vmd = @"PCI\VEN_8086&DEV_9A0B", Ahci = @"PCI\VEN_8086&CC_0106", Raid = @"PCI\VEN_8086&CC_0104";
        /// <summary>
        /// SetValue stores values under "keyPath\valueName", so this is the key under which a
        /// finished install's version value is found.
        /// </summary>
        private const string VersionKey = @"SOFTWARE\Intel\IRST\Version";
        private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly MemoryLogger _logger = new MemoryLogger();
        private readonly Machine _machine = new Machine();
        private readonly FakeDowngradeGuard _guard = new FakeDowngradeGuard();
        private readonly PlatformConfiguration _platform;
        private readonly SetupModel _model;

        public InstallTests()
        {
            // The program's own INF documents, from the bundles loaded as App loads them.
            var dependencies = new SetupDependenciesRepository(_logger, new FileSystem(), new Config(), _ => { });
            var data = new FakeSecureDirectory { SecurePath = _root };
            dependencies.DriverRepository.LoadBundles(data);
            var infs = dependencies.InfRepository;
            infs.Load(dependencies.DriverRepository);
            var infChecker = new InfChecker(_logger, new HardwareChecker(_logger, _machine));
            // The same Machine instance is passed for every system interface, so all effects of a
            // run land in its lists and counters.
            var methods = new BaseSetupProcedureMethods(_logger, dependencies.FileSystem, infChecker, new DriverInstaller(_logger, _machine), _machine, _machine);
            _platform = new PlatformConfiguration(null, infs, infChecker, null);
            var other = new FakeProcedure();
            // Procedures go in repository order: no-driver, RAID, VMD, AHCI, then the fake for
            // extract, switch and finalize. The model shares _guard, so guard calls from
            // procedures and model are counted together.
            _model = new SetupModel(_logger, data, new SetupProceduresRepository(
                new NoDriverSetupProcedure(_logger, infs, _machine, _machine, methods),
                new RaidSetupProcedure(_logger, infs, _machine, _machine, methods, _guard, _machine),
                new VmdSetupProcedure(_logger, infs, _machine, _machine, methods, _guard),
                new AhciSetupProcedure(_logger, infs, _machine, _machine, methods, _guard),
                other, other, other), new FakeRebootPendingApi(), _guard, _platform);
        }

        public void Dispose() => Directory.Delete(_root, true);

        // As WMI reports a controller: long forms as hardware IDs, the INF's short forms only among
        // the compatible IDs, lower-cased here; and a device whose ID only starts with the AHCI one:
        // matching must compare whole IDs, ignoring case.
        private async Task<ISetupResult> Install(SetupConfig config, params string[] controller)
        {
            // A VMD controller's hardware ID becomes PCI\VEN_8086&DEV_9A0B&SUBSYS_72708086&REV_01,
            // so only the compatible list carries the INF's short form, and only in lower case.
            var hardware = controller.Select(id => id + "&SUBSYS_72708086&REV_01").ToArray();
            var compatible = controller.Select(id => id.ToLowerInvariant()).ToArray();
            // Decoys: a device with no IDs, one whose only compatible ID is the AHCI ID followed
            // by "01", and the two software-component devices that the HSA and pinning INFs
            // target.
            _machine.Devices.AddRange(new[] { (hardware, compatible), (null, null), (null, new[] { Ahci + "01" }),
                (new[] { @"SWC\VEN_8086&HSA_COMPONENT" }, null), (new[] { @"SWC\VEN_8086&PINNING" }, null) });
            // Detection queries the Machine's devices, so it has to run after they are added and
            // before RunSetup.
            _platform.DetectPlatformConfiguration();
            return await _model.RunSetup(config);
        }

        // Mono's WinForms needs an X display for the battery status: that warning is left out.
        private static List<InternalErrorCode> Errors(ISetupResult result) =>
            result.Errors.Where(e => e != InternalErrorCode.SetupProcedure_SystemBatteryRegistrySettingFailed).ToList();

        [Fact]
        public async Task SilentDefaultInstallPutsTheDetectedDriverAndItsComponentsOn()
        {
            // Only hsacomponent.inf reports a needed reboot, and that alone must make the whole
            // result need a reboot.
            _machine.RebootInf = "hsacomponent.inf";
            var config = new SetupConfig { ConfiguredMode = SetupMode.Default, IsUiInstallationScheduled = true };

            var result = await Install(config, Vmd);

            // Default is resolved from the VMD controller, and the resolved mode is written back
            // into the config.
            Assert.Equal(SetupMode.VmdComponents, config.ConfiguredMode);
            Assert.True(result.IsSuccessful && result.NeedReboot);
            Assert.Empty(Errors(result));
            // The base driver comes first, then pinning, the HSA component and the HSA extension.
            Assert.Equal("vmd.inf pinning.inf hsacomponent.inf hsaextension.inf", string.Join(" ", _machine.Installed));
            Assert.Equal("vmd.inf", _machine.Injected);
            // CleanAll is called twice in one run, and the downgrade guard records one install.
            Assert.Equal(new[] { 2, 1 }, new[] { _machine.Cleanups, _guard.Installs });
            // On success the kit version is stored as its string form.
            Assert.Equal(PackageVersions.KitVersion.ToString(), _machine.Values[VersionKey]);
        }

        [Theory]
        [InlineData("ahci.inf", InternalErrorCode.DriverInstaller_DriverInstallFailed)]
        [InlineData("inject", InternalErrorCode.SetupProcedure_DriverInjectionFailed)]
        [InlineData("legacy", InternalErrorCode.SetupProcedure_LegacySoftwareUninstallFailed)]
        [InlineData("hsacomponent.inf", InternalErrorCode.SetupProcedure_HsaInstallationFailed)]
        public async Task OnlyAFailedBaseDriverStopsTheRun(string failing, InternalErrorCode expected)
        {
            // Each row arms one failure. "ahci.inf" and "hsacomponent.inf" go through FailingInf,
            // so DiInstallDriver returns nonzero for them.
            _machine.FailInjection = failing == "inject";
            _machine.FailCleanup = failing == "legacy";
            _machine.FailingInf = failing;
            // Only a failed base driver ends the run. Injection, legacy-cleanup and HSA failures
            // are reported as errors, and the run goes on.
            var goesOn = failing != "ahci.inf";

            var result = await Install(new SetupConfig { ConfiguredMode = SetupMode.AhciComponents, IsUiInstallationScheduled = true }, Ahci);

            Assert.Equal(goesOn, result.IsSuccessful);
            Assert.Equal(new List<InternalErrorCode> { expected }, Errors(result));
            // AHCI mode installs three INFs: ahci, hsacomponent and hsaextension. A failed
            // hsacomponent still counts, because DiInstallDriver records a name before it fails. A
            // failed ahci.inf stops at one.
            Assert.Equal(goesOn ? 3 : 1, _machine.Installed.Count);
            // The version value is written only when the run got past the base driver.
            Assert.Equal(goesOn, _machine.Values.ContainsKey(VersionKey));
        }

        [Theory]
        [InlineData(Ahci, SetupMode.Default, true, true, SetupMode.AhciComponents, "ahci.inf hsacomponent.inf hsaextension.inf")]
        [InlineData(Raid, SetupMode.Default, true, false, SetupMode.RaidComponents, "raid.inf")]
        [InlineData(Vmd, SetupMode.Default, false, true, SetupMode.VmdComponents, "pinning.inf hsacomponent.inf hsaextension.inf")]
        public async Task ControllerAndFlagsChooseWhatIsInstalled(string controller, SetupMode mode, bool driver, bool ui, SetupMode expected, string infs)
        {
            // Row two shows that RAID without UI installs only raid.inf. Row three shows that VMD
            // without the base driver installs the components but not vmd.inf.
            var config = new SetupConfig { ConfiguredMode = mode, IsBaseDriverInstallationScheduled = driver, IsUiInstallationScheduled = ui };

            await Install(config, controller);

            // With the base driver off, the mode is still resolved from the detected controller.
            Assert.Equal(expected, config.ConfiguredMode);
            Assert.Equal(infs, string.Join(" ", _machine.Installed));
        }

        [Theory]
        [InlineData(0, 10, 50, 5)]
        [InlineData(95, 100, 0, 95)]
        public void StepProgressFillsItsRangeOfTheWhole(int from, int to, int step, int expected)
        {
            var reported = new Recorder();

            new CumulatedProgress(reported).Get(from, to).Report(step);

            Assert.Equal(expected, Assert.Single(reported));
        }

        /// <summary>
        /// Report appends synchronously, so the value can be asserted right after Report returns.
        /// </summary>
        private class Recorder : List<int>, IProgress<int>
        {
            public void Report(int value) => Add(value);
        }

        // The Windows side of a machine: devices, newdev.dll (ERROR_NO_SUCH_DEVINST for an ID without
        // a present device), the recovery image, the registry, the legacy products and UEFI.
        private class Machine : ICimHelper, INativeDriverInstaller, IDriverInjector, IRegistryApi, ILegacyUninstaller, IUefiManager
        {
            /// <summary>
            /// Each tuple is one WMI device. A null array stands for a property the device does not
            /// report.
            /// </summary>
            public readonly List<(string[] Hardware, string[] Compatible)> Devices = new List<(string[], string[])>();
            public readonly List<string> Installed = new List<string>();
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            /// <summary>
            /// FailingInf makes DiInstallDriver return nonzero for that file name. RebootInf makes
            /// it report a needed reboot. Injected keeps the name of the last injected INF.
            /// </summary>
            public string FailingInf, RebootInf, Injected;
            public bool FailInjection, FailCleanup;
            public int Cleanups;

            /// <summary>
            /// The WQL is ignored: every query returns every device, all with the DeviceID "D".
            /// </summary>
            public IList<IDictionary<string, object>> Query(string wql) =>
                Devices.Select(d => (IDictionary<string, object>)new Dictionary<string, object> { ["DeviceID"] = "D", ["HardwareID"] = d.Hardware, ["CompatibleID"] = d.Compatible }).ToList();
            public void InvokeMethod(string wql, string methodName) { }

            public int UpdateDriverForPlugAndPlayDevices(string hardwareId, string infPath, out bool needReboot)
            {
                needReboot = false;
                // Contains with OrdinalIgnoreCase compares whole entries. The lower-cased
                // compatible IDs therefore match, while the AHCI ID with "01" appended does not.
                // The ?. skips arrays that are null.
                return Devices.Any(d => new[] { d.Hardware, d.Compatible }.Any(ids => ids?.Contains(hardwareId, StringComparer.OrdinalIgnoreCase) == true)) ? DiInstallDriver(infPath, out needReboot) : unchecked((int)0xE000020B);
            }

            public int DiInstallDriver(string infPath, out bool needReboot)
            {
                // The name is recorded before the failure check, so a failing INF still appears in
                // Installed.
                var name = Path.GetFileName(infPath);
                Installed.Add(name);
                needReboot = name == RebootInf;
                return name == FailingInf ? 5 : 0;
            }

            public Task InjectDriverToRecoveryPartitionsAsync(IInfDocument infDocument, IProgress<int> progress)
            {
                Injected = infDocument.Name;
                return FailInjection ? throw new InvalidOperationException("dism") : Task.CompletedTask;
            }

            /// <summary>
            /// Root and value kind are ignored. GetValue always returns null, so nothing ever reads
            /// as already set.
            /// </summary>
            public void SetValue(RegistryRootKeyName root, string keyPath, string valueName, object value, RegistryApiValueKind kind) => Values[$@"{keyPath}\{valueName}"] = value;
            public object GetValue(RegistryRootKeyName root, string keyPath, string valueName) => null;

            /// <summary>
            /// Cleanups is incremented before the failure check, so a failing cleanup is still
            /// counted.
            /// </summary>
            public Task CleanAll() => ++Cleanups > 0 && FailCleanup ? throw new InvalidOperationException("msi") : Task.CompletedTask;

            /// <summary>
            /// The UEFI members describe a non-UEFI system with no RST variable.
            /// </summary>
            public bool CheckIfUefiBasedSystem() => false;
            public bool CheckIfRstConfigVariablePresent() => false;
            public RstConfig RstConfig { get; set; }
            public ushort[] BootOrder { get; set; }
            public string GetBootEntryDescription(ushort entry) => null;
        }
    }
}
