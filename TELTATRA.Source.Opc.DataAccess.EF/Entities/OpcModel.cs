/*
 * Declares the Entity Framework 6 context for the OPC module, one DbSet per entity table, and
 * points it at the connection string produced by ConnectionStringProvider rather than the
 * configured text.
 */
using System.Data.Entity;
using TELTATRA.Source.Opc.DataAccess.EF.DatabaseInitializer;

namespace TELTATRA.Source.Opc.DataAccess.EF.Entities
{
    public class OpcModel : DbContext
    {
        public virtual DbSet<ModuleInformationEntity> ModuleInformationEntities { get; set; }

        public virtual DbSet<ServiceInformationEntity> ServiceInformationEntities { get; set; }

        public virtual DbSet<SourceEntity> SourceEntities { get; set; }

        public virtual DbSet<WatchdogEntity> WatchdogEntities { get; set; }

        public virtual DbSet<HealthAlarmEntity> HealthAlarmEntities { get; set; }

        public virtual DbSet<WatchdogToLabelEntity> WatchdogToLabelEntities { get; set; }
        
        public virtual DbSet<HealthAlarmToLabelEntity> HealthAlarmToLabelEntities { get; set; }

        public virtual DbSet<CommonCertificateEntity> CommonCertificateEntities { get; set; }







        public virtual DbSet<ItemToLabelEntity> ItemToLabelEntities { get; set; }

        public virtual DbSet<ItemEntity> ItemEntities { get; set; }

        public virtual DbSet<AlarmDetailsEntity> AlarmDetailsEntities { get; set; }
        public OpcModel()
            : base("name=OpcModel")
        {
            // base("name=OpcModel") needs a connection string of that name in the config file; its
            // text is then replaced by the provider's modified version before any query runs.
            Database.Connection.ConnectionString = ConnectionStringProvider.ModifyConnectionString();
        }
        /// <summary>
        /// Static, so one provider serves every context; as a static field initializer it is set
        /// before the constructor first reads it, whatever its place in the class.
        /// </summary>
        private static readonly ConnectionStringProvider ConnectionStringProvider = new ConnectionStringProvider();
    }
}
