/*
 * Drives setup procedures, downgrade guards, the legacy uninstaller and the RAID switch against
 * one InMemoryMachine, which implements the MSI, registry, UEFI, global-atom and driver interfaces
 * in memory, and then asserts on the state the machine is left in. Most of its members append
 * their own name to Calls, so tests compare Log, the space-joined call sequence, to check which
 * steps ran and in what order. xUnit builds a new class instance for each test, so the machine,
 * directory and log never carry over between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Core.Config;
using Core.DowngradeGuard;
using Core.EmbeddedResources;
using Core.LegacyUninstaller;
using Core.SystemApi;
using Interfaces.Core;
using Interfaces.Core.Driver;
using Interfaces.Core.DriverInjection;
using Interfaces.Core.Inf;
using Interfaces.Core.RaidSwitch;
using Interfaces.Core.SystemApi;
using Interfaces.Core.Uefi;
using Interfaces.SetupProcedures;
using SetupRST.Core;
using SetupRST.DependencyInjection;
using SetupRST.SetupProcedures;
using Xunit;
using RaidSwitch = Core.RaidSwitch.RaidSwitch;

namespace SetupRST.Tests
{
    public class SwitchAndGuardTests
    {
        private readonly MemoryLogger _log = new MemoryLogger();
        private readonly InMemoryMachine _machine = new InMemoryMachine();
        private readonly FakeSecureDirectory _directory = new FakeSecureDirectory { SecurePath = Path.GetTempPath() };
        private readonly FakeProcedure _any = new FakeProcedure();

        /// <summary>
        /// Built anew on every read, so it reports whatever the shared machine holds at that moment
        /// instead of a cached answer.
        /// </summary>
        private bool RebootPending => new RebootPendingApi(_log, _machine).IsRebootPending;

        /// <summary>
        /// Also rebuilt on every read; both guards read products and registry values from _machine,
        /// so a guard built after an install sees that install.
        /// </summary>
        private DowngradeGuardAggregate Guard => new DowngradeGuardAggregate(
            new MsiDowngradeGuard(_log, () => _directory, new EmbeddedResourceExtractor(_log), _machine, _machine),
            new RegDowngradeGuard(_log, _machine));

        [Fact]
        public async Task RebootNeedingRunLeavesRebootPending()
        {
            // SetupResult(true, true) is a successful result that needs a reboot; the same
            // procedure fills all seven repository slots, so whichever slot the mode selects runs
            // it.
            var p = new FakeProcedure { Result = new SetupResult(true, true) };
            var model = new SetupModel(_log, _directory, new SetupProceduresRepository(p, p, p, p, p, p, p), new RebootPendingApi(_log, _machine), null, null);

            await model.RunSetup(new SetupConfig { ConfiguredMode = SetupMode.RaidComponents });

            // Read back through a fresh RebootPendingApi over the same machine, so this shows the
            // model stored the request on the machine.
            Assert.True(RebootPending);
        }

        [Theory]
        [InlineData(null, null, true)]
        [InlineData("18.1.6.1039", "18.1.6.1039", true)]
        [InlineData("18.2", null, false)]
        [InlineData(null, "19.0", false)]
        public async Task GuardsRefuseOnlyNewerVersions(string msiVersion, string regVersion, bool allowed)
        {
            // A null row means no MSI product is installed; Where drops it so Products stays
            // empty.
            _machine.Products.AddRange(new[] { msiVersion }.Where(v => v != null));
            // Stored under the value name, which is what GetValue looks up; a null here leaves a
            // Version entry that reads back as null.
            _machine.Values["Version"] = regVersion;

            Assert.Equal(allowed, await Guard.IsAllowedAsync(PackageVersions.KitVersion));
        }

        [Theory]
        [InlineData(0, false)]
        [InlineData(1, false)]
        [InlineData(1, true)]
        public async Task CleanAllRemovesEveryProductOfBothCodes(int count, bool reboot)
        {
            // GetRelatedProducts returns this whole list for any upgrade code, so each of the
            // uninstaller's codes, "a" and "b", finds every product.
            _machine.Products.AddRange(Enumerable.Repeat("1.0", count));
            _machine.Reboot = reboot;

            await _machine.Legacy.CleanAll();

            // Each product is removed once per code: with count 1 that is two RemoveProduct calls
            // recording "1.0", and with count 0 there are none.
            Assert.Equal(2 * count, _machine.Calls.Count(c => c == "1.0"));
            // RemoveProduct returns the Reboot flag, and the pending state read back must match
            // it.
            Assert.Equal(reboot, RebootPending);
        }

        [Theory]
        [InlineData(false, true, false)]
        [InlineData(true, false, false)]
        [InlineData(true, true, true)]
        public async Task RaidSetupRemapsIfOfferedAndInstallsGuard(bool uefi, bool present, bool remap)
        {
            // The remap flag is expected only when the system is UEFI and the RST config variable
            // is present, the third row.
            _machine.IsUefi = uefi;
            _machine.IsPresent = present;

            await new RaidSetup(_machine, Guard).Run();

            Assert.Equal(remap, _machine.RstConfig.RemapEnable);
            // InstallPackage records the path only if the file exists, so this shows the guard MSI
            // was written under the directory's temp path and was the last call made.
            Assert.Equal(Path.Combine(Path.GetTempPath(), "guard.msi"), _machine.Calls.Last());
            // A newly built guard reads the state the install left on _machine and must now refuse
            // version 18.0.
            Assert.False(await Guard.IsAllowedAsync(new Version(18, 0)));
        }

        private Task<ISetupResult> Switch(IRaidSwitch raidSwitch)
        {
            // The same machine fills three interface parameters, and the directory factory always
            // returns the one fake, so its disposals can be counted.
            var procedure = new RaidSwitchSetupProcedure(_log, _machine, _machine, _machine, raidSwitch, () => _directory);
            var config = new SetupConfig { ConfiguredMode = SetupMode.RaidSwitch, NativeLauncherPath = "setup" };
            // Create picks the procedure by ConfiguredMode; the test relies on RaidSwitch mode
            // selecting the sixth slot, where the real procedure sits.
            return new SetupProceduresRepository(_any, _any, _any, _any, _any, procedure, _any).Create(config).RunSetup(null);
        }

        [Fact]
        public async Task SwitchStepsRunInOrder()
        {
            var result = await Switch(_machine);

            Assert.True(result.IsSuccessful && result.NeedReboot);
            // "setup" is the launcher path recorded by SetUpSafeModeInstaller and "Safe" is the
            // BootMode passed to SetBootMode; the boot-manager step appears because
            // IsWindowsManagerAtFirstBoot is false here.
            Assert.Equal("SetWindowsBootManagerAtBoot0 Extract CanBeInstalledAsync setup Safe SwitchModeToRaid", _machine.Log);
        }

        [Fact]
        public async Task MissingAhciControllerRevertsEveryStep()
        {
            // Makes CanBeInstalledAsync return false after it records its call.
            _machine.HasAhci = false;

            var exception = await Assert.ThrowsAsync<SetupException>(() => Switch(_machine));

            Assert.Equal(InternalErrorCode.RaidSwitch_AhciControllerNotFound, exception.InternalErrorCode);
            // The failure must still dispose the secure directory exactly once and end with both
            // clean-up calls and a switch back to Normal boot mode.
            Assert.Equal(1, _directory.Disposals);
            Assert.EndsWith("CleanUpScheduledSafeModeInstaller CleanUpSwitchToRaidRequest Normal", _machine.Log);
        }

        [Theory]
        [InlineData(false, 2, InternalErrorCode.RaidSwitch_BiosNotSupported)]
        [InlineData(true, 9, InternalErrorCode.RaidSwitch_SettingWindowsBootManagerFirstFailed)]
        public async Task UnsupportedFirmwareOrBootOrderFails(bool uefi, ushort manager, InternalErrorCode code)
        {
            _machine.IsUefi = uefi;
            _machine.Manager = manager;

            // A real RaidSwitch is used because the machine's own IRaidSwitch view always reports
            // UEFI; this one asks the machine as IUefiManager, which follows IsUefi and Manager.
            var exception = await Assert.ThrowsAsync<SetupException>(() => Switch(new RaidSwitch(_log, _machine, null)));

            Assert.Equal(code, exception.InternalErrorCode);
        }

        [Fact]
        public void BootManagerMovesToTheFront()
        {
            var raidSwitch = new RaidSwitch(_log, _machine, null);

            Assert.False(raidSwitch.IsWindowsManagerAtFirstBoot);
            Assert.True(raidSwitch.SetWindowsBootManagerAtBoot0());
            // Manager defaults to 2, so entry 2 moves ahead of 1 while 3 keeps its place: {1, 2,
            // 3} becomes {2, 1, 3}.
            Assert.Equal(new List<ushort> { 2, 1, 3 }, _machine.BootOrder.ToList());
        }

        [Theory]
        [InlineData(0u, true)]
        [InlineData(3010u, true)]
        [InlineData(1603u, false)]
        public async Task FinalizeFinishesOnlyAfterSuccess(uint code, bool finishes)
        {
            // One installed product, which both legacy uninstallers find under both of their
            // codes.
            _machine.Products.Add("1.0");
            var guard = new FakeDowngradeGuard();
            var finalize = new RaidSwitchFinalizeSetupProcedure(_log, _machine, _machine, _machine.Legacy, _machine.Legacy, guard, _machine.Methods());
            var config = new Config { SetupMode = SetupMode.RaidSwitchResult, SafeModeInstReturnCode = code, SafeModeInstDir = _directory };
            // The raw Config goes through SetupDependenciesRepository so the safe-mode return code
            // reaches the SetupConfig that the procedure reads.
            var mapped = new SetupDependenciesRepository(_log, null, config, null).SetupConfig;

            var result = await new SetupProceduresRepository(_any, _any, _any, _any, _any, _any, finalize).Create(mapped).RunSetup(null);

            Assert.Equal((finishes, !finishes), (result.IsSuccessful, result.Errors.Contains(InternalErrorCode.DriverInstaller_DriverInstallFailed)));
            // Four "1.0" entries come from two uninstallers, each removing the one product for
            // codes "a" and "b"; on failure only the scheduled-setup clean-up runs.
            Assert.Equal(finishes ? "CleanUpScheduledSetup 1.0 1.0 1.0 1.0 InjectDriverToRecoveryPartitionsAsync" : "CleanUpScheduledSetup", _machine.Log);
            // Success installs the guard once and writes the registry Version value; failure does
            // neither, yet the directory is disposed once in both cases.
            Assert.Equal(finishes ? (1, true) : (0, false), (guard.Installs, _machine.Values.ContainsKey("Version")));
            Assert.Equal(1, _directory.Disposals);
        }

        private class RaidSetup : RaidSetupProcedure
        {
            /// <summary>
            /// Passes nulls for two dependencies and reuses the machine for several other interface
            /// parameters.
            /// </summary>
            public RaidSetup(InMemoryMachine machine, DowngradeGuardAggregate guard)
                : base(new MemoryLogger(), machine, null, null, machine.Methods(), guard, machine) { }

            /// <summary>
            /// The argument is a separate InMemoryMachine, so nothing recorded through it shows up
            /// in the asserted _machine.Calls.
            /// </summary>
            public Task<ISetupResult> Run() => RunSetupCore(new InMemoryMachine());
        }
    }

    // Setup's Windows boundary in memory (product codes are versions, atoms are calls), with what the procedures use beside it.
    public class InMemoryMachine : IGlobalAtomApi, IMsiApi, IRegistryApi, IUefiManager, IInfRepository, IInfDocument, IInfChecker,
        IDriverInstaller, IDriverInjector, IDriverRepository, IDriverBundle, ICumulatedProgress, IRaidSwitch
    {
        /// <summary>
        /// Products holds version strings that also serve as product codes; Calls is the ordered
        /// call log and also serves as the global atom table.
        /// </summary>
        public List<string> Products = new List<string>(), Calls = new List<string>();
        public Dictionary<string, object> Values = new Dictionary<string, object>();
        /// <summary>
        /// The boot entry number that GetBootEntryDescription reports as the Windows Boot Manager.
        /// </summary>
        public ushort Manager = 2;
        public bool Reboot, IsUefi = true, IsPresent = true, HasAhci = true;
        public string Log => string.Join(" ", Calls);

        public BaseSetupProcedureMethods Methods() => new BaseSetupProcedureMethods(new MemoryLogger(), new FileSystem(), this, this, this, this);
        public LegacyUninstaller Legacy => new LegacyUninstaller(new MemoryLogger(), this, this, "a", "b", "legacy");

        /// <summary>
        /// Atoms are 1-based positions in Calls: adding "x" to an empty log gives atom 1; Find
        /// returns the first match, or 0 when the name is absent, since IndexOf gives -1.
        /// </summary>
        public ushort Add(string name) => Record(name) ? Find(name) : (ushort)0;
        public ushort Find(string name) => (ushort)(Calls.IndexOf(name) + 1);
        /// <summary>
        /// Removing an atom shifts every later entry in Calls, and so every later atom, down by
        /// one.
        /// </summary>
        public void Delete(ushort atom) => Calls.RemoveAt(atom - 1);

        /// <summary>
        /// The code is ignored, so every upgrade code lists all products.
        /// </summary>
        public IEnumerable<string> GetRelatedProducts(string code) => Products;
        public Version GetProductVersion(string product) => new Version(product);

        /// <summary>
        /// A missing file is recorded as null, so the log shows the attempt without a path; the
        /// return value is the Reboot flag.
        /// </summary>
        public bool InstallPackage(string path) => Record(File.Exists(path) ? path : null) && Reboot;
        public bool RemoveProduct(string product) => Record(product) && Reboot;

        /// <summary>
        /// Only the value name matters, falling back to the key when the name is null; the root and
        /// kind are ignored.
        /// </summary>
        public void SetValue(RegistryRootKeyName r, string key, string name, object value, RegistryApiValueKind k) => Values[name ?? key] = value;
        public object GetValue(RegistryRootKeyName r, string key, string name) => Values.TryGetValue(name, out var v) ? v : null;

        public RstConfig RstConfig { get; set; }
        public ushort[] BootOrder { get; set; } = { 1, 2, 3 };
        public bool CheckIfUefiBasedSystem() => IsUefi;
        public bool CheckIfRstConfigVariablePresent() => IsPresent;
        /// <summary>
        /// Only the entry equal to Manager is described as the Windows Boot Manager; every other
        /// entry gets an empty string.
        /// </summary>
        public string GetBootEntryDescription(ushort n) => n == Manager ? "Windows Boot Manager" : "";

        /// <summary>
        /// Every INF role is this one object, named and located as "driver".
        /// </summary>
        public IInfDocument RaidInfDocument => this;
        public IInfDocument AhciInfDocument => this;
        public IInfDocument VmdInfDocument => this;
        public IInfDocument HsaComponentInfDocument => this;
        public IInfDocument HsaExtensionInfDocument => this;
        public IInfDocument PinningComponentInfDocument => this;
        public void Load(IDriverRepository r) { }
        public string Name => "driver";
        public string Path => Name;
        public string CatFile => null;
        public IEnumerable<string> DriverFiles => null;
        public IEnumerable<string> HardwareIds => null;
        /// <summary>
        /// Records its call even when HasAhci is false, so a rejected check still shows in Log.
        /// </summary>
        public Task<bool> CanBeInstalledAsync(IInfDocument inf) => Task.FromResult(Record() && HasAhci);

        /// <summary>
        /// Records the call and always returns false.
        /// </summary>
        public Task<bool> InstallDriverAsync(IInfDocument inf, bool force) => Task.FromResult(!Record());
        public Task InjectDriverToRecoveryPartitionsAsync(IInfDocument inf, IProgress<int> p) => Task.FromResult(Record());
        public IDriverBundle VmdDriver => this;
        public IDriverBundle LegacyDriver => this;
        public IDriverBundle HsaComponent => this;
        public IDriverBundle HsaExtension => this;
        public IDriverBundle PinningComponent => this;
        public bool IsExtracted => true;
        public void LoadBundles(ISecureDirectory d) { }
        public Task ExtractDriverPackageAsync(IDriverBundle b, ISecureDirectory d) => Task.FromResult(Record("Extract"));
        /// <summary>
        /// Every progress slice is this same object, and Report discards its values.
        /// </summary>
        public IProgress<int> Get(int a, int b) => this;
        public void Report(int v) { }

        /// <summary>
        /// These IRaidSwitch answers are fixed and ignore IsUefi, IsPresent and Manager.
        /// </summary>
        public bool IsUefiBasedSystem => true;
        public bool IsRstConfigVariablePresent => true;
        public bool IsWindowsManagerAtFirstBoot => false;
        public bool SetWindowsBootManagerAtBoot0() => Record();
        /// <summary>
        /// Records the mode's name, such as "Safe" or "Normal", instead of the member name.
        /// </summary>
        public void SetBootMode(BootMode mode) => Record(mode.ToString());
        /// <summary>
        /// Records only the launcher argument, which the switch tests set to "setup".
        /// </summary>
        public void SetUpSafeModeInstaller(string path, string launcher) => Record(launcher);
        public void CleanUpScheduledSafeModeInstaller() => Record();
        public void SwitchModeToRaid() => Record();
        public void CleanUpSwitchToRaidRequest() => Record();
        public void CleanUpScheduledSetup() => Record();

        /// <summary>
        /// CallerMemberName fills in the calling member's name; returning true lets callers chain
        /// it inside &amp;&amp; and ?: expressions.
        /// </summary>
        private bool Record([CallerMemberName] string call = null)
        {
            Calls.Add(call);
            return true;
        }
    }
}
