using System;
using Interfaces.Core.Uefi;

namespace Core.Uefi
{
    public class UefiManager : IUefiManager
    {
        public bool CheckIfUefiBasedSystem() => throw new NotImplementedException("issue 6");

        public bool CheckIfRstConfigVariablePresent() => throw new NotImplementedException("issue 6");

        public RstConfig RstConfig
        {
            get => throw new NotImplementedException("issue 6");
            set => throw new NotImplementedException("issue 6");
        }
    }
}
