using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Core.DowngradeGuard;
using Core.EmbeddedResources;
using Core.LegacyUninstaller;
using Core.SystemApi;
using Interfaces.Core;
using Interfaces.Core.Driver;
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
    public class GuardTests
    {
        private readonly MemoryLogger _log = new MemoryLogger();
        private readonly FakeAtoms _atoms = new FakeAtoms();
        private readonly FakeMsi _msi = new FakeMsi();
        private readonly FakeRegistry _registry = new FakeRegistry();

        private bool RebootPending => new RebootPendingApi(_log, _atoms).IsRebootPending;

        private LegacyUninstaller Uninstaller => new LegacyUninstaller(_log, _msi, _atoms, "first", "second", "legacy");

        private DowngradeGuardAggregate Guard(ISecureDirectory directory) => new DowngradeGuardAggregate(
            new MsiDowngradeGuard(_log, () => directory, new EmbeddedResourceExtractor(_log), _msi, _atoms),
            new RegDowngradeGuard(_log, _registry));

        [Fact]
        public async Task RebootNeedingRunLeavesRebootPending()
        {
            var procedure = new FakeProcedure { Result = new SetupResult(true, true) };
            var repository = new SetupProceduresRepository(procedure, procedure, procedure, procedure, procedure, procedure, procedure);
            var model = new SetupModel(_log, new FakeSecureDirectory(), repository, new RebootPendingApi(_log, _atoms),
                new FakeDowngradeGuard(), new FakePlatformConfiguration());

            Assert.False(RebootPending);
            await model.RunSetup(new SetupConfig { ConfiguredMode = SetupMode.RaidComponents });

            Assert.True(RebootPending);
        }

        [Theory]
        [InlineData(null, null, true)]
        [InlineData("18.1.6.1039", "18.1.6.1039", true)]
        [InlineData("18.2.0.0", null, false)]
        [InlineData(null, "19.0", false)]
        public async Task GuardsAllowUnlessANewerVersionIsInstalled(string msiVersion, string regVersion, bool allowed)
        {
            if (msiVersion != null)
            {
                _msi.Related[MsiDowngradeGuard.UpgradeCode] = new List<string> { "{P}" };
                _msi.Versions["{P}"] = new Version(msiVersion);
            }
            _registry.Values["Version"] = regVersion;

            Assert.Equal(allowed, await Guard(null).IsAllowedAsync(PackageVersions.KitVersion));
        }

        [Fact]
        public async Task InstalledGuardsRefuseOlderKits()
        {
            var directory = new FakeSecureDirectory { SecurePath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName };
            _msi.Reboot = true;

            await Guard(directory).InstallAsync();

            Assert.Equal(new List<string> { Path.Combine(directory.SecurePath, "guard.msi") }, _msi.Installed);
            Assert.Equal(1, directory.Disposals);
            Assert.True(RebootPending);
            Assert.False(await Guard(null).IsAllowedAsync(new Version(18, 0)));
            Directory.Delete(directory.SecurePath, true);
        }

        [Theory]
        [InlineData(0, false)]
        [InlineData(1, false)]
        [InlineData(1, true)]
        public async Task CleanAllRemovesEveryProductOfBothCodes(int count, bool reboot)
        {
            var products = Enumerable.Repeat("{P}", count).ToList();
            _msi.Related["second"] = products;
            _msi.Reboot = reboot;

            await Uninstaller.CleanAll();

            Assert.Equal(products, _msi.Removed);
            Assert.Equal(reboot, RebootPending);
        }

        [Theory]
        [InlineData(false, true, false)]
        [InlineData(true, false, false)]
        [InlineData(true, true, true)]
        public async Task RaidSetupEnablesRemappingWhenTheFirmwareOffersIt(bool uefi, bool present, bool remap)
        {
            var firmware = new FakeUefi { IsUefi = uefi, IsPresent = present };

            await new RaidSetup(firmware, Uninstaller).Run();

            Assert.Equal(remap, firmware.RstConfig.RemapEnable);
        }

        private class RaidSetup : RaidSetupProcedure
        {
            public RaidSetup(IUefiManager uefi, ILegacyUninstaller uninstaller)
                : base(new MemoryLogger(), new FakeInfRepository(), uninstaller, uninstaller, new FakeMethods(), new FakeDowngradeGuard(), uefi)
            {
            }

            public Task<ISetupResult> Run() => RunSetupCore(new FakeProgress());
        }

        public class FakeAtoms : IGlobalAtomApi
        {
            private readonly List<string> _atoms = new List<string>();

            public ushort Add(string name)
            {
                _atoms.Add(name);
                return Find(name);
            }

            public ushort Find(string name) => (ushort)(_atoms.IndexOf(name) + 1);
            public void Delete(ushort atom) => _atoms.RemoveAt(atom - 1);
        }

        public class FakeMsi : IMsiApi
        {
            public Dictionary<string, List<string>> Related = new Dictionary<string, List<string>>();
            public Dictionary<string, Version> Versions = new Dictionary<string, Version>();
            public List<string> Installed = new List<string>(), Removed = new List<string>();
            public bool Reboot;

            public IEnumerable<string> GetRelatedProducts(string code) => Related.TryGetValue(code, out var p) ? p : new List<string>();
            public Version GetProductVersion(string product) => Versions[product];
            public bool InstallPackage(string path) => Add(Installed, File.Exists(path) ? path : null);
            public bool RemoveProduct(string product) => Add(Removed, product);

            private bool Add(List<string> list, string item)
            {
                list.Add(item);
                return Reboot;
            }
        }

        public class FakeRegistry : IRegistryApi
        {
            public Dictionary<string, object> Values = new Dictionary<string, object>();

            public void SetValue(RegistryRootKeyName root, string key, string name, object value, RegistryApiValueKind kind) => Values[name] = value;
            public object GetValue(RegistryRootKeyName root, string key, string name) => Values.TryGetValue(name, out var v) ? v : null;
        }

        public class FakeUefi : IUefiManager
        {
            public bool IsUefi = true, IsPresent = true;
            public RstConfig RstConfig { get; set; }

            public bool CheckIfUefiBasedSystem() => IsUefi;
            public bool CheckIfRstConfigVariablePresent() => IsPresent;
        }

        public class FakeInfRepository : IInfRepository
        {
            public IInfDocument RaidInfDocument => null;
            public IInfDocument AhciInfDocument => null;
            public IInfDocument VmdInfDocument => null;
            public IInfDocument HsaComponentInfDocument => null;
            public IInfDocument HsaExtensionInfDocument => null;
            public IInfDocument PinningComponentInfDocument => null;
            public void Load(IDriverRepository driverRepository) { }
        }

        public class FakeMethods : IBaseSetupProcedureMethods
        {
            public int Steps;

            private Task<ISetupResult> Ok()
            {
                Steps++;
                return Task.FromResult<ISetupResult>(new SetupResult(true, false));
            }

            public Task<ISetupResult> TryInstallDriver(IInfDocument i, IProgress<int> p, bool forceOnDevice, bool checkDeviceExist) => Ok();
            public Task<ISetupResult> TryInjectDriver(IInfDocument i, IProgress<int> p) => Ok();
            public Task<ISetupResult> TrySetSystemOnBatteryRegistry(IInfDocument i) => Ok();
            public Task<ISetupResult> TrySetMupComponentRegistry() => Ok();
            public Task<ISetupResult> TryInstallPinningComponent(IInfDocument i, IProgress<int> p) => Ok();
            public Task<ISetupResult> TryInstallHsaExtension(IInfDocument i, IProgress<int> p) => Ok();
            public Task<ISetupResult> TryInstallHsaComponent(IInfDocument i, IProgress<int> p) => Ok();
            public Task SetInstalledVersionRegistry() => Ok();
        }

        public class FakeProgress : ICumulatedProgress
        {
            public IProgress<int> Get(int from, int to) => this;
            public void Report(int value) { }
        }
    }
}
