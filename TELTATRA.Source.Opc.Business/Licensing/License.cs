using System;
using System.Threading.Tasks;
using Csla;
using TELTATRA.BusinessCore.Licensing;

namespace TELTATRA.Source.Opc.Business.Licensing
{
    /// <summary>
    /// The OPC module's licence, as the Core's licence service grants it.
    /// </summary>
    public class License : LicenseBase
    {
        public static License Instance { get; } = new License();

        public override string ModuleFriendlyName => ModuleInfo.ModuleFriendlyName;
    }

    /// <summary>
    /// The module's licence as the configuration screens see it, asked of the Core by the app server.
    /// </summary>
    [Serializable]
    public class LicenseView : ReadOnlyBase<LicenseView>
    {
        public static readonly PropertyInfo<uint> ServerLimitProperty = RegisterProperty<uint>(c => c.ServerLimit);

        /// <summary>
        /// How many sources may be stored.
        /// </summary>
        public uint ServerLimit => GetProperty(ServerLimitProperty);

        protected async Task DataPortal_Fetch()
        {
            await License.Instance.LoadLocalLicense();
            LoadProperty(ServerLimitProperty, (uint)Math.Max(0, License.Instance.ServerLimit));
        }
    }

    /// <summary>
    /// Whether the licence, asked anew of the Core, allows storing sources.
    /// </summary>
    public static class CardinalityHelper
    {
        /// <summary>
        /// Allowed while the module is licensed and the sources stored are fewer than its limit.
        /// </summary>
        public static async Task<bool> IsInsertAllowed(int currentRecordCount)
        {
            await License.Instance.LoadLocalLicense();
            return License.Instance.IsLicensed && currentRecordCount < License.Instance.ServerLimit;
        }

        /// <summary>
        /// Allowed while the module is licensed.
        /// </summary>
        public static async Task<bool> IsUpdateAllowed()
        {
            await License.Instance.LoadLocalLicense();
            return License.Instance.IsLicensed;
        }
    }
}
