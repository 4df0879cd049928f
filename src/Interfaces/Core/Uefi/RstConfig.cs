namespace Interfaces.Core.Uefi
{
    /// <summary>
    /// The firmware's RST config variable.
    /// </summary>
    public struct RstConfig
    {
        public bool RemapEnable { get; set; }
    }
}
