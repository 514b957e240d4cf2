/*
 * Checks three string helpers used by the patcher: version comparison, splitting a
 * domain-qualified account name, and a null-tolerant, case-aware Contains.
 */
using System;
using TELTATRA.Patcher.Helpers;
using Xunit;

namespace TELTATRA.Tests.Patcher
{
    public class StringExtensionsTests
    {
        /// <summary>
        /// The result is true only when the second version is newer than the first. Parts are
        /// compared one by one, so 5.22.11 against 5.21.12 is false. 5.22 against 5.22.0 is false
        /// while against 5.22.1 it is true. An empty or non-numeric version must give false, not
        /// throw.
        /// </summary>
        [Theory]
        [InlineData("5.22.11", "5.22.11", false)]
        [InlineData("5.22.10", "5.22.11", true)]
        [InlineData("5.22.11", "5.21.12", false)]
        [InlineData("5.22", "5.22.0", false)]
        [InlineData("5.22", "5.22.1", true)]
        [InlineData("5.22.1", "5.22", false)]
        [InlineData("", "5.22", false)]
        [InlineData("5.22", "5.x", false)]
        public void VersionIsUpgrade_IsTrueOnlyForANewerVersion(string version, string other, bool expected)
        {
            Assert.Equal(expected, version.VersionIsUpgrade(other));
        }

        [Fact]
        public void ExtractDomainAndUser_SplitsAtTheBackslashAndMapsDotToThisMachine()
        {
            Assert.Equal(Tuple.Create("CORP", "alarms"), @"CORP\alarms".ExtractDomainAndUser());
            // A dot in the domain part stands for the local machine, so the expected domain is
            // Environment.MachineName.
            Assert.Equal(Tuple.Create(Environment.MachineName, "alarms"), @".\alarms".ExtractDomainAndUser());
        }

        [Fact]
        public void Contains_IsFalseOnANullSource()
        {
            // The cast gives null a string type so the extension overload is chosen, and the call
            // must return false instead of throwing.
            Assert.False(((string)null).Contains("a", StringComparison.OrdinalIgnoreCase));
            Assert.True("Network".Contains("WORK", StringComparison.OrdinalIgnoreCase));
        }
    }
}
