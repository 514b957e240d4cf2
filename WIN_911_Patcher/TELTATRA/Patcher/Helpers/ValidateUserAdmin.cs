/*
 * Decides whether an account belongs to the local Administrators group by running up to five
 * independent lookups in a fixed order and accepting the first that succeeds. The checks differ in
 * where they look: the group SIDs of a machine account and of a domain account, direct membership
 * in the local group, a machine lookup bound with the user's own credentials, and a member list
 * read through the WinNT provider. Every check logs its outcome and turns exceptions into false,
 * so a failing directory service only moves the chain on to the next check. Only the
 * credential-bound check uses the password.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Principal;

namespace TELTATRA.Patcher.Helpers
{
    public static class ValidateUserAdmin
    {
        /// <summary>
        /// A null userName throws at userName.Length here, before any check runs. Each check
        /// receives the full length, so its Substring keeps the whole name.
        /// </summary>
        public static bool ValidateAdmin(string userName, string userPassword)
        {
            bool isAdmin = ValidateUserAdmin1(userName, userName.Length);

            if (!isAdmin)
            {
                isAdmin = ValidateUserAdmin2(userName, userName.Length);

                if (!isAdmin)
                {
                    isAdmin = ValidateUserAdmin3(userName, userName.Length);

                    if (!isAdmin)
                    {
                        // With a null or empty password Level4 is not attempted, and the chain
                        // moves straight on to Level5.
                        if (!(String.IsNullOrEmpty(userPassword)))
                        {
                            isAdmin = ValidateUserAdmin4(userName, userName.Length, userPassword, userPassword.Length);
                        }
                        else
                        {
                            Logger.WriteLogEntry("Skipping Level4 \'Administrators\' group check for blank passwords");
                        }

                        if (!isAdmin)
                        {
                            isAdmin = ValidateUserAdmin5(userName, userName.Length);

                            // Added to easily spot when user fails local admin check
                            if (!isAdmin)
                            {
                                Logger.WriteLogEntry("User name entered failed local \'Administrators\' group check");
                            }
                        }
                    }
                }
            }

            return isAdmin;
        }

        /// <summary>
        /// Level1 looks the name up in the local machine's account store; an unknown name returns
        /// false without a log entry.
        /// </summary>
        public static bool ValidateUserAdmin1(string username, int nameLength)
        {
            // nameLength equals username.Length when called from ValidateAdmin, so the full name
            // is kept. A longer value would throw ArgumentOutOfRangeException outside the try.
            username = username.Substring(0, nameLength);

            try
            {
                using (var principalContext = new PrincipalContext(ContextType.Machine, null))
                {
                    try
                    {
                        var principal = UserPrincipal.FindByIdentity(principalContext, username);

                        if (principal == null)
                        {
                            return false;
                        }

                        var adminsGroupSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

                        // GetAuthorizationGroups returns the security groups the account belongs
                        // to, nested ones included, and each group's SID is compared with the
                        // built-in Administrators SID.
                        var isInAdminsGroup = principal.GetAuthorizationGroups().Any(gp => gp.Sid == adminsGroupSid);
                        if (!isInAdminsGroup)
                        {
                            Logger.WriteLogEntry("User name failed Admin Level1 check");
                            return false;
                        }
                        Logger.WriteLogEntry("User name passed Admin Level1 check");
                        return true;
                    }

                    catch (Exception ex)
                    {
                        Logger.WriteLogEntry("Level1 Administrators Group UserPrincipal EXCEPTION:  " + ex.Message);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when the context itself cannot be created; lookup and group failures are
                // caught by the inner handler instead.
                Logger.WriteLogEntry("Level1 Administrators Group PrincipalContext EXCEPTION:  " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Level2 repeats Level1 against a domain context. With a null name the library picks the
        /// domain from the running environment, and if none can be reached, creating the context
        /// throws and the check returns false.
        /// </summary>
        public static bool ValidateUserAdmin2(string username, int nameLength)
        {
            username = username.Substring(0, nameLength);

            try
            {
                using (var principalContext = new PrincipalContext(ContextType.Domain, null))
                {
                    try
                    {
                        var principal = UserPrincipal.FindByIdentity(principalContext, username);
                        if (principal == null)
                        {
                            return false;
                        }

                        var adminsGroupSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

                        var isInAdminsGroup = principal.GetAuthorizationGroups().Any(gp => gp.Sid == adminsGroupSid);

                        if (!isInAdminsGroup)
                        {
                            Logger.WriteLogEntry("User name failed Admin Level2 check");
                            return false;
                        }

                        Logger.WriteLogEntry("User name passed Admin Level2 check");
                        return true;
                    }

                    catch (Exception ex)
                    {
                        Logger.WriteLogEntry("Level2 Administrators Group UserPrincipal EXCEPTION:  " + ex.Message);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLogEntry("Level2 Administrators Group PrincipalContext EXCEPTION:  " + ex.Message);
                return false;
            }
        }



        /// <summary>
        /// Level3 tests direct membership with IsMemberOf against the group found by the built-in
        /// Administrators SID string, instead of comparing the SIDs of authorization groups.
        /// </summary>
        public static bool ValidateUserAdmin3(string username, int nameLength)
        {
            username = username.Substring(0, nameLength);

            try
            {
                using (var principalContext = new PrincipalContext(ContextType.Machine, null))
                {
                    try
                    {
                        var principal = UserPrincipal.FindByIdentity(principalContext, username);
                        var groupPrincipal = GroupPrincipal.FindByIdentity(principalContext, "S-1-5-32-544");

                        // If either the user or the group is not found, this block is skipped and
                        // the method falls through to the final return false with no log entry.
                        if (groupPrincipal != null && principal != null)
                        {
                            if (!principal.IsMemberOf(groupPrincipal))
                            {
                                Logger.WriteLogEntry("User name failed Admin Level3 check");
                                return false;
                            }

                            Logger.WriteLogEntry("User name passed Admin Level3 check");
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLogEntry("Level3 Administrators Group UserPrincipal EXCEPTION:  " + ex.Message);

                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLogEntry("Level3 Administrators Group PrincipalContext EXCEPTION:  " + ex.Message);

                return false;
            }

            return false;
        }

        /// <summary>
        /// Level4 binds the machine context with the entered name and password, so the lookup runs
        /// under those credentials. A bind or lookup failure is caught and returns false, as in the
        /// other levels.
        /// </summary>
        public static bool ValidateUserAdmin4(string username, int nameLength, string password, int passwordLength)
        {
            username = username.Substring(0, nameLength);
            // passwordLength is the password's own length when called from ValidateAdmin, so the
            // full password is kept.
            password = password.Substring(0, passwordLength);

            try
            {
                using (PrincipalContext principalContext
                    = new PrincipalContext(ContextType.Machine, null, null, username, password))
                {
                    try
                    {
                        var principal = UserPrincipal.FindByIdentity(principalContext, username);

                        if (principal == null)
                        {
                            return false;
                        }

                        var adminsGroupSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

                        var isInAdminsGroup = principal.GetAuthorizationGroups().Any(gp => gp.Sid == adminsGroupSid);

                        if (!isInAdminsGroup)
                        {
                            Logger.WriteLogEntry("User name failed Admin Level4 check");
                            return false;
                        }

                        Logger.WriteLogEntry("User name passed Admin Level4 check");
                        return true;
                    }

                    catch (Exception ex)
                    {
                        Logger.WriteLogEntry("Level4 Administrators Group UserPrincipal EXCEPTION:  " + ex.Message);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLogEntry("Level4 Administrators Group PrincipalContext EXCEPTION:  " + ex.Message);
                return false;
            }
        }

        public static bool ValidateUserAdmin5(string username, int nameLength)
        {
            try
            {
                // Unlike the other levels, this Substring call sits inside the try, so an
                // out-of-range length is logged and returns false.
                username = username.Substring(0, nameLength);

                // Uses the WinNT provider to list members of the local "administrators" group by
                // domain and name. The lookup is case-insensitive, and so is the name compare
                // below.
                using var directoryEntry = new DirectoryEntry("WinNT://" + Environment.MachineName);
                using var group = directoryEntry.Children.Find("administrators", "group");
                var members = group.Invoke("members", null);

                List<string> memberNames = new List<string>();
                // Each enumerated member object is wrapped in a DirectoryEntry so its path and
                // name can be read.
                foreach (object item in (System.Collections.IEnumerable)members)
                {
                    using var childEntry = new DirectoryEntry(item);
                    // A member's path ends in its domain (for a local account, its machine) and its
                    // name, so the whole domain\user entered is compared.
                    var path = childEntry.Path.Split('/');
                    memberNames.Add(path[path.Length - 2] + "\\" + childEntry.Name);
                }

                // A bare user name with no domain part never matches, since every collected entry
                // carries a domain prefix.
                if (!(memberNames.Contains(username, StringComparer.OrdinalIgnoreCase)))
                {
                    Logger.WriteLogEntry("User name failed Admin Level5 check");
                    return false;
                }

                Logger.WriteLogEntry("User name passed Admin Level5 check");
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteLogEntry("Level5 Administrators Group DirectoryEntry EXCEPTION:  " + ex.Message);
                return false;
            }
        }
    }
}
