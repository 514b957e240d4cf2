using System.Configuration;

namespace TELTATRA.Source.Opc.Business
{
    /// <summary>
    /// Who this module is: its system, peer group and name, and where its DALs are, from the
    /// program's appSettings of the same names, with defaults.
    /// </summary>
    public static class ModuleInfo
    {
        // A member named System hides the System namespace inside this class.
        public static string System { get; } = Setting(nameof(System), "TELTATRA");

        public static string PeerGroup { get; } = Setting(nameof(PeerGroup), "Default");

        public static string ModuleFriendlyName { get; } = Setting(nameof(ModuleFriendlyName), "OPC Data Access");

        /// <summary>
        /// The assembly-qualified name of the module's DAL factory.
        /// </summary>
        public static string DalFactoryType { get; } = Setting(nameof(DalFactoryType), "TELTATRA.Source.Opc.DataAccess.EF.DalFactory, TELTATRA.Source.Opc.DataAccess.EF");

        private static string Setting(string key, string defaultValue) => ConfigurationManager.AppSettings[key] ?? defaultValue;
    }
}
