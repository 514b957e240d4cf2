/*
 * Writes diagnostic log entries for an OPC toolkit through an ILogger. A debug switch is read once
 * at construction from the "loggingFlags" app setting. That switch gates the data-change and
 * client-log entry points; the license check always logs. The UA and DA notification handlers
 * flatten their event arguments into one multi-line text block each, emitted as a single Info
 * entry.
 */
using OpcLabs.BaseLib.OperationModel;
using OpcLabs.EasyOpc.DataAccess.OperationModel;
using OpcLabs.EasyOpc.UA.OperationModel;
using OpcLabs.EasyOpc.UA;
using System;
using System.Configuration;
using System.Linq;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using System.Text;
using Var = TELTATRA.BusinessCore.Helpers;

namespace TELTATRA.Source.Opc.Runtime.OpcUaClient.ToolkitLogging
{
    /// <summary>
    /// Implements IToolkitLogger. The shared state is the _shouldLog switch and the logger
    /// instance, and both are set up by the constructor.
    /// </summary>
    public class ToolkitLogger : IToolkitLogger
    {
        public ILogger Logger
        {
            // Lazily creates a RuntimeLogger on first read. The constructor already reads this
            // property if the settings lookup fails, so a logger can exist before any caller
            // assigns one.
            get => _logger ??= new RuntimeLogger();
            set => _logger = value;
        }
        /// <summary>
        /// Stays false unless the settings value matched "Debug". That includes the case where
        /// reading the setting threw, so verbose logging is off by default.
        /// </summary>
        private bool _shouldLog;
        private ILogger _logger;

        #region Constructor(s)
        public ToolkitLogger()
        {
            // Runs the settings lookup here, so the gate is fixed for the life of the instance and
            // later config changes are not picked up.
            Initialize();
        }
        #endregion

        /// <summary>
        /// Always logs exactly one entry, a warning, an info or an exception record; nothing
        /// propagates to the caller.
        /// </summary>
        public void LogLicenseInformation(object serialNumberObj)
        {
            try
            {
                // Unboxing needs a boxed uint exactly. A boxed int or long, or null, throws here
                // and lands in the catch below.
                var serialNUmber = (uint)serialNumberObj;
                // Inclusive bounds. For example, 1111115000 is logged as the demo case, while
                // 1111120000 or 1111109999 fall to the production message.
                if (serialNUmber >= 1111110000 && serialNUmber <= 1111119999)
                {
                    Logger.Log(Var.LogType.Warning, 0, $"Opc Toolkit is a running under Demo license.");
                }
                else
                {
                    Logger.Log(Var.LogType.Info, 0, $"Opc Toolkit is a running under Production license.");
                }
            }
            catch (Exception e)
            {
                // Catches every exception type, so a bad serial value only produces a log record.
                Logger.LogException(e, 0, $"Unable to parse opc toolkit serial number.");
            }
        }

        /// <summary>
        /// UA variant. When the debug gate is off, the notification is dropped without building any
        /// text, so the cost stays near zero in normal runs.
        /// </summary>
        public void LogEventInformation(EasyUADataChangeNotificationEventArgs arg)
        {
            if (_shouldLog)
            {
                LogUaDataEvent(arg);
            }
        }


        /// <summary>
        /// DA overload with the same gating as the UA one.
        /// </summary>
        public void LogEventInformation(EasyDAItemChangedEventArgs arg)
        {
            if (_shouldLog)
            {
                LogDaDataEvent(arg);
            }
        }

        /// <summary>
        /// The sender parameter is not read; only the client type label and the entry args reach
        /// the log.
        /// </summary>
        public void LogClientLogInformation(object sender, OpcLabs.BaseLib.Instrumentation.LogEntryEventArgs arg, string clientType)
        {
            if (_shouldLog)
            {
                // Interpolating arg uses its ToString() result. The "\n" breaks the entry into two
                // lines whatever the platform newline is.
                Logger.Log(Var.LogType.Info, 0, $"Client Type: {clientType} \n Message: {arg}");
            }
        }

        /// <summary>
        /// The comparison is against the whole string. "debug" or "DEBUG" enable logging, but
        /// "Debug,Info" does not.
        /// </summary>
        private void Initialize()
        {
            try
            {
                // If the key is missing, Get returns null and the Equals call throws a
                // NullReferenceException. The catch then leaves _shouldLog false.
                _shouldLog = ConfigurationManager
                    .AppSettings.Get("loggingFlags")
                    .Equals("Debug", StringComparison.InvariantCultureIgnoreCase);
            }
            catch (Exception e)
            {
                // Falls back to the lazily created logger, since no external logger can have been
                // assigned yet during construction.
                Logger.Log(Var.LogType.Error, 0, e.Message);
            }
        }


        /// <summary>
        /// Builds one text block of label/value lines. Append(object) writes nothing for null
        /// values, and AppendLine(string) with null writes just the newline, so empty fields show
        /// as a bare label.
        /// </summary>
        private void LogUaDataEvent(EasyUADataChangeNotificationEventArgs arg)
        {
            StringBuilder args = new StringBuilder();
            // StatusInfo and Succeeded come first on every entry, before any optional section.
            args.Append("StatusInfo:  ").Append(arg.StatusInfo).AppendLine();
            args.Append("Succeeded:   ").Append(arg.Succeeded).AppendLine();
            // ReSharper disable NotResolvedInText
            if (arg.AttributeData != null)
            {
                // The attribute section is printed only when a value payload exists. Without one,
                // the block jumps straight to the arguments.
                args.AppendLine();
                args.Append("AttributeData.StatusCode:            ").Append(arg.AttributeData.StatusCode).AppendLine();
                args.Append("AttributeData.Value:                 ").Append(arg.AttributeData.Value).AppendLine();
                args.Append("AttributeData.ValueType:             ").Append(arg.AttributeData.ValueType).AppendLine();
                args.Append("AttributeData.HasBadStatus:          ").Append(arg.AttributeData.HasBadStatus).AppendLine();
                args.Append("AttributeData.HasGoodStatus:         ").Append(arg.AttributeData.HasGoodStatus).AppendLine();
                args.Append("AttributeData.ServerTimestamp:       ").Append(arg.AttributeData.ServerTimestamp).AppendLine();
                args.Append("AttributeData.SourceTimestampLocal:  ").Append(arg.AttributeData.SourceTimestampLocal).AppendLine();
                args.Append("AttributeData.ServerPicoseconds:     ").Append(arg.AttributeData.ServerPicoseconds).AppendLine();
            }

            // Blank lines separate the sections so the multi-line entry stays readable in one log
            // record.
            args.AppendLine();
            args.Append("Arguments.AttributeId:                       ").Append(arg.Arguments.AttributeId).AppendLine();
            args.Append("Arguments.AutoConditionRefresh:          ").Append(arg.Arguments.AutoConditionRefresh).AppendLine();
            args.Append("Arguments.NodeDescriptor.NodeId:         ").AppendLine(arg.Arguments.NodeDescriptor.NodeId);
            args.Append("Arguments.NodeDescriptor.BrowsePath:     ").Append(arg.Arguments.NodeDescriptor.BrowsePath).AppendLine();
            args.Append("Arguments.NodeDescriptor.ArgumentString: ").AppendLine(arg.Arguments.NodeDescriptor.ArgumentString);
            // The filter lines are skipped when no data-change filter is set. The other monitoring
            // parameters are still written below.
            if (arg.Arguments.MonitoringParameters.DataChangeFilter != null)
            {
                args.Append("Arguments.MonitoringParameters.DataChangeFilter.DeadbandType:    ").Append(arg.Arguments.MonitoringParameters.DataChangeFilter.DeadbandType).AppendLine();
                args.Append("Arguments.MonitoringParameters.DataChangeFilter.DeadbandValue:   ").Append(arg.Arguments.MonitoringParameters.DataChangeFilter.DeadbandValue).AppendLine();
                args.Append("Arguments.MonitoringParameters.DataChangeFilter.StandardName:    ").AppendLine(arg.Arguments.MonitoringParameters.DataChangeFilter.StandardName);
                args.Append("Arguments.MonitoringParameters.DataChangeFilter.Trigger:         ").Append(arg.Arguments.MonitoringParameters.DataChangeFilter.Trigger).AppendLine();
            }
            // Unlike the filter, MonitoringParameters itself is dereferenced without a check here.
            args.Append("Arguments.MonitoringParameters.SamplingInterval:     ").Append(arg.Arguments.MonitoringParameters.SamplingInterval).AppendLine();
            args.Append("Arguments.MonitoringParameters.DiscardOldest:        ").Append(arg.Arguments.MonitoringParameters.DiscardOldest).AppendLine();
            args.Append("Arguments.MonitoringParameters.QueueSize:            ").Append(arg.Arguments.MonitoringParameters.QueueSize).AppendLine();
            args.Append("Arguments.MonitoringParameters.EncodingName:         ").AppendLine(arg.Arguments.MonitoringParameters.EncodingName);
            args.AppendLine();
            args.Append("Arguments.SubscriptionParameters.Priority:           ").Append(arg.Arguments.SubscriptionParameters.Priority).AppendLine();
            args.Append("Arguments.SubscriptionParameters.PublishingInterval: ").Append(arg.Arguments.SubscriptionParameters.PublishingInterval).AppendLine();
            args.Append("Arguments.SubscriptionParameters.StandardName:       ").AppendLine(arg.Arguments.SubscriptionParameters.StandardName);
            args.AppendLine();
            // The error fields close every UA entry, whether the notification succeeded or not.
            args.Append("ErrorId:             ").AppendLine(arg.ErrorId);
            args.Append("ErrorMessage:        ").AppendLine(arg.ErrorMessage);
            args.Append("Exception:           ").Append(arg.Exception).AppendLine(); // Calls the "Exception.ToString()" method
            args.Append("DiagnosticsSummary:  ").AppendLine(arg.DiagnosticsSummary);
            args.Append("Diagnostics:         ").Append(arg.Diagnostics).AppendLine(); // Calls the "Diagnostics.ToString()" method
            // ReSharper restore NotResolvedInText

            Logger.Log(Var.LogType.Info, 0, args.ToString());
        }

        /// <summary>
        /// DA counterpart of the UA method. It has the same layout rules, but its value section
        /// comes from Vtq and its argument section covers the item, group and server descriptors.
        /// </summary>
        private void LogDaDataEvent(EasyDAItemChangedEventArgs arg)
        {
            StringBuilder args = new StringBuilder();
            // ReSharper disable NotResolvedInText
            args.Append("StatusInfo:  ").Append(arg.StatusInfo).AppendLine();
            args.Append("Succeeded:   ").Append(arg.Succeeded).AppendLine();
            // The value/timestamp/quality lines appear only when a Vtq is present.
            if (arg.Vtq != null)
            {
                args.AppendLine();
                args.Append("Vtq.Value:               ").Append(arg.Vtq.Value).AppendLine();
                args.Append("Vtq.ValueType:           ").Append(arg.Vtq.ValueType).AppendLine();
                args.Append("Vtq.HasValue:            ").Append(arg.Vtq.HasValue).AppendLine();
                args.Append("Vtq.Quality:             ").Append(arg.Vtq.Quality).AppendLine();
                args.Append("Vtq.Timestamp:           ").Append(arg.Vtq.Timestamp).AppendLine();
                args.Append("Vtq.TimestampLocal:      ").Append(arg.Vtq.TimestampLocal).AppendLine();
            }

            // Item descriptor fields: string members go through AppendLine(string), and the others
            // are converted through Append(object).
            args.AppendLine();
            args.Append("Arguments.ItemDescriptor.ItemId:             ").AppendLine(arg.Arguments.ItemDescriptor.ItemId);
            args.Append("Arguments.ItemDescriptor.NodeId:             ").AppendLine(arg.Arguments.ItemDescriptor.NodeId);
            args.Append("Arguments.ItemDescriptor.NodePath:           ").AppendLine(arg.Arguments.ItemDescriptor.NodePath);
            args.Append("Arguments.ItemDescriptor.IsRoot:             ").Append(arg.Arguments.ItemDescriptor.IsRoot).AppendLine();
            args.Append("Arguments.ItemDescriptor.BrowsePath:         ").Append(arg.Arguments.ItemDescriptor.BrowsePath).AppendLine();
            args.Append("Arguments.ItemDescriptor.AccessPath:         ").AppendLine(arg.Arguments.ItemDescriptor.AccessPath);
            args.Append("Arguments.ItemDescriptor.ArgumentString:     ").AppendLine(arg.Arguments.ItemDescriptor.ArgumentString);
            args.Append("Arguments.ItemDescriptor.RequestedDataType:  ").Append(arg.Arguments.ItemDescriptor.RequestedDataType).AppendLine();
            // Group parameters follow the item descriptor directly, with no blank separator line.
            args.Append("Arguments.GroupParameters.StandardName:          ").AppendLine(arg.Arguments.GroupParameters.StandardName);
            args.Append("Arguments.GroupParameters.Locale:                ").Append(arg.Arguments.GroupParameters.Locale).AppendLine();
            args.Append("Arguments.GroupParameters.PercentDeadband:       ").Append(arg.Arguments.GroupParameters.PercentDeadband).AppendLine();
            args.Append("Arguments.GroupParameters.RequestedUpdateRate:   ").Append(arg.Arguments.GroupParameters.RequestedUpdateRate).AppendLine();
            // Server descriptor fields end the arguments section before the blank line that leads
            // into the error fields.
            args.Append("Arguments.ServerDescriptor.Host:                 ").AppendLine(arg.Arguments.ServerDescriptor.Host);
            args.Append("Arguments.ServerDescriptor.ServerClass:          ").AppendLine(arg.Arguments.ServerDescriptor.ServerClass);
            args.Append("Arguments.ServerDescriptor.ClsidString:          ").AppendLine(arg.Arguments.ServerDescriptor.ClsidString);
            args.Append("Arguments.ServerDescriptor.DescriptorString:     ").AppendLine(arg.Arguments.ServerDescriptor.DescriptorString);
            args.Append("Arguments.ServerDescriptor.Technology:           ").Append(arg.Arguments.ServerDescriptor.Technology).AppendLine();

            args.AppendLine();
            // Same trailing error block as the UA entry. The whole text goes out below as one Info
            // entry.
            args.Append("ErrorId:             ").AppendLine(arg.ErrorId);
            args.Append("ErrorMessage:        ").AppendLine(arg.ErrorMessage);
            args.Append("Exception:           ").Append(arg.Exception).AppendLine(); // Calls the "Exception.ToString()" method
            args.Append("DiagnosticsSummary:  ").AppendLine(arg.DiagnosticsSummary);
            args.Append("Diagnostics:         ").Append(arg.Diagnostics).AppendLine(); // Calls the "Diagnostics.ToString()" method
            // ReSharper restore NotResolvedInText

            Logger.Log(Var.LogType.Info, 0, args.ToString());
        }
    }
}
