namespace Interfaces.Core.Uefi
{
    /// <summary>
    /// The firmware's RST config variable.
    /// </summary>
    public struct RstConfig
    {
        public bool RemapEnable { get; set; }

        /// <summary>
        /// Asks the firmware to switch the controller to RAID at the next boot.
        /// </summary>
        public bool SwitchToRaid { get; set; }
    }
}
