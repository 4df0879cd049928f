using Interfaces.Core;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace Core.SystemApi
{
    /// <summary>
    /// A reboot is pending while the named global atom exists: the atom lives until Windows
    /// restarts.
    /// </summary>
    public class RebootPendingApi : IRebootPendingApi
    {
        /// <summary>
        /// Also added by whatever else leaves a reboot pending (legacy removal, guard install).
        /// </summary>
        public const string AtomName = "SetupRST_RebootPending";

        private readonly ILogger _logger;
        private readonly IGlobalAtomApi _globalAtomApi;

        public RebootPendingApi(ILogger logger, IGlobalAtomApi globalAtomApi)
        {
            _logger = logger;
            _globalAtomApi = globalAtomApi;
        }

        public bool IsRebootPending
        {
            get => _globalAtomApi.Find(AtomName) != 0;
            set
            {
                _logger.Info($"Setting reboot pending: {value}");
                if (value)
                {
                    _globalAtomApi.Add(AtomName);
                }
                else
                {
                    _globalAtomApi.Delete(_globalAtomApi.Find(AtomName));
                }
            }
        }
    }
}
