/*
 * Checks how ErrorCodesHandler separates fatal codes from warnings, turns warnings into template
 * names, and maps exceptions or codes to localized texts in Resources, falling back to a generic
 * text. The last test walks every InternalErrorCode value and checks that each
 * ResourceKeyAttribute names a real property on Resources, so a key with no text fails here and
 * not at run time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interfaces.Core;
using Localization.Languages;
using SetupRST.Core;
using SetupRST.Utils;
using Xunit;

namespace SetupRST.Tests
{
    public class ErrorCodesHandlerTests
    {
        private readonly ErrorCodesHandler _handler = new ErrorCodesHandler();

        [Fact]
        public void FatalErrorsLeaveWarningsOut()
        {
            var errors = new[]
            {
                InternalErrorCode.SetupProcedure_DriverInjectionFailed,
                InternalErrorCode.Setup_InstallationFailed,
                InternalErrorCode.SetupProcedure_MupComponentRegistrySettingFailed,
                InternalErrorCode.Setup_InstallationFailed
            };

            // Duplicates are kept in input order: both Setup_InstallationFailed entries come back,
            // and the two warning codes are dropped.
            Assert.Equal(new List<InternalErrorCode> { InternalErrorCode.Setup_InstallationFailed, InternalErrorCode.Setup_InstallationFailed },
                _handler.GetFatalErrors(errors).ToList());
        }

        [Fact]
        public void OnlyWarningsWithUserMessageGetTemplates()
        {
            var errors = new[]
            {
                InternalErrorCode.SetupProcedure_DriverInjectionFailed,
                InternalErrorCode.SetupProcedure_MupComponentRegistrySettingFailed,
                InternalErrorCode.Setup_InstallationFailed
            };

            // Only the driver-injection warning has a template. The registry-setting warning has
            // none, and the fatal code never yields one.
            Assert.Equal(new[] { "WARNING_DRIVER_INJECTION" }, _handler.GetFilteredWarningsDataTemplates(errors));
        }

        [Fact]
        public void MessageComesFromTheCodesResourceKey()
        {
            var exception = new SetupException(InternalErrorCode.RaidSwitch_AhciControllerNotFound, "no controller");

            Assert.Equal(Resources.ERROR_AHCI_CONTROLLER_NOT_FOUND, _handler.GetUserFriendlyMessage(exception));
        }

        [Fact]
        public void MessageFallsBackToGenericText()
        {
            Assert.Equal(Resources.ERROR_GENERIC, _handler.GetUserFriendlyMessage(new InvalidOperationException()));
            // A bare code with no resource key takes the same fallback as an exception that
            // carries no code.
            Assert.Equal(Resources.ERROR_GENERIC,
                _handler.GetUserFriendlyMessage(InternalErrorCode.SetupProcedure_MupComponentRegistrySettingFailed));
        }

        [Fact]
        public void EveryResourceKeyNamesAText()
        {
            // The pattern match skips codes without the attribute. Only a key with no matching
            // static property on Resources ends up in the list.
            var missing = Enum.GetValues(typeof(InternalErrorCode)).Cast<InternalErrorCode>()
                .Where(c => c.GetAttribute<ResourceKeyAttribute>() is ResourceKeyAttribute a
                    && typeof(Resources).GetProperty(a.ResourceKey) == null);

            Assert.Empty(missing);
        }
    }
}
