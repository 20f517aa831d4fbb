/*
 * Runs as a Windows service that starts one collection cycle at once on start and then repeats it
 * on a timer. In each cycle the shared collector gathers data, two XML files are written from it,
 * alerts are collected, and a state-of-health XML file is written. All three output paths are
 * resolved once in the constructor. Failures are written to the event log and never stop the
 * service, and the timer is paused for the whole cycle so cycles never overlap.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.IO;
using System.Timers;

namespace Fenvivia.Retail.CommandCenter.RpswDataCollector
{
    public class RpswDataCollectorService : ServiceBase
    {
        private IContainer components = null;
        /// <summary>
        /// A single collector serves every cycle; the writer methods read its TerminalData,
        /// TerminalDynamicData and CollectedStateOfHealth after the collect calls.
        /// </summary>
        private RpswDataCollector collector;
        /// <summary>
        /// These paths are resolved only in the constructor, so registry changes take effect only
        /// after the service is restarted.
        /// </summary>
        private string terminalDataXmlPath;
        private string terminalDynamicDataXmlPath;
        private string terminalStateOfHealthXmlPath;
        private System.Timers.Timer collectionTimer;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "RpswDataCollectorService";
        }

        public RpswDataCollectorService()
        {
            InitializeComponent();
            collector = new RpswDataCollector();
            terminalDataXmlPath = TerminalXmlPaths.GetTerminalDataPath();
            terminalDynamicDataXmlPath = TerminalXmlPaths.GetTerminalDynamicDataPath();
            terminalStateOfHealthXmlPath = TerminalXmlPaths.GetTerminalStateOfHealthPath();
            collectionTimer = new System.Timers.Timer();
        }

        protected override void OnStart(string[] args)
        {
            // The collector is initialized before the first cycle, which runs within this same
            // call.
            collector.Initialize();
            // The interval is 300000 ms, or 5 minutes. Because the timer is stopped while a cycle
            // runs, the 5 minutes count from the end of one cycle to the start of the next.
            collectionTimer.Interval = 300000;
            collectionTimer.Elapsed += new System.Timers.ElapsedEventHandler(CollectionTimerFired);
            // This direct call runs the first cycle synchronously, and its finally block starts
            // the timer. Null arguments are harmless because the handler ignores them.
            CollectionTimerFired(null, null);
        }

        protected override void OnStop()
        {
            // The timer is stopped before the collector is terminated.
            collectionTimer.Stop();
            collector.Terminate();
        }

        private void CollectionTimerFired(object sender, ElapsedEventArgs eventArgs)
        {
            try
            {
                // Stopping the timer here keeps an Elapsed event from re-entering while a slow
                // cycle is still running.
                collectionTimer.Stop();
                collector.CollectData();
                WriteTerminalDataXml();
                WriteTerminalDynamicDataXml();
                // Alerts are collected only after both data files are written, and the
                // state-of-health file is built from them.
                collector.CollectAlerts();
                WriteTerminalStateOfHealthXml();
            }
            catch (Exception e)
            {
                // This is reached when a collect call throws, and the rest of this cycle is
                // skipped. Write failures are caught inside their own methods, so they never get
                // here.
                string errorString = String.Format("Failed to perform collection on timer.\n\nException: {0}",
                                                   e.Message);
                EventLogger.LogEvent(errorString,
                                     EventLogEntryType.Error,
                                     EventLogger.EventId.DATA_COLLECTION_FAILED);
            }
            finally
            {
                // The timer restarts even after a failure, so collection keeps going every 5
                // minutes.
                collectionTimer.Start();
            }
        }

        /// <summary>
        /// FileMode.Create creates the file or truncates an existing one, so each cycle replaces
        /// the previous contents. Any failure is logged under its own event id and swallowed, so
        /// the cycle continues.
        /// </summary>
        private void WriteTerminalDataXml()
        {
            try
            {
                FileStream fileStream = new FileStream(terminalDataXmlPath, FileMode.Create);
                System.Xml.Serialization.XmlSerializer serializer =
                    new System.Xml.Serialization.XmlSerializer(typeof(TerminalData));
                serializer.Serialize(fileStream, collector.TerminalData);
                fileStream.Close();
            }
            catch (Exception e)
            {
                string errorString = String.Format("Unable to write terminal data XML file.\n\nException: {0}",
                                                   e.Message);
                EventLogger.LogEvent(errorString,
                                     EventLogEntryType.Error,
                                     EventLogger.EventId.WRITE_TERMINAL_DATA_XML_FILE_FAILED);
            }
        }

        /// <summary>
        /// This follows the same overwrite-and-log pattern, using the dynamic data and its own
        /// event id.
        /// </summary>
        private void WriteTerminalDynamicDataXml()
        {
            try
            {
                FileStream fileStream = new FileStream(terminalDynamicDataXmlPath, FileMode.Create);
                System.Xml.Serialization.XmlSerializer serializer =
                    new System.Xml.Serialization.XmlSerializer(typeof(TerminalDynamicData));
                serializer.Serialize(fileStream, collector.TerminalDynamicData);
                fileStream.Close();
            }
            catch (Exception e)
            {
                string errorString =
                    String.Format("Unable to write dynamic terminal data XML file.\n\nException: {0}",
                                  e.Message);
                EventLogger.LogEvent(errorString,
                                     EventLogEntryType.Error,
                                     EventLogger.EventId.WRITE_DYNAMIC_TERMINAL_DATA_XML_FILE_FAILED);
            }
        }

        /// <summary>
        /// This follows the same overwrite-and-log pattern, serializing the collector's
        /// state-of-health result.
        /// </summary>
        private void WriteTerminalStateOfHealthXml()
        {
            try
            {
                FileStream fileStream = new FileStream(terminalStateOfHealthXmlPath, FileMode.Create);
                System.Xml.Serialization.XmlSerializer serializer =
                    new System.Xml.Serialization.XmlSerializer(typeof(TerminalStateOfHealth));
                serializer.Serialize(fileStream, collector.CollectedStateOfHealth);
                fileStream.Close();
            }
            catch (Exception e)
            {
                string errorString =
                    String.Format("Unable to write terminal state of health XML file.\n\nException: {0}",
                                  e.Message);
                EventLogger.LogEvent(errorString,
                                     EventLogEntryType.Error,
                                     EventLogger.EventId.WRITE_TERMINAL_STATE_OF_HEALTH_XML_FILE_FAILED);
            }
        }
    }
}
