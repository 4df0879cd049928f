/*
 * A setup procedure that takes the root folder to extract drivers into.
 */
namespace Interfaces.SetupProcedures
{
    public interface IExtractDriversSetupProcedure : ISetupProcedure
    {
        string DestinationRootDirectory { get; set; }
    }
}
