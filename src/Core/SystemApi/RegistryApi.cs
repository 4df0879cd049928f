using System;
using Interfaces.Core.SystemApi;

namespace Core.SystemApi
{
    public class RegistryApi : IRegistryApi
    {
        public void SetValue(RegistryRootKeyName root, string keyPath, string valueName, object value, RegistryApiValueKind kind) => throw new NotImplementedException("issue 5");

        public object GetValue(RegistryRootKeyName root, string keyPath, string valueName) => throw new NotImplementedException("issue 5");
    }
}
