using System.Threading.Tasks;
using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.ServiceBases;

namespace TELTATRA.BusinessCore.Licensing
{
    /// <summary>
    /// A module's licence, as the Core's licence service grants it. Until the Core grants one,
    /// and whenever it cannot be asked, the module is not licensed and may use nothing.
    /// </summary>
    public abstract class LicenseBase
    {
        private LicenseData _license = new LicenseData();

        public abstract string ModuleFriendlyName { get; }

        public bool IsLicensed => _license.IsLicensed;

        public bool IsDemo => _license.IsDemo;

        public bool IsDemoExpired => _license.IsDemoExpired;

        public bool IsViolated => _license.IsViolated;

        public string ViolationMessages => _license.ViolationMessages;

        public int ServerLimit => _license.ServerLimit;

        public bool IsGELicenseType => false;

        public bool IsWonderwareLicenseType => false;

        /// <summary>
        /// Asks the Core for this module's licence.
        /// </summary>
        public async Task<GenericResult> LoadLocalLicense()
        {
            var module = ModuleState.CurrentModule;
            GenericResult<LicenseData> answer = null;
            var result = await new Invoker<ILicenseService, LicenseServiceClient>(new ModuleInformation(module?.System) { ModuleGroupType = ModuleGroupType.Core })
                .TryInvokePreferredAsync(async s => answer = await s.GetModuleLicense(module));
            _license = answer?.Succeeded == true && answer.Result != null ? answer.Result : new LicenseData { ViolationMessages = answer?.Error ?? result.Error };
            if (!IsLicensed)
            {
                Logger.Log(LogType.Warning, LicenseNotificationStrings.ModuleNotLicensed(ModuleFriendlyName) + " " + ViolationMessages);
            }

            return answer ?? result;
        }

        /// <summary>
        /// Reloads the licence so that its violation messages are current.
        /// </summary>
        public Task LoadLocalLicenseMessages() => LoadLocalLicense();
    }
}
