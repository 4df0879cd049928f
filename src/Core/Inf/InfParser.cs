using Interfaces.Core.Inf;
using Interfaces.Core.SystemApi;

namespace Core.Inf
{
    public class InfParser : IInfParser
    {
        public InfParser(IFileSystem fileSystem)
        {
        }
    }
}
