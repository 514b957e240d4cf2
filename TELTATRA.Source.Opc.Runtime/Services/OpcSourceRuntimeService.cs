/*
 * Implements the source runtime and alarm-action contracts by handing each request to the shared
 * SourceManager singleton. Acknowledgement is awaited so its result reaches the caller,
 * unsubscribe runs synchronously, and report-item and alarm requests are handed to Run.Background
 * while an already completed task is returned.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Extensions;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Runtime.Managers;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.BusinessCore.Helpers;

namespace TELTATRA.Source.Opc.Runtime.Services
{
    public class OpcSourceRuntimeService : ISourceRuntime, IAlarmAction
    {
        public async Task<GenericResult> RequestAck(AckRequestData ackRequestData)
        {
            // The GenericResult produced by SourceManager is returned unchanged, so
            // acknowledgement failures show up in that result.
            return await SourceManager.Singleton.Acknowledge(ackRequestData);
        }

        public Task Unsubscribe(UniqueAlarmId uniqueAlarmId)
        {
            // Only the AlarmLifetimeId part of the unique id is passed on to SourceManager.
            SourceManager.Singleton.Unsubscribe(uniqueAlarmId.AlarmLifetimeId);
            return Task.CompletedTask;
        }
        
        public Task RequestReportItems(string requestId, Collection<ReportItemKey> items)
        {
            // The returned task is always already complete, so its completion says nothing about
            // whether the report items have been produced.
            Run.Background(async () =>
            {
                await SourceManager.Singleton.RequestReportItems(requestId, items);
            });
            
            return Task.CompletedTask;
        }

        public Task RequestAlarms(string requestId, 
            string connectionType, 
            string state, 
            int severity)
        {
            Run.Background(async () =>
            {
                // Passes null as the class filter, which is the only difference from
                // RequestAlarmsWithClass; that method forwards its classes collection to the same
                // SourceManager call.
                await SourceManager.Singleton.RequestAlarms(requestId, connectionType, state, severity, null);
            });

            return Task.CompletedTask;
        }

        public Task RequestAlarmsWithClass(string requestId, 
            string connectionType, 
            string state, 
            int severity,
            Collection<Guid> classes)
        {
            Run.Background(async () =>
            {
                // The classes collection is captured by the background lambda, so it is read when
                // that work runs rather than when this method returns.
                await SourceManager.Singleton.RequestAlarms(requestId, connectionType, state, severity, classes);
            });

            return Task.CompletedTask;
        }
        
        public Task<GenericResult> Shelve(ShelveRequestData requestData)
        {
            throw new NotImplementedException();
        }

        public Task<GenericResult> Unshelve(ShelveRequestData requestData)
        {
            throw new NotImplementedException();
        }

        public Task<GenericResult> ShelveGroup(ShelveGroupRequestData requestData)
        {
            throw new NotImplementedException();
        }

        public Task<GenericResult> UnshelveGroup(ShelveGroupRequestData requestData)
        {
            throw new NotImplementedException();
        }
    }
}
