/*
 * Drives RpswDataCollectorService the way its host would, one start and one stop per test, over
 * the registry values and files that TestHost copied from the stubs. The constructor resets the
 * XML output folder, the registry values, the odometer environment variable and the event log.
 * This gives each test the same starting data, and only the values a test changes before Run
 * differ from it. After the run, the three XML files are deserialized with XmlSerializer and
 * compared with the stub data, and the event log text is checked for the failures that were
 * logged.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Xml.Serialization;
using Fenvivia.Retail.CommandCenter;
using Fenvivia.Retail.CommandCenter.RpswDataCollector;
using Xunit;

namespace Fenvivia.Tests
{
    /// <summary>The service as its host drives it: OnStart collects once, OnStop ends it.</summary>
    public class RpswDataCollectorServiceTests
    {
        private const string Fenvivia = @"SOFTWARE\FENVIVIA";
        private const string Rpsw = @"SOFTWARE\FENVIVIA\Retail Platform Software for Windows";
        private const string StoreMinder = @"SOFTWARE\FENVIVIA\FENVIVIA Store Minder Client\CurrentVersion";
        private static readonly string XmlFolder = Path.Combine(TestHost.Root, "xml");

        /// <summary>
        /// This subclass exists so the tests can call OnStart and OnStop, which only code in a
        /// derived class can reach.
        /// </summary>
        private class Service : RpswDataCollectorService
        {
            /// <summary>Starts the service on the host's data as it stands, and stops it after its first collection.</summary>
            /// <returns>Whether the collection timer ran for the next collection before the stop.</returns>
            public bool Run()
            {
                OnStart(new string[0]);
                // collectionTimer is private and is found by name. Its Enabled flag is read before
                // OnStop, which could change it.
                bool timerRuns = ((Timer)typeof(RpswDataCollectorService).GetField("collectionTimer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this)).Enabled;
                OnStop();
                return timerRuns;
            }
        }

        /// <summary>Lays the host's data as the stubs have it, with the XML files in a folder of their own.</summary>
        public RpswDataCollectorServiceTests()
        {
            if (Directory.Exists(XmlFolder))
            {
                // Stale files from an earlier test are removed so that ReadXml only sees what this
                // run wrote.
                Directory.Delete(XmlFolder, true);
            }
            Directory.CreateDirectory(XmlFolder);
            foreach (string name in new[] { "TerminalData", "TerminalDynamicData", "TerminalStateOfHealth" })
            {
                // Each of the three output files is pointed at XmlFolder through its own registry
                // value.
                TestHost.SetValue(Fenvivia + @"\TerminalXML", name, Path.Combine(XmlFolder, name + ".xml"));
            }
            TestHost.SetValue(Fenvivia, "DataFilePath", Path.Combine(TestHost.Root, "ProgramFiles", "NCR"));
            TestHost.SetValue(Rpsw, "Class", "7761");
            TestHost.SetValue(StoreMinder, "StartFSM", "True");
            // Environment variables are process-wide, so this undoes the missing file set by an
            // earlier failure test.
            Environment.SetEnvironmentVariable("FENVIVIA_ODOMETER_FILE", Path.Combine(TestHost.Root, "FenviviaTerminalPersistentMemory", "odometers.txt"));
            // Clearing the log here lets the empty-log assertion at the end of the first test mean
            // that this run logged nothing.
            TestHost.ClearEventLog();
        }

        private static T ReadXml<T>(string name)
        {
            using (FileStream stream = File.OpenRead(Path.Combine(XmlFolder, name + ".xml")))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        [Fact]
        public void OneCollectionWritesTheHostsFactsIntoTheThreeFiles()
        {
            Assert.True(new Service().Run());

            TerminalData terminalData = ReadXml<TerminalData>("TerminalData");
            Assert.Equal("FENVIVIA", terminalData.Terminal.manufacturer);
            Assert.Equal("7761-1000", terminalData.Terminal.classModel);
            Assert.Equal("52-12345678", terminalData.Terminal.serialNumber);
            Assert.Equal("MB-7761-A2", terminalData.Terminal.motherboardId);
            Assert.Equal(new[] { "7761.1.04", "03/14/2024", "Phoenix Technologies", "FENVIVIA 7761", "8192 KB" },
                         new[] { terminalData.Bios.version, terminalData.Bios.releaseDate, terminalData.Bios.vendor, terminalData.Bios.oem, terminalData.Bios.size });
            Assert.Equal(new[] { "FENVIVIA", "CH-98765", "2.0" },
                         new[] { terminalData.Chassis.manufacturer, terminalData.Chassis.serialNumber, terminalData.Chassis.version });
            Assert.Equal(new[] { "LP-7761-0042", "497-0461234", "3.2.1" },
                         new[] { terminalData.GoldDrive.lpin, terminalData.GoldDrive.partNumber, terminalData.GoldDrive.version });

            TerminalDynamicData dynamicData = ReadXml<TerminalDynamicData>("TerminalDynamicData");
            // Sensors are sorted before comparing, but odometers below are compared in file order,
            // so their order is part of the contract.
            Assert.Equal(new[] { "Fan CPU Fan 2400 RPM", "Fan System Fan 1800 RPM", "Temperature CPU Temperature 47 C", "Voltage CPU Core Voltage 1.21 V" },
                         dynamicData.Sensors.Select(s => s.type + " " + s.name + " " + s.value).OrderBy(s => s));
            Assert.Equal(new[] { "Receipt Printer/Lines Printed=120345 lines", "Receipt Printer/Knife Cuts=8801 cuts", "Cash Drawer/Drawer Opens=4312" },
                         dynamicData.Odometers.Select(o => o.device + "/" + o.name + "=" + o.value));

            TerminalStateOfHealth stateOfHealth = ReadXml<TerminalStateOfHealth>("TerminalStateOfHealth");
            Assert.Equal(new[] { "Receipt Printer POS Printer AttentionNowHigh 1204 - Paper out", "Scanner POS Scanner AttentionSoonHigh 2101 - Window dirty" },
                         stateOfHealth.Devices.Select(d => d.device + " " + d.source + " " + d.state + " " + d.description).OrderBy(s => s));
            Assert.Equal("", TestHost.EventLogText());
        }

        [Fact]
        public void APcCollectsNoSensorsAndAStoreMinderNotStartedNoAlerts()
        {
            // Class "PC" instead of "7761" turns off sensor collection, and StartFSM "False"
            // leaves the device list empty.
            TestHost.SetValue(Rpsw, "Class", "PC");
            TestHost.SetValue(StoreMinder, "StartFSM", "False");
            new Service().Run();

            Assert.Empty(ReadXml<TerminalDynamicData>("TerminalDynamicData").Sensors);
            Assert.Empty(ReadXml<TerminalStateOfHealth>("TerminalStateOfHealth").Devices);
        }

        [Fact]
        public void FailuresGoToTheEventLogAndCollectionGoesOn()
        {
            // The odometer file and the DataFilePath folder are both pointed at paths that do not
            // exist.
            Environment.SetEnvironmentVariable("FENVIVIA_ODOMETER_FILE", Path.Combine(TestHost.Root, "missing.txt"));
            TestHost.SetValue(Fenvivia, "DataFilePath", Path.Combine(TestHost.Root, "missing"));
            new Service().Run();

            string eventLog = TestHost.EventLogText();
            // The trailing "\n" keeps InstanceID 1 from matching inside 14 or any other ID
            // beginning with 1.
            Assert.Contains("InstanceID: 1\n", eventLog);
            Assert.Contains("Unable to initialize FENVIVIA Terminal Persistent Memory library.", eventLog);
            Assert.Contains("InstanceID: 5\n", eventLog);
            Assert.Contains("Unable to read TerminalInformation.hal file.", eventLog);

            Assert.Empty(ReadXml<TerminalDynamicData>("TerminalDynamicData").Odometers);
            // The failed sources leave empty or null fields, while the gold drive and device data
            // are still written.
            Assert.Null(ReadXml<TerminalData>("TerminalData").Terminal.serialNumber);
            Assert.Equal("LP-7761-0042", ReadXml<TerminalData>("TerminalData").GoldDrive.lpin);
            Assert.Equal(2, ReadXml<TerminalStateOfHealth>("TerminalStateOfHealth").Devices.Length);
        }

        [Fact]
        public void ACollectionThatThrowsIsLoggedAndTheTimerStillRuns()
        {
            // A DataFilePath that is no string makes the first collection throw before any file is written.
            TestHost.SetValue(Fenvivia, "DataFilePath", 1);
            // Even when the first collection throws, the timer stays enabled for the next one.
            Assert.True(new Service().Run());

            string eventLog = TestHost.EventLogText();
            Assert.Contains("InstanceID: 14\n", eventLog);
            Assert.Contains("Failed to perform collection on timer.", eventLog);
        }

        [Fact]
        public void IniFileParserStripsCommentsSectionsTypesAndInlineComments()
        {
            string file = Path.Combine(TestHost.Root, "parser.ini");
            File.WriteAllLines(file, new[] { "; comment=STRING:no", "Top=1", "[ First ]", "  Name = STRING:Value one ; inline", "", "[Second]", "Plain=two" });
            IniFileParser parser = new IniFileParser();
            // ParseFile throws InvalidOperationException while no OnKeyValuePair handler is
            // attached.
            Assert.Throws<InvalidOperationException>(() => parser.ParseFile(file));

            ArrayList found = new ArrayList();
            parser.OnKeyValuePair += (section, key, value) => found.Add(section + "|" + key + "|" + value);
            parser.ParseFile(file);
            // The ";" line is dropped and "Top" gets an empty section. "[ First ]" is trimmed to
            // "First", and "STRING:" and the inline comment are stripped. The blank line yields
            // nothing.
            Assert.Equal(new[] { "|Top|1", "First|Name|Value one", "Second|Plain|two" }, found.Cast<string>());
        }

        [Fact]
        public void InstallUtilRunsTheServiceInstaller()
        {
            // The installutil path is fixed, so this test needs Mono's 4.5 profile at that
            // location and the built executable in the test output folder.
            ProcessStartInfo start = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe RpswDataCollector.exe");
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process installUtil = Process.Start(start))
            {
                string output = installUtil.StandardOutput.ReadToEnd();
                installUtil.WaitForExit();
                Assert.Equal(0, installUtil.ExitCode);
                Assert.Contains("OnCommitted", output);
            }
        }
    }
}
