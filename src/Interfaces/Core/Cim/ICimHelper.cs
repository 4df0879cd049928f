namespace Interfaces.Core.Cim
{
    public interface ICimHelper
    {
    }
}
