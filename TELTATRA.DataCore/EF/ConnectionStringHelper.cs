using System.Configuration;
using System.Data.Common;

namespace TELTATRA.DataCore.EF
{
    /// <summary>
    /// The connection string of a module's database: the program's configured one of the model, whose
    /// data source file is named after the module's database, in the same folder and with the same
    /// extension (data source=|DataDirectory|/OPC.db becomes |DataDirectory|/&lt;databaseName&gt;.db).
    /// </summary>
    public class ConnectionStringHelper
    {
        private const string DataSource = "data source";

        private readonly string _databaseName;
        private readonly string _modelName;

        /// <param name="databaseName">The module's database, e.g. "{System}.{PeerGroup}.OPC".</param>
        /// <param name="modelName">The name of the connection string in the program's config.</param>
        public ConnectionStringHelper(string databaseName, string modelName)
        {
            _databaseName = databaseName;
            _modelName = modelName;
        }

        /// <summary>
        /// The settings with the module's database.
        /// </summary>
        /// <param name="settings">The settings to start from; null for the program config's one of the model.</param>
        public ConnectionStringSettings ConnectionString(ConnectionStringSettings settings = null)
        {
            settings = settings ?? ConfigurationManager.ConnectionStrings[_modelName]
                       ?? throw new ConfigurationErrorsException($"The program's config has no connection string named {_modelName}.");
            var builder = new DbConnectionStringBuilder { ConnectionString = settings.ConnectionString };
            if (!(builder.TryGetValue(DataSource, out var value) && value is string path))
            {
                throw new ConfigurationErrorsException($"The connection string {settings.Name} has no {DataSource}.");
            }

            var folder = path.Substring(0, path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            var file = path.Substring(folder.Length);
            var dot = file.LastIndexOf('.');
            builder[DataSource] = folder + _databaseName + (dot < 0 ? string.Empty : file.Substring(dot));
            return new ConnectionStringSettings(settings.Name, builder.ConnectionString, settings.ProviderName);
        }

        /// <summary>
        /// The connection string text with the module's database.
        /// </summary>
        /// <param name="settings">The settings to start from; null for the program config's one of the model.</param>
        public string ModifyConnectionString(ConnectionStringSettings settings = null) => ConnectionString(settings).ConnectionString;
    }
}
