/*
 * Provides commands the client runs through the data portal to reach the OPC runtime or the app
 * server's configuration. Each static ExecuteAsync loads its inputs into a new command and goes
 * through CommandPortal, and the portal then runs DataPortal_Execute. That method calls the
 * runtime through RuntimeServices or Invoker and loads the outcome into read-only properties. A
 * runtime that refuses or cannot be reached becomes Result, Success or Reason values, not an
 * exception, except in WaitUntilNotBusyCommand. A failure of the portal itself reaches the caller
 * as a failed GenericResult.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Threading.Tasks;
using Csla;
using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.ConfigurationClient;
using TELTATRA.Source.Opc.Business.DTOs;
using TELTATRA.Source.Opc.Business.Resources;

namespace TELTATRA.Source.Opc.Business.Commands
{
    /// <summary>
    /// Runs the module's commands and fetches through the data portal, so that they execute on the app server.
    /// </summary>
    internal static class CommandPortal
    {
        /// <summary>
        /// On success the caller reads the results from the command inside the GenericResult, which
        /// is the object the portal returned.
        /// </summary>
        public static Task<GenericResult<T>> ExecuteAsync<T>(T command) => TryAsync(() => DataPortal.ExecuteAsync(command));

        /// <summary>
        /// The portal's answer, or why it failed (the innermost message).
        /// </summary>
        public static async Task<GenericResult<T>> TryAsync<T>(Func<Task<T>> call)
        {
            // No exception leaves this method; every failure is logged as a warning and returned
            // as a failed result.
            try
            {
                return new GenericResult<T>(await call());
            }
            catch (Exception ex)
            {
                // GetBaseException finds the innermost cause. For example, a wrapper exception
                // around an InvalidOperationException yields the InvalidOperationException and its
                // message.
                Logger.LogException(ex, LogType.Warning, message: ex.GetBaseException().Message);
                return new GenericResult<T>(ex.GetBaseException());
            }
        }
    }

    /// <summary>
    /// Tests a connection to an OPC server through the runtime. Result is true when the runtime
    /// connected, false when it could not (Reason says why), and null when no runtime answered.
    /// </summary>
    [Serializable]
    public class TestConnectionCommand : CommandBase<TestConnectionCommand>
    {
        public static readonly PropertyInfo<ConnectionDto> ConnectionProperty = RegisterProperty<ConnectionDto>(c => c.Connection);
        public static readonly PropertyInfo<bool?> ResultProperty = RegisterProperty<bool?>(c => c.Result);
        public static readonly PropertyInfo<string> ReasonProperty = RegisterProperty<string>(c => c.Reason);

        public ConnectionDto Connection => ReadProperty(ConnectionProperty);

        public bool? Result => ReadProperty(ResultProperty);

        public string Reason => ReadProperty(ReasonProperty);

        public static Task<GenericResult<TestConnectionCommand>> ExecuteAsync(ConnectionDto connection)
        {
            var command = new TestConnectionCommand();
            // Loaded rather than set, because Connection has no setter and the command carries it
            // to DataPortal_Execute.
            command.LoadProperty(ConnectionProperty, connection);
            return CommandPortal.ExecuteAsync(command);
        }

        protected async Task DataPortal_Execute()
        {
            // The outer answer tells whether any runtime endpoint responded, and answer.Result is
            // the runtime's own verdict on the connection.
            var answer = await RuntimeServices.CallAsync<IOpcConnectService, OpcConnectServiceClient, GenericResult>(s => s.Connect(Connection));
            // This gives three outcomes: no runtime answered produces null, the runtime connected
            // produces true, and the runtime failed to connect produces false.
            LoadProperty(ResultProperty, answer.Succeeded ? answer.Result.Succeeded : (bool?)null);
            // Reason follows the same split: the call's error when no runtime answered, the
            // success message when it connected, and the runtime's error otherwise.
            LoadProperty(ReasonProperty, !answer.Succeeded ? answer.Error : answer.Result.Succeeded ? OpcStringResources.Message_ConnectionTestSucceeded : answer.Result.Error);
        }
    }

    /// <summary>
    /// Lists the OPC UA server certificates that the runtime knows, trusted or rejected.
    /// </summary>
    [Serializable]
    public class FetchCertificatesCommand : CommandBase<FetchCertificatesCommand>
    {
        public static readonly PropertyInfo<bool> SuccessProperty = RegisterProperty<bool>(c => c.Success);
        public static readonly PropertyInfo<List<CertificateInfo>> CertificateInfosProperty = RegisterProperty<List<CertificateInfo>>(c => c.CertificateInfos);
        public static readonly PropertyInfo<string> ReasonProperty = RegisterProperty<string>(c => c.Reason);

        public bool Success => ReadProperty(SuccessProperty);

        public IEnumerable<CertificateInfo> CertificateInfos => ReadProperty(CertificateInfosProperty);

        public string Reason => ReadProperty(ReasonProperty);

        public static Task<GenericResult<FetchCertificatesCommand>> ExecuteAsync() => CommandPortal.ExecuteAsync(new FetchCertificatesCommand());

        protected async Task DataPortal_Execute()
        {
            // The service operation is synchronous, so Task.FromResult wraps it to fit the
            // task-returning delegate that CallAsync expects.
            var answer = await RuntimeServices.CallAsync<ICertificateService, CertificateServiceClient, GenericResult<List<CertificateInfo>>>(s => Task.FromResult(s.FetchAllCertificateInfos()));
            // When no runtime answered, the call's failure is wrapped in a result of the same
            // type, so the three loads below serve both cases.
            var result = answer.Succeeded ? answer.Result : new GenericResult<List<CertificateInfo>>(answer);
            LoadProperty(SuccessProperty, result.Succeeded);
            // CertificateInfos is never null, and it becomes an empty list when the runtime
            // returned none or could not be reached.
            LoadProperty(CertificateInfosProperty, result.Result ?? new List<CertificateInfo>());
            LoadProperty(ReasonProperty, result.Error);
        }
    }

    /// <summary>
    /// Has the runtime trust an OPC UA server certificate.
    /// </summary>
    [Serializable]
    public class TrustCertificateCommand : CommandBase<TrustCertificateCommand>
    {
        public static readonly PropertyInfo<CertificateInfo> CertificateProperty = RegisterProperty<CertificateInfo>(c => c.Certificate);
        public static readonly PropertyInfo<bool> SuccessProperty = RegisterProperty<bool>(c => c.Success);
        public static readonly PropertyInfo<string> ReasonProperty = RegisterProperty<string>(c => c.Reason);

        public CertificateInfo Certificate => ReadProperty(CertificateProperty);

        public bool Success => ReadProperty(SuccessProperty);

        public string Reason => ReadProperty(ReasonProperty);

        public static Task<GenericResult<TrustCertificateCommand>> ExecuteAsync(CertificateInfo certificate)
        {
            var command = new TrustCertificateCommand();
            command.LoadProperty(CertificateProperty, certificate);
            return CommandPortal.ExecuteAsync(command);
        }

        protected async Task DataPortal_Execute()
        {
            // The same synchronous wrapping is used as in FetchCertificatesCommand.
            var answer = await RuntimeServices.CallAsync<ICertificateService, CertificateServiceClient, GenericResult>(s => Task.FromResult(s.TrustCertificate(Certificate)));
            // Uses the runtime's verdict when it answered, and otherwise the call's own failed
            // result, so Success and Reason always come from one place.
            var result = answer.Succeeded ? answer.Result : answer;
            LoadProperty(SuccessProperty, result.Succeeded);
            LoadProperty(ReasonProperty, result.Error);
        }
    }

    /// <summary>
    /// Returns when the runtimes of this module's peer group have no configuration change pending.
    /// </summary>
    [Serializable]
    public class WaitUntilNotBusyCommand : CommandBase<WaitUntilNotBusyCommand>
    {
        public static Task<GenericResult<WaitUntilNotBusyCommand>> ExecuteAsync() => CommandPortal.ExecuteAsync(new WaitUntilNotBusyCommand());

        protected async Task DataPortal_Execute()
        {
            // Calls every runtime endpoint of the module and waits on each until it reports that
            // it is not busy.
            var result = await Invoker<IOpcConfigurationService, OpcConfigurationServiceClient>.TryInvokeAllAsync(s => s.WaitUntilNotBusy(), RuntimeServices.Runtime);
            if (!result.Succeeded)
            {
                // Throwing is the only way this command reports failure, since it has no result
                // properties; CommandPortal turns the exception into a failed GenericResult that
                // carries this message.
                throw new InvalidOperationException(result.Error);
            }
        }
    }

    /// <summary>
    /// The database server that the app server's OPC database connection string (OpcModel) names.
    /// </summary>
    [Serializable]
    public class DatabaseConnectionCommand : CommandBase<DatabaseConnectionCommand>
    {
        public static readonly PropertyInfo<string> ServerConnectionProperty = RegisterProperty<string>(c => c.ServerConnection);

        public string ServerConnection => ReadProperty(ServerConnectionProperty);

        /// <summary>
        /// Although its name lacks the Async suffix, it returns a task like the other commands.
        /// </summary>
        public static Task<GenericResult<DatabaseConnectionCommand>> Execute() => CommandPortal.ExecuteAsync(new DatabaseConnectionCommand());

        /// <summary>
        /// Runs wherever the data portal executes it, so the configuration read is that process's
        /// configuration file.
        /// </summary>
        protected void DataPortal_Execute()
        {
            // A missing OpcModel entry yields a null connection string, leaving the builder with
            // no keys.
            var builder = new DbConnectionStringBuilder { ConnectionString = ConfigurationManager.ConnectionStrings["OpcModel"]?.ConnectionString };
            // Tries the key data source first and then server; the builder matches keys regardless
            // of case. For example, "Data Source=DBHOST;Initial Catalog=Opc" gives DBHOST. When
            // neither key is present the result is null.
            LoadProperty(ServerConnectionProperty, (builder.TryGetValue("data source", out var server) || builder.TryGetValue("server", out server)) ? server as string : null);
        }
    }
}
