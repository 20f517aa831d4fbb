/*
 * Checks that TerminalXmlPaths takes the TerminalData file path from a registry value, and falls
 * back to a default when the key is absent.
 */
using System;
using Fenvivia.Retail.CommandCenter.RpswDataCollector;
using Xunit;

namespace Fenvivia.Tests
{
    public class TerminalXmlPathsTests
    {
        private const string TerminalXmlKey = @"SOFTWARE\FENVIVIA\TerminalXML";

        [Fact]
        public void TerminalDataPathComesFromTheRegistryElseTheDefault()
        {
            // Deleting the key forces the default path to be used.
            TestHost.DeleteKey(TerminalXmlKey);
            string defaultPath = TerminalXmlPaths.GetTerminalDataPath();
            Assert.StartsWith(Environment.ExpandEnvironmentVariables(@"%ALLUSERSPROFILE%\NCR\TerminalXML\"), defaultPath);
            Assert.EndsWith("TerminalData.xml", defaultPath);

            TestHost.SetValue(TerminalXmlKey, "TerminalData", "/srv/terminal/TerminalData.xml");
            Assert.Equal("/srv/terminal/TerminalData.xml", TerminalXmlPaths.GetTerminalDataPath());
        }
    }
}
