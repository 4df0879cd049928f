using System;

namespace Interfaces.Core
{
    /// <summary>
    /// A folder that only administrators can reach; Dispose deletes it and may be called again.
    /// </summary>
    public interface ISecureDirectory : IDisposable
    {
        string SecurePath { get; }
    }
}
