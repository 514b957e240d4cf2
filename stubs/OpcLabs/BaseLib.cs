// Stands in for QuickOPC's OpcLabs.BaseLib: failure and log event arguments, licensing, user identity,
// connection state and the operation result/exception/event-argument bases of the OPC clients.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace OpcLabs.BaseLib
{
    /// <summary>Raised when a client's eventing fails, e.g. when the connection to a server is lost.</summary>
    public class FailureEventArgs : EventArgs
    {
        public FailureEventArgs(Exception exception) { Exception = exception; }

        public Exception Exception { get; }

        public override string ToString() => "Failure: " + Exception?.Message;
    }

    public enum Sign { Negative = -1, Zero = 0, Positive = 1 }
}

namespace OpcLabs.BaseLib.ComponentModel
{
    /// <summary>
    /// Licence registration. No licence key exists here: every registration is refused, and the
    /// clients report a serial number in the demo range.
    /// </summary>
    public class LicensingManagement
    {
        private const uint DemoSerialNumber = 1111110000;

        public static LicensingManagement Instance { get; } = new LicensingManagement();

        /// <summary>Always throws: the key resource is missing, or present but not accepted.</summary>
        public void RegisterManagedResource(string componentName, string licenseName, Assembly assembly, string resourceName)
        {
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                throw new InvalidOperationException(stream == null
                    ? $"The {componentName} license resource '{resourceName}' was not found in assembly '{assembly.GetName().Name}'."
                    : $"The {componentName} license '{licenseName}' in resource '{resourceName}' is not accepted.");
            }
        }

        internal Dictionary<string, object> LicenseInfo => new Dictionary<string, object> { ["Multipurpose.SerialNumber"] = DemoSerialNumber };
    }
}

namespace OpcLabs.BaseLib.Instrumentation
{
    public class LogEntryEventArgs : EventArgs
    {
        public LogEntryEventArgs(EventLogEntryType entryType, string message)
        {
            EntryType = entryType;
            Message = message;
        }

        public EventLogEntryType EntryType { get; }
        public string Message { get; }

        public override string ToString() => $"{EntryType}: {Message}";
    }
}

namespace OpcLabs.BaseLib.IdentityModel.User
{
    /// <summary>The identity a UA session is opened with (kept as state; the simulated server admits any).</summary>
    public class UserIdentity
    {
        private UserIdentity(string kind, string userName) { Kind = kind; UserName = userName; }

        public string Kind { get; }
        public string UserName { get; }

        public static UserIdentity CreateAnonymousIdentity() => new UserIdentity("Anonymous", null);
        public static UserIdentity CreateKerberosIdentity() => new UserIdentity("Kerberos", Environment.UserName);
        public static UserIdentity CreateUserNameIdentity(string userName, string password) => new UserIdentity("UserName", userName);
        public static UserIdentity CreateX509CertificateIdentity(string fileName, string password) => new UserIdentity("X509Certificate", fileName);
    }
}

namespace OpcLabs.BaseLib.Communication
{
    public enum ConnectionState { Disconnected, Connected }
}

namespace OpcLabs.BaseLib.OperationModel
{
    /// <summary>An error of an OPC operation; InnerException holds the cause.</summary>
    public class OperationException : Exception
    {
        public OperationException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>The outcome of one operation of a multiple-operation call.</summary>
    public abstract class OperationResult
    {
        protected OperationResult(Exception exception) { Exception = exception; }

        public Exception Exception { get; }
        public bool Succeeded => Exception == null;
    }

    /// <summary>Base of the subscription notifications: success, or the error that replaced the data.</summary>
    public abstract class OperationEventArgs : EventArgs
    {
        protected OperationEventArgs(Exception exception) { Exception = exception; }

        public Exception Exception { get; }
        public bool Succeeded => Exception == null;
        public string StatusInfo => Succeeded ? "Success" : "Failure";
        public string ErrorId => Exception?.GetBaseException().GetType().Name ?? "";
        public string ErrorMessage => Exception?.Message ?? "";
        public string DiagnosticsSummary => Exception?.GetBaseException().Message ?? "";
        public string Diagnostics => Exception?.GetBaseException().ToString() ?? "";
    }
}
