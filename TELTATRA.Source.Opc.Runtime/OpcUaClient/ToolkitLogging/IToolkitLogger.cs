/*
 * Declares a logger contract with a settable ILogger. It logs licence details, data-change events
 * from both the UA and DA client argument types, and client log entries tagged with a client type.
 */
using OpcLabs.BaseLib.Instrumentation;
using OpcLabs.EasyOpc.DataAccess.OperationModel;
using OpcLabs.EasyOpc.UA.OperationModel;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;

namespace TELTATRA.Source.Opc.Runtime.OpcUaClient.ToolkitLogging
{
    public interface IToolkitLogger
    {
        ILogger Logger { get; set; }
        void LogLicenseInformation(object serialNumber);
        void LogEventInformation(EasyUADataChangeNotificationEventArgs arg);
        void LogEventInformation(EasyDAItemChangedEventArgs arg);
        void LogClientLogInformation(object sender, LogEntryEventArgs arg, string clientType);
    }
}
