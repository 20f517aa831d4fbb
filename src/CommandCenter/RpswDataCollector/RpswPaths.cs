/*
 * Finds the RPSW data root. It reads DataFilePath from the FENVIVIA software key, falls back to
 * InstallPath, and expands environment variables in whichever is found. If the key or both values
 * are missing, it picks a default folder based on the OS version.
 */
using System;
using Microsoft.Win32;

namespace Fenvivia.Retail.CommandCenter.RpswDataCollector
{
    class RpswPaths
    {
        public static string GetRpswDataFileRoot()
        {
            string dataFileRoot = null;

            Microsoft.Win32.RegistryKey key = Registry.OpenLocalMachineSoftwareKey("FENVIVIA", false);
            if (key != null)
            {
                dataFileRoot = (string)key.GetValue("DataFilePath");
                if (dataFileRoot == null)
                {
                    // InstallPath is read only when DataFilePath is absent.
                    dataFileRoot = (string)key.GetValue("InstallPath");
                }
                if (dataFileRoot != null)
                {
                    dataFileRoot = System.Environment.ExpandEnvironmentVariables(dataFileRoot);
                }
                key.Close();
            }

            // This also covers a missing key, since dataFileRoot is still null then.
            if (dataFileRoot == null)
            {
                // determine if this is Windows XP/2003 or below (Win2k or NT4), or
                // Windows Vista / Windows 7 / Windows 2008 Server or above
                if (System.Environment.OSVersion.Platform == PlatformID.Win32NT
                    && System.Environment.OSVersion.Version.Major > 5)
                {
                    dataFileRoot = System.Environment.ExpandEnvironmentVariables(@"%ALLUSERSPROFILE%\Application Data\FENVIVIA");

                }
                else
                {
                    dataFileRoot = System.Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\NCR");
                }
            }
            return dataFileRoot;
        }
    }
}
