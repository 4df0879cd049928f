/*
 * Load must run before the document properties are read, and until then they stay null. For each
 * driver bundle, Load joins the bundle's folder with a fixed INF name and asks the factory for a
 * document at that path. The legacy driver bundle supplies both the AHCI and the RAID INF. A
 * document that is the concrete InfDocument gets the shared parser assigned, and any other
 * document is returned exactly as the factory made it. Whether the file exists is not checked
 * here.
 */
using System;
using Interfaces.Core.Driver;
using Interfaces.Core.Inf;
using Interfaces.Core.SystemApi;

namespace Core.Inf
{
    /// <summary>
    /// Serves the INF documents at the root of the loaded bundles' folders.
    /// </summary>
    public class InfRepository : IInfRepository
    {
        private readonly Func<string, IInfDocument> _documentFactory;
        private readonly IInfParser _parser;
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// The documents that the factory makes are parsed through the given parser.
        /// </summary>
        public InfRepository(Func<string, IInfDocument> documentFactory, IInfParser parser, IFileSystem fileSystem)
        {
            _documentFactory = documentFactory;
            _parser = parser;
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// Each of these properties is set only by Load, and another call to Load replaces all six.
        /// </summary>
        public IInfDocument RaidInfDocument { get; private set; }
        public IInfDocument AhciInfDocument { get; private set; }
        public IInfDocument VmdInfDocument { get; private set; }
        public IInfDocument HsaComponentInfDocument { get; private set; }
        public IInfDocument HsaExtensionInfDocument { get; private set; }
        public IInfDocument PinningComponentInfDocument { get; private set; }

        public void Load(IDriverRepository driverRepository)
        {
            VmdInfDocument = Find(driverRepository.VmdDriver, "vmd.inf");
            AhciInfDocument = Find(driverRepository.LegacyDriver, "ahci.inf");
            RaidInfDocument = Find(driverRepository.LegacyDriver, "raid.inf");
            HsaComponentInfDocument = Find(driverRepository.HsaComponent, "hsacomponent.inf");
            HsaExtensionInfDocument = Find(driverRepository.HsaExtension, "hsaextension.inf");
            PinningComponentInfDocument = Find(driverRepository.PinningComponent, "pinning.inf");
        }

        private IInfDocument Find(IDriverBundle bundle, string infName)
        {
            var document = _documentFactory(_fileSystem.Path.Combine(bundle.Path, infName));
            // The parser is assigned after construction because the factory takes only a path; a
            // document of another type gets no parser from here.
            if (document is InfDocument infDocument)
            {
                infDocument.Parser = _parser;
            }

            return document;
        }
    }
}
