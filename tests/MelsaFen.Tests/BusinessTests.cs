using System;
using System.IO;
using MelsaFen.Business;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>002 Business: HashHelper and Logger.</summary>
    public class BusinessTests
    {
        [Fact]
        public void HashHelper_MatchesTheGarnerixAlgorithm()
        {
            // Expected values computed with the algorithm of 001 NewGarneRixInstallation.passToHash /
            // CreateLicenseKey (SHA-256 of the UTF-8 text, upper-case hex; key from its characters).
            Assert.Equal("E08117E9DF4C579C246A0154543BBC76FE5717F80A24FD7F3EB5923E98CC8D2E", HashHelper.passToHash("Şifre123"));
            Assert.Equal("R14763367E550666", HashHelper.CreateLicenseKey("Şifre123"));
        }

        [Fact]
        public void Logger_AppendsEntryToLogFile()
        {
            string message = "entry " + Guid.NewGuid().ToString("N");
            Logger.Error("BusinessTests", message);
            Assert.Contains("[ERROR] BusinessTests | " + message, File.ReadAllText(Logger.LogFilePath));
        }
    }
}
