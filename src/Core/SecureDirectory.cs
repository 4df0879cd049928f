using System;
using Interfaces.Core;
using Interfaces.Core.SystemApi;

namespace Core
{
    public class SecureDirectory : ISecureDirectory
    {
        public SecureDirectory(IFileSystem fileSystem)
        {
        }

        public SecureDirectory(IFileSystem fileSystem, string path)
        {
        }

        public string SecurePath => throw new NotImplementedException("issue 3");

        public void Dispose()
        {
            throw new NotImplementedException("issue 3");
        }
    }
}
