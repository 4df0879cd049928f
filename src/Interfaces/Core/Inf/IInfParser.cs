namespace Interfaces.Core.Inf
{
    public interface IInfParser
    {
    }
}
