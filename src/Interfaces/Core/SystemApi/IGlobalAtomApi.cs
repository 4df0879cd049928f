namespace Interfaces.Core.SystemApi
{
    /// <summary>
    /// Global atoms: named values that live until Windows restarts.
    /// </summary>
    public interface IGlobalAtomApi
    {
        ushort Add(string name);

        /// <summary>
        /// 0 when no such atom exists.
        /// </summary>
        ushort Find(string name);

        void Delete(ushort atom);
    }
}
