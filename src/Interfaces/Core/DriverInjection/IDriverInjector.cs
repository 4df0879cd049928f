using System;
using System.Threading.Tasks;
using Interfaces.Core.Inf;

namespace Interfaces.Core.DriverInjection
{
    public interface IDriverInjector
    {
        /// <summary>
        /// Adds the driver to the Windows recovery image.
        /// </summary>
        Task InjectDriverToRecoveryPartitionsAsync(IInfDocument infDocument, IProgress<int> progress);
    }
}
