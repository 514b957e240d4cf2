/*
 * Ties OpcModel to the migrations Configuration through DatabaseInitializerBase and passes the
 * module's friendly name to the base constructor.
 */
using TELTATRA.DataCore.EF;
using TELTATRA.Source.Opc.Business;
using TELTATRA.Source.Opc.DataAccess.EF.Entities;

namespace TELTATRA.Source.Opc.DataAccess.EF.DatabaseInitializer
{
    public class DatabaseInitializer : DatabaseInitializerBase<OpcModel, Migrations.Configuration>
    {
        public DatabaseInitializer() : base(ModuleInfo.ModuleFriendlyName)
        {
        }
    }
}
