/*
 * Supplies extension helpers that parse and compare the account names and dotted version strings
 * the patcher handles. Each helper works on its input alone and shares no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELTATRA.Patcher.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// A null source makes the lifted comparison null &gt;= 0, which is false, so the method
        /// returns false instead of throwing.
        /// </summary>
        public static bool Contains(this System.String source, string toCheck, StringComparison comp)
        {
            return source?.IndexOf(toCheck, comp) >= 0;
        }

        public static Tuple<string, string> ExtractDomainAndUser(this string domainUserName)
        {
            var domain =

                domainUserName.Substring(0, domainUserName.IndexOf('\\'));

            if (domain == ".")
                domain = Environment.MachineName;

            var user = domainUserName.Substring(
                domainUserName.IndexOf('\\') + 1);
           
            return new Tuple<string, string>(domain, user);
        }

        public static bool IsNetworkServiceUser(this string domainUserName)
        {
            // Ordinal, case-sensitive match against this machine's NetworkService account only.
            return domainUserName.Equals(Environment.MachineName + "\\NetworkService");
        }

        public static bool VersionIsUpgrade(this string version, string otherVersion)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(version))
                {
                    return false;
                }

                List<int> versionParts = version.Split('.').Select(int.Parse).ToList();
                List<int> otherVersionParts = otherVersion.Split('.').Select(int.Parse).ToList();

                for (int i = 0; i < Math.Min(otherVersionParts.Count, versionParts.Count); i++)
                {
                    if (otherVersionParts[i] > versionParts[i])
                    {
                        return true;
                    }

                    if (otherVersionParts[i] < versionParts[i])
                    {
                        return false;
                    }
                }

                if ((otherVersionParts.Count > versionParts.Count) &&
                    otherVersionParts.Skip(versionParts.Count).Any(part => part != 0))
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.WriteLogEntry("Error comparing versions " + ex.Message);
                return false;
            }
        }
    }
}
