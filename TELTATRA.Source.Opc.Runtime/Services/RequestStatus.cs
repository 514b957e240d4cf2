/*
 * Reports module health by running the license, SQL connection, hosted-service and configuration
 * checks in that order, each finishing before the next starts, and then returns HealthManager's
 * health status.
 */
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.ServiceBases;
using TELTATRA.Source.Opc.Runtime.Health;

namespace TELTATRA.Source.Opc.Runtime.Services
{
    public class RequestStatus : ModuleState
    {
        public override async Task<ModuleStatus> GetModuleHealthStatus()
        {
            await HealthManager.Singleton.CheckLicense();
            await HealthManager.Singleton.TestSqlConnection();

            // This check is synchronous and goes through the program's runtime host, between the
            // awaited SQL and configuration tests.
            Program.RuntimeHost.TestHostedServices();

            await HealthManager.Singleton.TestConfiguration();
            
            return HealthManager.Singleton.GetHealthStatus();
        }
    }

}
