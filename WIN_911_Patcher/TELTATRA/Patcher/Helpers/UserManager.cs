/*
 * Checks a domain, user name and password against Windows in up to three steps and stops at the
 * first that succeeds. The first step uses a domain context for the given domain and the second
 * the local machine context. The third is a direct LogonUser call, made only when the domain is
 * this machine's name. The outcome comes back as a GenericResult holding either success or a fixed
 * failure message.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace TELTATRA.Patcher.Helpers
{
    public static class UserManager
    {
        /// <summary>
        /// Win32 LogonUser and CloseHandle, used only by AuthenticateLocal to test a password and
        /// release the token it yields.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "LogonUser")]
        private static extern bool LogonUser(
            string lpszUsername, string lpszDomain, string lpszPassword,
            int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        public static GenericResult ValidatePassword(
            string ValidatedDomain, string ValidatedUser, string userPassword)
        {
            // Only the domain and user name are logged; the password is not written.
            Logger.WriteLogEntry("Domain: " + ValidatedDomain + " Username: " + ValidatedUser);
            bool b = TryValidateCredentials(ValidatedUser, userPassword, ContextType.Domain, ValidatedDomain);
            Logger.WriteLogEntry(b ? "First validation attempt SUCCESSFUL for Username: " + ValidatedUser + ", Domain: " + ValidatedDomain + ", ContextType: Domain!" : "First validation attempt FAILED for Username: " + ValidatedUser + ", Domain: " + ValidatedDomain + ", ContextType: Domain");
            if (!b)
            {
                // The machine context is given no name, so it refers to the local computer, and
                // the domain entered plays no part in this attempt.
                b = TryValidateCredentials(ValidatedUser, userPassword, ContextType.Machine);
                Logger.WriteLogEntry(b ? "Second validation attempt SUCCESSFUL for Username: " + ValidatedUser + ", Domain: null, ContextType: Machine!" : "Second validation attempt FAILED for Username: " + ValidatedUser + ", Domain: null, ContextType: Machine");
                if (!b && ValidatedDomain.Equals(Environment.MachineName, StringComparison.InvariantCultureIgnoreCase))
                {
                    b = AuthenticateLocal(ValidatedUser, userPassword, Environment.MachineName);
                    Logger.WriteLogEntry(b ? "Third validation attempt SUCCESSFUL for Username: " + ValidatedUser + ", local user!" : "Third validation attempt FAILED for Username: " + ValidatedUser + ", local user!");
                }
            }
            if (!b)
                return new GenericResult("Verification failed, Domain\\Username or Password is incorrect.");
            return new GenericResult(true);
        }

        /// <summary>
        /// With a null or empty domain the context is built from the context type alone. Any
        /// exception, such as an unreachable domain, is logged and counted as a failed validation
        /// rather than thrown.
        /// </summary>
        private static bool TryValidateCredentials(
            string domainUserName, string userPassword, ContextType contextType, string domain = null)
        {
            try
            {
                using (PrincipalContext principalContext = string.IsNullOrEmpty(domain)
                    ? new PrincipalContext(contextType)
                    : new PrincipalContext(contextType, domain))
                    return principalContext.ValidateCredentials(domainUserName, userPassword);
            }
            catch (Exception ex)
            {
                Logger.WriteLogEntry("Validating credentials FAILED, " + ex.Message);
                return false;
            }
        }

        private static bool AuthenticateLocal(
            string user, string userPassword, string domain)
        {
            IntPtr phToken;
            // Logon type 3 is network logon and provider 0 is the default. Only the logon's success
            // is used, so the returned token is closed at once.
            bool b = UserManager.LogonUser(user, domain, userPassword, 3, 0, out phToken);
            if (b)
                CloseHandle(phToken);
            return b;
        }
    }
}
