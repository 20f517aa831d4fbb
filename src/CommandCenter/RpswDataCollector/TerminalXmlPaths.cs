/*
 * Builds the full path of each of the three terminal XML files. It reads a string value named
 * after the file from FENVIVIA\TerminalXML and expands environment variables in it. Otherwise it
 * falls back to a default folder under %ALLUSERSPROFILE%.
 */
using System;
using Microsoft.Win32;
using System.IO;

namespace Fenvivia.Retail.CommandCenter.RpswDataCollector
{
    class TerminalXmlPaths
    {
        public static string GetTerminalDataPath()
        {
            return GetTerminalXmlPath("TerminalData");
        }

        public static string GetTerminalDynamicDataPath()
        {
            return GetTerminalXmlPath("TerminalDynamicData");
        }

        public static string GetTerminalStateOfHealthPath()
        {
            return GetTerminalXmlPath("TerminalStateOfHealth");
        }

        private static string GetTerminalXmlPath(string valueName)
        {
            string xmlFilePath = "";

            RegistryKey key = Registry.OpenLocalMachineSoftwareKey("FENVIVIA\\TerminalXML", false);
            if (key != null)
            {
                RegistryValueKind kind = RegistryValueKind.Unknown;
                try
                {
                    // GetValueKind throws when the value does not exist; the catch leaves kind as
                    // Unknown, so the default path is used.
                    kind = key.GetValueKind(valueName);
                }
                catch (Exception) { }
                // Only String and ExpandString values are used, and values of other kinds such as
                // DWORD are ignored.
                switch (kind)
                {
                    case RegistryValueKind.String:
                    case RegistryValueKind.ExpandString:
                        xmlFilePath = System.Environment.ExpandEnvironmentVariables((string)key.GetValue(valueName));
                        break;
                }
                key.Close();
            }

            // An empty registry string also leads here. For example, "TerminalStateOfHealth"
            // becomes %ALLUSERSPROFILE%\NCR\TerminalXML\TerminalStateOfHealth.xml, expanded.
            if (xmlFilePath.Length == 0)
            {
                xmlFilePath = System.IO.Path.Combine(System.Environment.ExpandEnvironmentVariables(@"%ALLUSERSPROFILE%\NCR\TerminalXML\"), valueName + ".xml");
            }

            return xmlFilePath;
        }
    }
}
