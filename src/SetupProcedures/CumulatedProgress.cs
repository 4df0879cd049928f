using System;
using Interfaces.SetupProcedures;

namespace SetupRST.SetupProcedures
{
    /// <summary>
    /// Maps the 0 to 100 reported here onto the range from to to of the wrapped progress.
    /// </summary>
    public class CumulatedProgress : ICumulatedProgress
    {
        private readonly IProgress<int> _progress;
        private readonly int _from;
        private readonly int _to;

        public CumulatedProgress(IProgress<int> progress, int from = 0, int to = 100)
        {
            _progress = progress;
            _from = from;
            _to = to;
        }

        public IProgress<int> Get(int from, int to) => new CumulatedProgress(this, from, to);

        public void Report(int value) => _progress.Report(_from + value * (_to - _from) / 100);
    }
}
