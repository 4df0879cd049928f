namespace Interfaces.Core.Uefi
{
    public interface IUefiManager
    {
        bool CheckIfUefiBasedSystem();
        bool CheckIfRstConfigVariablePresent();

        /// <summary>
        /// The firmware's RST config variable, read and written whole.
        /// </summary>
        RstConfig RstConfig { get; set; }

        /// <summary>
        /// The numbers of the Boot#### entries, first one boots first.
        /// </summary>
        ushort[] BootOrder { get; set; }

        /// <summary>
        /// The description of the Boot#### entry of the given number.
        /// </summary>
        string GetBootEntryDescription(ushort number);
    }
}
