/*
 * Writes service diagnostics to the Windows Application event log under a fixed source name, and
 * creates that source the first time it is needed. LogEvent builds the shared static EventLog
 * lazily through InitializeEventLog. If the source cannot be registered, the log stays null, the
 * message is dropped, and the next call tries again.
 */
using System;
using System.Diagnostics;

namespace Fenvivia.Retail.CommandCenter.RpswDataCollector
{
   class EventLogger
   {
      private const string eventLogLogName = "Application";
      private const string eventLogSource = "RpswDataCollectorService";

      /// <summary>
      /// Each numeric value is written as the event ID of the entry, so changing a number changes
      /// the ID that appears in the log for that failure.
      /// </summary>
      public enum EventId
      {
         TPM_LIB_INITIALIZATION_FAILED = 1,
         TPM_LIB_TERMINATION_FAILED = 2,
         OPEN_ALERTS_KEY_FAILED = 3,
         OPEN_ALERTS_SUBKEY_FAILED = 4,
         READ_HAL_TERMINAL_INFORMATION_FILE_FAILED = 5,
         READ_GOLD_DRIVE_INFOMATION_FAILED = 6,
         OPEN_FAN_STATUS_KEY_FAILED = 7,
         OPEN_FAN_STATUS_SUBKEY_FAILED = 8,
         OPEN_TEMPERATURE_KEY_FAILED = 9,
         OPEN_TEMPERATURE_SUBKEY_FAILED = 10,
         OPEN_VOLTAGE_KEY_FAILED = 11,
         OPEN_VOLTAGE_SUBKEY_FAILED = 12,
         READ_ODOMETERS_FAILED = 13,
         DATA_COLLECTION_FAILED = 14,
         WRITE_TERMINAL_DATA_XML_FILE_FAILED = 15,
         WRITE_DYNAMIC_TERMINAL_DATA_XML_FILE_FAILED = 16,
         WRITE_TERMINAL_STATE_OF_HEALTH_XML_FILE_FAILED = 17,
      };
      /// <summary>
      /// Shared by every caller. It stays null until initialization succeeds, and it is set back to
      /// null when creating the event source fails.
      /// </summary>
      private static EventLog eventLog;
      
      public static void LogEvent(string message, EventLogEntryType type, EventId id)
      {
         if ( eventLog == null )
         {
            InitializeEventLog();
         }
         // Checked again because initialization can leave the field null, in which case this entry
         // is skipped without any error.
         if (eventLog != null)
         {
            eventLog.WriteEntry(message, type, (int)id);
         }
      }
      private static void InitializeEventLog()
       {
         eventLog = new EventLog(eventLogLogName);
         if (!EventLog.SourceExists(eventLogSource))
         {
            try
            {
               EventLog.CreateEventSource(eventLogSource, eventLogLogName);
               eventLog.Source = eventLogSource;
            }
            catch (Exception)
            {
               // Clearing the field makes LogEvent drop the current entry and try to create the
               // source again on its next call.
               eventLog = null;
            }            
         } 
         else 
         {
            eventLog.Source = eventLogSource;
         }
      }
   }
}
