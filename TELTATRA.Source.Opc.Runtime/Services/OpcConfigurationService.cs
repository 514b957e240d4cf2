using System;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Extensions;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.Source.Opc.Runtime.Contracts;
using TELTATRA.Source.Opc.Runtime.Managers;

namespace TELTATRA.Source.Opc.Runtime.Services
{
    /// <summary>
    /// Forwards configuration change notifications to the source manager. Each method checks its
    /// ids first. An invalid request is only logged as an error and the returned task completes
    /// normally, so the caller gets no exception and the manager is not told.
    /// </summary>
    public class OpcConfigurationService : IOpcConfigurationService
    {
        private ILogger _logger;
        private ISourceManager _sourceManager;

        /// <summary>
        /// Created on first access unless assigned before that, which lets a different logger be
        /// supplied.
        /// </summary>
        public ILogger Logger { get => _logger ?? (_logger = new RuntimeLogger()); set => _logger = value; }
        /// <summary>
        /// Defaults to SourceManager.Singleton on first access. Assigning a manager before the
        /// first call replaces it for this service instance only.
        /// </summary>
        public ISourceManager SourceManager { get => _sourceManager ?? (_sourceManager = Managers.SourceManager.Singleton); set => _sourceManager = value; }

        /// <summary>
        /// Informs the Source Manager that a new Source was created.
        /// </summary>
        /// <param name="id">Source Id.</param>
        /// <returns></returns>
        public async Task InformSourceCreated(Guid id)
        {
            Logger.LogTrace();
            if (id.IsEmpty())
                Logger.Log(LogType.Error, 0, "Source created was invoked with empty source id.");
            else
                await Run.Background(async () => await SourceManager.InformSourceCreated(id));
        }

        /// <summary>
        /// Informs the Source Manager that a Source was updated.
        /// </summary>
        /// <param name="id">Source Id.</param>
        /// <returns></returns>
        public async Task InformSourceUpdated(Guid id)
        {
            Logger.LogTrace();

            if (id.IsEmpty())
                Logger.Log(LogType.Error, 0, "Source updated was invoked with empty source id.");
            else
                await Run.Background(async () => await SourceManager.InformSourceUpdated(id));
        }

        /// <summary>
        /// Informs the Source Manager that a Source was deleted.
        /// </summary>
        /// <param name="id">Source Id.</param>
        /// <returns></returns>
        public async Task InformSourceDeleted(Guid id)
        {
            Logger.LogTrace();
            
            if (id.IsEmpty())
                Logger.Log(LogType.Error, 0, "Source deleted was invoked with empty source id.");
            else
                await Run.Background(async () => await SourceManager.InformSourceDeleted(id));
        }

        /// <summary>
        /// Informs the Source Manager that a Health Alarm Definition was updated.
        /// </summary>
        /// <param name="id">Health Alarm Id</param>
        /// <param name="sourceId">Source Id.</param>
        /// <returns></returns>
        public async Task InformHealthAlarmUpdated(Guid id, Guid sourceId)
        {
            Logger.LogTrace();

            // Both ids must be non-empty. One message covers either case, so the log does not say
            // which id was empty.
            if (id.IsEmpty() || sourceId.IsEmpty())
                Logger.Log(LogType.Error, 0, "HealthAlarm update was invoked with invalid HealthAlarm id or source id.");
            else
                await Run.Background(async () => await SourceManager.InformUpdateHealthAlarm(id, sourceId));
        }

        /// <summary>
        /// Informs the Source Manager that the Heartbeat value has changed
        /// </summary>
        /// <param name="sourceId">Source Id.</param>
        /// <returns></returns>
        public async Task InformHeartbeatUpdated(Guid sourceId)
        {
            Logger.LogTrace();
            if (sourceId.IsEmpty())
                Logger.Log(LogType.Error, 0, "Heartbeat update was invoked with invalid source id.");
            else
                await Run.Background(async () => await SourceManager.InformHeartbeatUpdated(sourceId));
        }

        /// <summary>
        /// Informs the Source Manager that a new Watchdog Definition was Created.
        /// </summary>
        /// <param name="id">Watchdog Id</param>
        /// <param name="sourceId">Source Id.</param>
        /// <returns></returns>
        public async Task InformWatchdogCreated(Guid id, Guid sourceId)
        {
            Logger.LogTrace();

            if (id.IsEmpty() || sourceId.IsEmpty())
                Logger.Log(LogType.Error, 0, "Watchdog Creation was invoked with invalid watchdog id or source id.");
            else
                await Run.Background(async () => await SourceManager.InformWatchdogCreated(id, sourceId));
        }

        /// <summary>
        /// Informs the Source Manager that a Watchdog Definition was Updated.
        /// </summary>
        /// <param name="id">Watchdog Id</param>
        /// <param name="sourceId">Source Id.</param>
        /// <returns></returns>
        public async Task InformWatchdogUpdated(Guid id, Guid sourceId)
        {
            Logger.LogTrace();

            if (id.IsEmpty() || sourceId.IsEmpty() )
                Logger.Log(LogType.Error, 0, "Watchdog Update was invoked with invalid watchdog id or source id.");
            else
                await Run.Background(async () => await SourceManager.InformWatchdogUpdated(id, sourceId));
        }

        /// <summary>
        /// Informs the Source Manager that a Watchdog Definition was Deleted.
        /// </summary>
        /// <param name="id">Watchdog Id</param>
        /// <param name="sourceId">Source Id.</param>
        /// <returns></returns>
        public async Task InformWatchdogDeleted(Guid id, Guid sourceId)
        {
            Logger.LogTrace();
            if (id.IsEmpty() || sourceId.IsEmpty())
                Logger.Log(LogType.Error, 0, "Watchdog Deletion was invoked with invalid watchdog id or source id.");
            else
                await Run.Background(async () => await SourceManager.InformWatchdogDeleted(id, sourceId));
        }

        /// <summary>
        /// Informs the Source Manager that the Common Certificate Acceptance Policy was updated.
        /// </summary>
        /// <returns></returns>
        public async Task InformCertificateAcceptancePolicyUpdated()
        {
            Logger.LogTrace();
            // This notification takes no id, so there is nothing to validate and the manager is
            // always informed.
            await Run.Background( async () => await SourceManager.InformCommonCertificateAcceptancePolicyUpdated());
        }

        /// <summary>
        /// Informs the Source Manager that OPCItems have been updated
        /// </summary>
        /// <param name="sourceId">Source Id</param>
        /// <returns></returns>
        public async Task InformItemsUpdated(Guid sourceId)
        {
            Logger.LogTrace();
            if(sourceId.IsEmpty())
                Logger.Log(LogType.Error, 0, "Items updated was invoked with an empty Source id.");
            else
                await Run.Background(async () => await SourceManager.InformItemsUpdated(sourceId));
        }

        /// <summary>
        /// Informs the Source Manager that ab OPCItem has been deleted.
        /// </summary>
        /// <param name="itemId">OPCItem id.</param>
        /// <param name="sourceId">Source Id</param>
        /// <returns></returns>
        public async Task InformItemDeleted(Guid itemId, Guid sourceId)
        {
            Logger.LogTrace();
            // The item id is checked before the source id, so when both are empty only the item id
            // error is logged.
            if (itemId.IsEmpty())
                Logger.Log(LogType.Error, 0, "Item Deleted was invoked with an empty item id");
            else if (sourceId.IsEmpty())
                Logger.Log(LogType.Error, 0, "Item Deleted was invoked with an empty source id.");
            else
                await Run.Background(async () => await SourceManager.InformItemDeleted(itemId, sourceId));
        }

        /// <summary>
        /// Waits until the Source Manager is non busy
        /// </summary>
        /// <returns></returns>
        public async Task WaitUntilNotBusy()
        {
            // Polls once a second with no time limit. The task completes only after the manager
            // reports it is not busy, and it never completes while IsBusy stays true.
            while (SourceManager.IsBusy)
                await Task.Delay(1000);
        }
    }
}
