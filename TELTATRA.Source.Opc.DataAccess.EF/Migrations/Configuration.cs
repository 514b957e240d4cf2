/*
 * Configures migrations for OpcModel to run automatically even when a schema change loses data,
 * and seeds nothing beyond setting resource cultures and logging.
 */
using System.Data.Entity.Migrations;
using TELTATRA.Source.Opc.Business.Resources;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Resources;
using TELTATRA.Source.Opc.DataAccess.EF.Entities;

namespace TELTATRA.Source.Opc.DataAccess.EF.Migrations
{
    using System.Data.Entity;

    public sealed class Configuration : DbMigrationsConfiguration<OpcModel>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            // With this set, an automatic migration may drop columns or tables and lose their data
            // instead of failing.
            AutomaticMigrationDataLossAllowed = true;
        }

        protected override void Seed(OpcModel context)
        {
            // Both resource classes get the culture first, so text they supply afterwards uses it;
            // SaveChanges then runs with no entities added here.
            var currentCulture = CultureManagerProgramData.CultureInfoAwaited;

            StringResources.Culture = currentCulture;
            OpcStringResources.Culture = currentCulture;

            //  This method will be called after migrating to the latest version.
            EventLogWriter.Singleton.WriteInformationToLog("Running seed method for OPC Data Access.", "");
            context.SaveChanges();
        }
    }
}
