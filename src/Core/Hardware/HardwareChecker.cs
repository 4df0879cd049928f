using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Interfaces.Core.Cim;
using Interfaces.Core.Hardware;
using Interfaces.Logging;

namespace Core.Hardware
{
    public class HardwareChecker : IHardwareChecker
    {
        public HardwareChecker(ILogger logger, ICimHelper cimHelper)
        {
        }

        public Task<IEnumerable<IDevice>> GetDevicesAsync() => throw new NotImplementedException("issue 5");
    }
}
