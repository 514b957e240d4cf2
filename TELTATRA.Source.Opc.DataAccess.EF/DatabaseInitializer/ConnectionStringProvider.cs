/*
 * Supplies the OpcModel connection string by passing both calls to one ConnectionStringHelper
 * built from the module's system and peer-group names with an OPC suffix and the model name
 * OpcModel.
 */
using System.Configuration;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.DataCore.EF;
using TELTATRA.Source.Opc.Business;

namespace TELTATRA.Source.Opc.DataAccess.EF.DatabaseInitializer
{
    public class ConnectionStringProvider : IConnectionStringProvider
    {
        #region Members

        public const string ModelName = "OpcModel";

        /// <summary>
        /// Built from the same interpolated text as the helper's database name but kept apart from
        /// it, so assigning this public field does not change what the helper returns.
        /// </summary>
        public string DatabaseName = $"{ModuleInfo.System}.{ModuleInfo.PeerGroup}.OPC";

        #endregion

        #region Fields

        private readonly ConnectionStringHelper _connectionStringHelper = new ConnectionStringHelper($"{ModuleInfo.System}.{ModuleInfo.PeerGroup}.OPC", ModelName);

        #endregion

        public ConnectionStringSettings ConnectionString(ConnectionStringSettings settings = null)
        {
            return _connectionStringHelper.ConnectionString(settings);
        }

        public string ModifyConnectionString(ConnectionStringSettings settings = null)
        {
            return _connectionStringHelper.ModifyConnectionString(settings);
        }
    }
}
