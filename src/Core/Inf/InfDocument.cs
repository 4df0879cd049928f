using System;
using System.Collections.Generic;
using Interfaces.Core.Inf;

namespace Core.Inf
{
    public class InfDocument : IInfDocument
    {
        public InfDocument(string path)
        {
        }

        public string Name => throw new NotImplementedException("issue 4");
        public string Path => throw new NotImplementedException("issue 4");
        public string CatFile => throw new NotImplementedException("issue 4");
        public IEnumerable<string> DriverFiles => throw new NotImplementedException("issue 4");
        public IEnumerable<string> HardwareIds => throw new NotImplementedException("issue 4");
    }
}
