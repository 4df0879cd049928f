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
    }
}
