/*
 * Reads and writes UEFI firmware variables through kernel32: the storage controller's config
 * variable, BootOrder, and the Boot#### entries. Every Read and Write first enables the
 * system-environment privilege on the process token, and throws a SetupException if that fails.
 * Read returns null when the firmware call reports size 0. The properties that need a variable
 * turn that null into a Win32Exception. The setters read the variable first so that its
 * attributes, and for the config its other bytes, are kept.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using Interfaces.Core;
using Interfaces.Core.Uefi;
using SetupRST.Core;

namespace Core.Uefi
{
    /// <summary>
    /// Firmware variables through kernel32, with SeSystemEnvironmentPrivilege enabled first.
    /// </summary>
    public class UefiManager : IUefiManager
    {
        /// <summary>
        /// The firmware's config variable of the storage controller, and its vendor GUID.
        /// </summary>
        public const string RstConfigVariableName = "StorageConfig";
        /// <summary>
        /// Given in the braced string form that the firmware variable functions take.
        /// </summary>
        public const string RstConfigVendorGuid = "{92C3C094-A1DF-43CC-A099-41D270106C76}";

        /// <summary>
        /// Bytes of the config variable (0 or 1): port remapping, and the switch-to-RAID request.
        /// </summary>
        private const int RemapEnableOffset = 0;
        /// <summary>
        /// The config getter reads both offsets, so a variable shorter than two bytes makes it
        /// throw an index exception.
        /// </summary>
        private const int SwitchToRaidOffset = 1;

        /// <summary>
        /// EFI_GLOBAL_VARIABLE, the vendor GUID of BootOrder and the Boot#### entries.
        /// </summary>
        private const string EfiGlobalVariableGuid = "{8BE4DF61-93CA-11D2-AA0D-00E098032B8C}";

        /// <summary>
        /// Compared with the value from GetFirmwareType; if the call itself fails, the check gives
        /// false.
        /// </summary>
        private const int FirmwareTypeUefi = 2;

        public bool CheckIfUefiBasedSystem() => GetFirmwareType(out var type) && type == FirmwareTypeUefi;

        /// <summary>
        /// Any failed read counts as absent, not only a missing variable, because Read returns null
        /// whenever the size is 0.
        /// </summary>
        public bool CheckIfRstConfigVariablePresent() => Read(RstConfigVariableName, RstConfigVendorGuid, out _) != null;

        public RstConfig RstConfig
        {
            get
            {
                // The parameterless Win32Exception takes the last error left by the firmware read.
                var data = Read(RstConfigVariableName, RstConfigVendorGuid, out _) ?? throw new Win32Exception();
                return new RstConfig { RemapEnable = data[RemapEnableOffset] != 0, SwitchToRaid = data[SwitchToRaidOffset] != 0 };
            }
            set
            {
                // The variable is written whole: the bytes that RstConfig does not hold stay as read.
                var data = Read(RstConfigVariableName, RstConfigVendorGuid, out var attributes) ?? throw new Win32Exception();
                // Any nonzero byte reads as true, and each flag is written back as exactly 1 or 0.
                data[RemapEnableOffset] = (byte)(value.RemapEnable ? 1 : 0);
                data[SwitchToRaidOffset] = (byte)(value.SwitchToRaid ? 1 : 0);
                // The attributes that were read are passed back unchanged.
                Write(RstConfigVariableName, RstConfigVendorGuid, data, attributes);
            }
        }

        public ushort[] BootOrder
        {
            get
            {
                var data = Read("BootOrder", EfiGlobalVariableGuid, out _) ?? throw new Win32Exception();
                // Each entry is two bytes, decoded with BitConverter in the machine's byte order.
                // Example: on a little-endian machine, bytes 01 00 03 00 give [1, 3]; an odd
                // trailing byte is dropped.
                return Enumerable.Range(0, data.Length / 2).Select(i => BitConverter.ToUInt16(data, i * 2)).ToArray();
            }
            set
            {
                // This read only supplies the current attributes, and its data is discarded.
                Read("BootOrder", EfiGlobalVariableGuid, out var attributes);
                // Example: on a little-endian machine, [3, 1] is written as bytes 03 00 01 00.
                Write("BootOrder", EfiGlobalVariableGuid, value.SelectMany(BitConverter.GetBytes).ToArray(), attributes);
            }
        }

        /// <summary>
        /// An EFI_LOAD_OPTION holds a UINT32 and a UINT16, then the description as a
        /// null-terminated UTF-16 string.
        /// </summary>
        public string GetBootEntryDescription(ushort number)
        {
            // The name uses four uppercase hex digits, so entry 10 is read as Boot000A.
            var data = Read($"Boot{number:X4}", EfiGlobalVariableGuid, out _) ?? throw new Win32Exception();
            // Skips the 6 bytes of the UINT32 and UINT16 and decodes the rest. That rest can
            // include data after the description, which the Substring cuts off at the first null.
            // If there is no null, IndexOf gives -1 and Substring throws.
            var description = System.Text.Encoding.Unicode.GetString(data, 6, data.Length - 6);
            return description.Substring(0, description.IndexOf('\0'));
        }

        /// <summary>
        /// Null when the variable is missing.
        /// </summary>
        private static byte[] Read(string name, string guid, out uint attributes)
        {
            EnablePrivilege();
            // A variable larger than 4096 bytes fails the read, and so also comes back as null.
            var buffer = new byte[4096];
            var size = GetFirmwareEnvironmentVariableEx(name, guid, buffer, (uint)buffer.Length, out attributes);
            if (size == 0)
            {
                return null;
            }
            // Trimmed to the size the firmware reported; example: a BootOrder holding one entry
            // leaves a 2-byte array.
            Array.Resize(ref buffer, (int)size);
            return buffer;
        }

        private static void Write(string name, string guid, byte[] data, uint attributes)
        {
            EnablePrivilege();
            // SetLastError on the import lets the parameterless Win32Exception report the firmware
            // call's error.
            if (!SetFirmwareEnvironmentVariableEx(name, guid, data, (uint)data.Length, attributes))
            {
                throw new Win32Exception();
            }
        }

        private static void EnablePrivilege()
        {
            // A single privilege entry; its LUID is filled in by the lookup below.
            var privileges = new TokenPrivileges { Count = 1, Attributes = SePrivilegeEnabled };
            // This failure is thrown before the try block, so there is no handle to close.
            if (!OpenProcessToken(GetCurrentProcess(), TokenAdjustPrivileges | TokenQuery, out var token))
            {
                throw new SetupException(InternalErrorCode.UefiManager_SetPrivilegeFailed, "Opening the process token failed");
            }
            try
            {
                // AdjustTokenPrivileges succeeds without assigning when the token lacks the
                // privilege; only the last error tells.
                if (!LookupPrivilegeValue(null, "SeSystemEnvironmentPrivilege", out privileges.Luid)
                    || !AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero)
                    || Marshal.GetLastWin32Error() != 0)
                {
                    throw new SetupException(InternalErrorCode.UefiManager_SetPrivilegeFailed,
                        "Enabling SeSystemEnvironmentPrivilege failed");
                }
            }
            finally
            {
                // Runs whether enabling the privilege succeeds or throws.
                CloseHandle(token);
            }
        }

        private const uint TokenAdjustPrivileges = 0x20;
        private const uint TokenQuery = 0x8;
        private const uint SePrivilegeEnabled = 0x2;

        /// <summary>
        /// Pack 4 puts the 64-bit LUID at offset 4, right after the count, matching the Windows
        /// TOKEN_PRIVILEGES layout with one LUID-and-attributes entry.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TokenPrivileges
        {
            public uint Count;
            /// <summary>
            /// The LUID is held as one 64-bit value, as LookupPrivilegeValue fills it.
            /// </summary>
            public long Luid;
            public uint Attributes;
        }

        [DllImport("kernel32.dll")]
        private static extern bool GetFirmwareType(out int firmwareType);

        /// <summary>
        /// The EntryPoint names the wide-character function, matching the Unicode string
        /// marshaling.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "GetFirmwareEnvironmentVariableExW")]
        private static extern uint GetFirmwareEnvironmentVariableEx(string lpName, string lpGuid, byte[] pBuffer, uint nSize, out uint pdwAttributes);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SetFirmwareEnvironmentVariableExW")]
        private static extern bool SetFirmwareEnvironmentVariableEx(string lpName, string lpGuid, byte[] pValue, uint nSize, uint dwAttributes);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, out long lpLuid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAllPrivileges,
            ref TokenPrivileges newState, uint bufferLength, IntPtr previousState, IntPtr returnLength);
    }
}
