/*
 * Disposable heartbeat contract that can be started, stopped, and updated from source
 * configuration, and that exposes its item name and enabled flag.
 */
using System;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.Source.Opc.Business.Sources;

namespace TELTATRA.Source.Opc.Runtime.Heartbeat
{
    public interface IHeartbeat : IDisposable
    {
        ILogger Logger { get; set; }
        void StartHeartbeat();
        void Stop();
        void UpdateHeartbeat(ISourceEdit sourceEdit);
        string ItemName { get; }
        bool IsEnabled { get; }
    }
}
