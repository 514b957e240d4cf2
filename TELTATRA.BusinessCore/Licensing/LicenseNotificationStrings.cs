/*
 * Builds the licence notices of a module by formatting resource strings with the module name. The
 * two other classes forward to these shared methods, so all three give the same text for the same
 * module.
 */
using TELTATRA.BusinessCore.Resources;

namespace TELTATRA.BusinessCore.Licensing
{
    /// <summary>
    /// The licence notices of a module.
    /// </summary>
    public static class LicenseNotificationStrings
    {
        /// <summary>
        /// The module name is the only argument, so a resource string with a placeholder above {0}
        /// makes string.Format throw FormatException.
        /// </summary>
        public static string ModuleNotLicensed(string module) => string.Format(StringResources.License_ModuleNotLicensed, module);

        public static string ModuleLicenseInViolation(string module) => string.Format(StringResources.License_ModuleLicenseInViolation, module);

        public static string ModuleEvaluationExpired(string module) => string.Format(StringResources.License_ModuleEvaluationExpired, module);
    }

    /// <summary>
    /// The licence notices of a module licensed through GE.
    /// </summary>
    public static class GELicenseNotificationStrings
    {
        /// <summary>
        /// This forwards to LicenseNotificationStrings, so changing a shared resource changes these
        /// notices too.
        /// </summary>
        public static string ModuleNotLicensed(string module) => LicenseNotificationStrings.ModuleNotLicensed(module);

        public static string ModuleLicenseInViolation(string module) => LicenseNotificationStrings.ModuleLicenseInViolation(module);

        public static string ModuleEvaluationExpired(string module) => LicenseNotificationStrings.ModuleEvaluationExpired(module);
    }

    /// <summary>
    /// The licence notices of a module licensed through Wonderware.
    /// </summary>
    public static class WonderwareLicenseStrings
    {
        /// <summary>
        /// The text is the same as from LicenseNotificationStrings.
        /// </summary>
        public static string ModuleNotLicensed(string module) => LicenseNotificationStrings.ModuleNotLicensed(module);

        public static string ModuleLicenseInViolation(string module) => LicenseNotificationStrings.ModuleLicenseInViolation(module);

        public static string ModuleEvaluationExpired(string module) => LicenseNotificationStrings.ModuleEvaluationExpired(module);
    }
}
