/*
 * Builds one result from one argument; TResult is covariant and TArg contravariant.
 */
namespace Interfaces
{
    public interface IFactory<out TResult, in TArg>
    {
        TResult Create(TArg args);
    }
}
