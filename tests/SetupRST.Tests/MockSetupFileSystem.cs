using System.IO.Abstractions.TestingHelpers;
using Interfaces.Core.SystemApi;

namespace SetupRST.Tests
{
    /// <summary>
    /// An in-memory file system; it also keeps the ACLs that SecureDirectory sets.
    /// </summary>
    public class MockSetupFileSystem : MockFileSystem, IFileSystem
    {
    }
}
