namespace Interfaces.Core.SystemApi
{
    public interface IMsiApi
    {
    }
}
