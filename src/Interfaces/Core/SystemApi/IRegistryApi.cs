namespace Interfaces.Core.SystemApi
{
    public interface IRegistryApi
    {
        /// <summary>
        /// A null valueName writes the key's default value; a bool written as DWord is 1 or 0.
        /// </summary>
        void SetValue(RegistryRootKeyName root, string keyPath, string valueName, object value, RegistryApiValueKind kind);

        /// <summary>
        /// Null when the key or the value is missing.
        /// </summary>
        object GetValue(RegistryRootKeyName root, string keyPath, string valueName);
    }
}
