using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

// One Mono registry and event log serve the whole test process: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fenvivia.Tests
{
    /// <summary>
    /// The test process's host: a temporary copy of stubs/ whose registry is Mono's HKLM
    /// (MONO_REGISTRY_PATH is set before the first registry access), and a local event log.
    /// </summary>
    static class TestHost
    {
        /// <summary>
        /// A new folder per test process, so copies never collide; "N" gives the GUID without
        /// dashes.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "fenvivia-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string EventLogFolder = Path.Combine(Root, "eventlog");

        /// <summary>
        /// A static constructor runs before TestHost's first use. The variables must be set before
        /// Mono first opens the registry or event log.
        /// </summary>
        static TestHost()
        {
            // stubs/ lies four levels above the test output folder.
            string stubs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs");
            CopyFolder(stubs, Root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + EventLogFolder);
        }

        public static void SetValue(string keyName, string valueName, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyName))
            {
                key.SetValue(valueName, value);
            }
        }

        public static void DeleteKey(string keyName)
        {
            // With false, a missing key is no error.
            Registry.LocalMachine.DeleteSubKeyTree(keyName, false);
        }

        /// <summary>The text of every event log entry written so far.</summary>
        public static string EventLogText()
        {
            // No folder means nothing has been logged yet.
            if (!Directory.Exists(EventLogFolder))
            {
                return "";
            }
            // The order of the files, and so of the entries, is not fixed; callers only search the
            // text.
            return string.Join("\n", Directory.GetFiles(EventLogFolder, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
        }

        public static void ClearEventLog()
        {
            // Only .log files are removed; their folders stay for the next entries.
            if (Directory.Exists(EventLogFolder))
            {
                foreach (string file in Directory.GetFiles(EventLogFolder, "*.log", SearchOption.AllDirectories))
                {
                    File.Delete(file);
                }
            }
        }

        private static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                // File.Copy without overwrite throws on an existing file; Root is new each run, so
                // none exist.
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(source))
            {
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
            }
        }
    }
}
