using System;
using Interfaces.Core.Driver;
using Interfaces.Core.Inf;
using Interfaces.Core.SystemApi;

namespace Core.Inf
{
    public class InfRepository : IInfRepository
    {
        public InfRepository(Func<string, IInfDocument> documentFactory, IInfParser parser, IFileSystem fileSystem)
        {
        }

        public IInfDocument RaidInfDocument => throw new NotImplementedException("issue 4");
        public IInfDocument AhciInfDocument => throw new NotImplementedException("issue 4");
        public IInfDocument VmdInfDocument => throw new NotImplementedException("issue 4");
        public IInfDocument HsaComponentInfDocument => throw new NotImplementedException("issue 4");
        public IInfDocument HsaExtensionInfDocument => throw new NotImplementedException("issue 4");
        public IInfDocument PinningComponentInfDocument => throw new NotImplementedException("issue 4");

        public void Load(IDriverRepository driverRepository) => throw new NotImplementedException("issue 4");
    }
}
