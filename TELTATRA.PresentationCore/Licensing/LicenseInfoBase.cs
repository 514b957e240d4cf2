using System;
using Csla;
using TELTATRA.BusinessCore.Helpers;

namespace TELTATRA.PresentationCore.Licensing
{
    /// <summary>
    /// A module's licence as its screens see it: the licence view, fetched through the data portal
    /// from the module's licence object on the app server the first time it is read. When it
    /// cannot be fetched the screens get an empty view, which grants nothing.
    /// </summary>
    public abstract class LicenseInfoBase<TLicense> where TLicense : class
    {
        private readonly Lazy<TLicense> _license = new Lazy<TLicense>(Fetch);

        protected LicenseInfoBase()
        {
        }

        public TLicense License => _license.Value;

        private static TLicense Fetch()
        {
            try
            {
                return DataPortal.Fetch<TLicense>();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, LogType.Warning, message: $"The {typeof(TLicense).Name} could not be fetched; the module is not licensed.");
                return (TLicense)Activator.CreateInstance(typeof(TLicense), true);
            }
        }
    }
}
