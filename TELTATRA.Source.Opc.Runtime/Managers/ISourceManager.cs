/*
 * Disposable contract for the component that holds the configured sources. Start and Stop run it,
 * while IsBusy and SourceCount report on it. Alarm traffic goes through Acknowledge, through
 * RequestAlarms (keyed by request id, connection type, state, severity and optional classes), and
 * through Unsubscribe, which takes an alarm lifetime id as HealthAlarm.Unsubscribe does. The
 * Inform methods take change notifications for sources, watchdogs, items, health alarms,
 * heartbeats and the certificate acceptance policy, much like those on IOpcConfigurationService. A
 * timer, a dispatcher proxy, loggers and source factories are exposed as properties.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TELTATRA.BusinessCore;
using TELTATRA.BusinessCore.Factories;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.Runtime.Helpers;

namespace TELTATRA.Source.Opc.Runtime.Managers
{
    public interface ISourceManager : IDisposable
    {
        int SourceCount { get; }
        ILogger Logger { get; }
        FailedAttemptLogger FailedAttemptLogger { get; }
        System.Threading.Timer SourceManagerTimer { get; }
        Proxies.IDispatcherProxy DispatcherProxy { get; }
        bool IsBusy { get; }
        IObjectCollectionFactory<ISourceEdit> SourceCollectionFactory { get; set; }
        IObjectFactory<ISourceEdit> SourceFactory { get; set; }

        #region Public Methods

        Task Start();
        Task Stop();
        Task<GenericResult> Acknowledge(AckRequestData ackRequestData);
        Task RequestAlarms(string requestId, string connectionType, string state, int severity, IEnumerable<Guid> classes = null);
        void Unsubscribe(string alarmLifetimeId);
        Task InformSourceCreated(Guid id);
        Task InformSourceUpdated(Guid id);
        Task InformSourceDeleted(Guid id);
        Task InformWatchdogCreated(Guid watchdogId, Guid sourceId);
        Task InformWatchdogUpdated(Guid watchdogId, Guid sourceId);
        Task InformWatchdogDeleted(Guid watchdogId, Guid sourceId);
        Task InformItemsUpdated(Guid sourceId);
        Task InformItemDeleted(Guid itemId, Guid sourceId);
        Task InformUpdateHealthAlarm(Guid id, Guid sourceId);
        Task InformHeartbeatUpdated(Guid sourceId);
        Task InformCommonCertificateAcceptancePolicyUpdated();

        #endregion
    }
}
