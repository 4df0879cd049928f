using System;

namespace Interfaces.SetupProcedures
{
    /// <summary>
    /// Progress of a whole run; Get gives a step's progress that fills one range of it.
    /// </summary>
    public interface ICumulatedProgress : IProgress<int>
    {
        /// <summary>
        /// The step's 0 to 100 maps onto from to to of the whole.
        /// </summary>
        IProgress<int> Get(int from, int to);
    }
}
