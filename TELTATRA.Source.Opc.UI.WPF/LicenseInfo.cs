using TELTATRA.PresentationCore.Licensing;
using TELTATRA.Source.Opc.Business.Licensing;

namespace TELTATRA.Source.Opc.UI.WPF
{
    /// <summary>
    /// Module license constraints singleton used by UI license providers.
    /// </summary>
    public class LicenseInfo : LicenseInfoBase<LicenseView>
    {
        /// <summary>Singleton instance.</summary>
        public static LicenseInfo Singleton => _instance;
        /// <summary>
        /// The private constructor makes Singleton the only instance, created once when the type is
        /// first used.
        /// </summary>
        private LicenseInfo() { }
        private static readonly LicenseInfo _instance = new();
    }
}
