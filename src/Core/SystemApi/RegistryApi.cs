/*
 * SetValue turns a bool into 1 or 0, creates the key if it is missing, and writes either a DWORD
 * or a string. GetValue opens the key read-only and returns the raw value. The root argument does
 * not change which hive is used.
 */
using Interfaces.Core.SystemApi;
using Microsoft.Win32;

namespace Core.SystemApi
{
    /// <summary>
    /// Registry values through Microsoft.Win32.Registry; LocalMachine is the only root.
    /// </summary>
    public class RegistryApi : IRegistryApi
    {
        public void SetValue(RegistryRootKeyName root, string keyPath, string valueName, object value, RegistryApiValueKind kind)
        {
            if (value is bool flag)
            {
                // A bool is converted before writing so that it is stored as 1 or 0.
                value = flag ? 1 : 0;
            }
            using (var key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                // Any kind other than DWord is written as a string.
                key.SetValue(valueName, value, kind == RegistryApiValueKind.DWord ? RegistryValueKind.DWord : RegistryValueKind.String);
            }
        }

        public object GetValue(RegistryRootKeyName root, string keyPath, string valueName)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                // Null when either the key or the value is missing.
                return key?.GetValue(valueName);
            }
        }
    }
}
