/*
 * Gathers terminal data into three objects that callers read through properties: static identity
 * data, dynamic sensor and odometer readings, and device alert states. The constructor reads
 * registry settings that decide whether alerts and hardware-monitor sensors are collected.
 * Initialize must run before CollectData for odometers to come from the persistent memory library,
 * and Terminate releases that library. CollectData fills identity data once, from an INI-style
 * file read with IniFileParser and from a registry key, and refreshes sensors and odometers on
 * every call; CollectAlerts refreshes device states on its own. Each missing source key or file is
 * reported to the event log only once per instance.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Collections.Generic;
using System.ServiceProcess;

using System.IO;
using System.Xml.Serialization;

using Microsoft.Win32;

namespace Fenvivia.Retail.CommandCenter.RpswDataCollector
{
   class RpswDataCollector
   {
      private TerminalData    terminalData;
      private TerminalDynamicData terminalDynamicData;
      private TerminalStateOfHealth collectedStateOfHealth;

      /// <summary>
      /// Set after the first CollectData so that identity data is read only once.
      /// </summary>
      private bool dataCollected;
      /// <summary>
      /// Decided once in the constructor. When false, CollectAlerts does nothing and Devices keeps
      /// whatever value it already had.
      /// </summary>
      private bool collectAlertData;
      /// <summary>
      /// Decided once in the constructor. When false, CollectHwMonitorData publishes an empty
      /// sensor array.
      /// </summary>
      private bool collectHwMonitorData;
      /// <summary>
      /// This flag and the six after it are set after the first logged failure of their source, so
      /// repeated collection cycles write that failure to the event log only once. Failures to open
      /// individual subkeys are not covered by these flags and are logged every time.
      /// </summary>
      private bool alertsFailureLogged;
      private bool fanStatusFailureLogged;
      private bool goldDriveFailureLogged;
      private bool temperatureFailureLogged;
      private bool terminalInfoFailureLogged;
      private bool voltageFailureLogged;
      private bool odometerFailureLogged;
      /// <summary>
      /// Null when library initialization failed. In that case odometer enumeration is skipped and
      /// Terminate does nothing.
      /// </summary>
      private TerminalPersistentMemory persistentMemory;

      /// <summary>
      /// Identifiers and labels of every odometer, filled during the first enumeration. Later calls
      /// read only the current values.
      /// </summary>
      private List<OdometerData> cachedOdometerData;
      public TerminalData TerminalData
      {
         get
         {
            return this.terminalData;
         }
      }
      public TerminalDynamicData TerminalDynamicData
      {
         get
         {
            return this.terminalDynamicData;
         }
      }
      public TerminalStateOfHealth CollectedStateOfHealth
      {
         get
         {
            return this.collectedStateOfHealth;
         }
         set
         {
            this.collectedStateOfHealth = value;
         }
      }
      /// <summary>
      /// The arrays start empty rather than null, so the three objects are usable before any
      /// collection has run.
      /// </summary>
      public RpswDataCollector()
      {
         this.terminalData =  new TerminalData();
         this.terminalData.Terminal = new Terminal();
         this.terminalData.Bios = new Bios();
         this.terminalData.Chassis = new Chassis();
         this.terminalData.GoldDrive = new GoldDrive();

         this.terminalDynamicData = new TerminalDynamicData();
         this.terminalDynamicData.Odometers = new Odometer[0];
         this.terminalDynamicData.Sensors = new Sensor[0];

         this.collectedStateOfHealth = new TerminalStateOfHealth();
         this.collectedStateOfHealth.Devices = new DeviceStateOfHealth[0];

         this.dataCollected = false;
         this.alertsFailureLogged = false;
         this.fanStatusFailureLogged = false;
         this.goldDriveFailureLogged = false;
         this.temperatureFailureLogged = false;
         this.terminalInfoFailureLogged = false;
         this.voltageFailureLogged = false;
         this.odometerFailureLogged = false;


         this.persistentMemory = new TerminalPersistentMemory();
         this.cachedOdometerData = new List<OdometerData>();

         // Alert collection is enabled when StartFSM is a string whose first character is 't' in
         // either case, as in "True". A missing value, a non-string value, an empty value,
         // "False", or a missing key leaves it disabled.
         RegistryKey rk = Registry.OpenLocalMachineSoftwareKey(@"FENVIVIA\FENVIVIA Store Minder Client\CurrentVersion", false);
        this.collectAlertData = false;
         if (rk != null )
         {
            string enabled = ReadRegistryStringValue(rk, "StartFSM");
            if (enabled.Length > 0 && enabled.ToLower()[0] == 't')
            {
                this.collectAlertData = true;
            }
            rk.Close();
         }

         this.collectHwMonitorData = false;
         rk = Registry.OpenLocalMachineSoftwareKey(@"FENVIVIA\Retail Platform Software for Windows", false);
         if (rk != null)
         {
            // Class is read first, and ClassModel is used only when Class is missing or empty.
            // Sensors are collected for any class other than "pc" in any letter case, so "PC"
            // disables collection and any other nonempty text enables it.
            string className = ReadRegistryStringValue(rk, "Class");
            if (className.Length == 0)
            {
               className = ReadRegistryStringValue(rk, "ClassModel");
            }
            if (className.Length > 0 && className.ToLower() != "pc")
            {
               this.collectHwMonitorData = true;
            }
            rk.Close();
         }
      }
      /// <summary>
      /// On failure the reason is logged and the library object is discarded, so later odometer
      /// collection and Terminate skip it. No exception reaches the caller.
      /// </summary>
      public void Initialize()
      {
         try
         {
            this.persistentMemory.InitializeTerminalPersistentMemoryLibrary();
         }
         catch (Exception ex)
         {
            string eventLogMessage = string.Format("Unable to initialize FENVIVIA Terminal Persistent Memory library.\n\nReason: {0}", ex.Message);
            EventLogger.LogEvent(eventLogMessage, System.Diagnostics.EventLogEntryType.Error, EventLogger.EventId.TPM_LIB_INITIALIZATION_FAILED);
            this.persistentMemory = null;
         }
      }
      /// <summary>
      /// A failure here is logged and not rethrown.
      /// </summary>
      public void Terminate()
      {
         if (this.persistentMemory != null)
         {
            try
            {
               this.persistentMemory.TerminateTerminalPersistentMemoryLibrary();
            }
            catch (Exception ex)
            {
               string eventLogMessage = string.Format("Unable to terminate FENVIVIA Terminal Persistent Memory library.\n\nReason: {0}", ex.Message);
               EventLogger.LogEvent(eventLogMessage, System.Diagnostics.EventLogEntryType.Error, EventLogger.EventId.TPM_LIB_TERMINATION_FAILED);
            }
         }
      }
      /// <summary>
      /// Rebuilds Devices from each subkey of the status key that has a nonempty AlertDeviceID
      /// string. Devices is replaced only when the status key opens, so a failure to open it keeps
      /// the previous array.
      /// </summary>
      public void CollectAlerts()
      {
         if (this.collectAlertData)
         {
            RegistryKey rk = Registry.OpenLocalMachineSoftwareKey(@"FENVIVIA\FENVIVIA Store Minder Client\StateOfHealth\Status", false);
            if (rk != null)
            {
               List<DeviceStateOfHealth> deviceStates = new List<DeviceStateOfHealth>();
               string[] keys = rk.GetSubKeyNames();
               foreach (string key in keys)
               {
                  RegistryKey subKey = rk.OpenSubKey(key, false);
                  if (subKey != null)
                  {
                     DeviceStateOfHealth deviceState = new DeviceStateOfHealth();

                     // Only process this device if it has Alert values.
                     string alertDeviceId = ReadRegistryStringValue(subKey, "AlertDeviceID");
                     if (alertDeviceId.Length > 0)
                     {
                        string alertSeverity = ReadRegistryStringValue(subKey, "AlertSeverity");
                        string alertSource = ReadRegistryStringValue(subKey, "AlertSource");
                        string alertEventId = ReadRegistryStringValue(subKey, "AlertEventID");
                        string alertDescription = ReadRegistryStringValue(subKey, "AlertDescription");
                        // Only these two exact strings map to alert states. Any other severity,
                        // including an empty value or different letter case such as "attention
                        // now", is recorded as Healthy.
                        switch (alertSeverity)
                        {
                           case "Attention Now":
                              deviceState.state = StateOfHealth.AttentionNowHigh;
                              break;
                           case "Attention Soon":
                              deviceState.state = StateOfHealth.AttentionSoonHigh;
                              break;
                           default:
                              deviceState.state = StateOfHealth.Healthy;
                              break;
                        }
                        deviceState.source = alertSource;
                        deviceState.device = alertDeviceId;
                        // For example, event ID "E1" and description "text" produce "E1 - text".
                        deviceState.description = string.Format("{0} - {1}", alertEventId, alertDescription);
                        deviceStates.Add(deviceState);
                     }
                     subKey.Close();
                  }
                  else
                  {
                     string eventLogMessage = string.Format("Unable to open Alerts subkey in registry.\n\nSubkey: SOFTWARE\\FENVIVIA\\FENVIVIA Store Minder Client\\StateOfHealth\\Status\\{0}", key);
                     EventLogger.LogEvent(eventLogMessage, System.Diagnostics.EventLogEntryType.Error, EventLogger.EventId.OPEN_ALERTS_SUBKEY_FAILED);
                  }
               }
               rk.Close();
               this.collectedStateOfHealth.Devices = deviceStates.ToArray();
            }
            else
            {
               if (!this.alertsFailureLogged)
               {
                  EventLogger.LogEvent("Unable to open Alerts key in registry.", System.Diagnostics.EventLogEntryType.Information, EventLogger.EventId.OPEN_ALERTS_KEY_FAILED);
                  this.alertsFailureLogged = true;
               }
            }
         }
      }
      /// <summary>
      /// Both identity readers catch or log their own failures, so dataCollected becomes true even
      /// when nothing was found, and identity data is not retried on later calls.
      /// </summary>
      public void CollectData()
      {
         if ( !this.dataCollected )
         {
            CollectHalTerminalInformationData();
            CollectGoldDriveData();
            this.dataCollected = true;
         }
         CollectHwMonitorData();
         CollectOdometerData();
      }
      private void CollectHalTerminalInformationData()
      {
         string terminalInformationFilePath = Path.Combine(RpswPaths.GetRpswDataFileRoot(),@"Config\NCRHAL\TerminalInformation.hal");
         IniFileParser iniParser = new IniFileParser();
         // Every key in the file, in any section, is passed to OnTerminalInfoPropertyFound.
         iniParser.OnKeyValuePair += new IniFileParser.KeyValuePairEvent(this.OnTerminalInfoPropertyFound);
         try
         {
            // A missing or unreadable file throws from ParseFile. Fields set before the failure
            // keep their values, and the failure is logged only once.
            iniParser.ParseFile(terminalInformationFilePath);
         }
         catch (Exception ex)
         {
            if (!this.terminalInfoFailureLogged)
            {
               string eventLogMessage = string.Format("Unable to read TerminalInformation.hal file.\n\nException: {0}", ex.Message);
               EventLogger.LogEvent(eventLogMessage, System.Diagnostics.EventLogEntryType.Error, EventLogger.EventId.READ_HAL_TERMINAL_INFORMATION_FILE_FAILED);
               this.terminalInfoFailureLogged = true;
            }
         }
      }
      private void CollectGoldDriveData()
      {
         RegistryKey rk = Registry.OpenLocalMachineSoftwareKey(@"FENVIVIA\Gold Drive", false);
         if (rk != null)
         {
            // Values that are missing or not strings are stored as empty strings by
            // ReadRegistryStringValue.
            this.terminalData.GoldDrive.lpin = ReadRegistryStringValue(rk, "LPIN");
            this.terminalData.GoldDrive.partNumber = ReadRegistryStringValue(rk, "PartNumber");
            this.terminalData.GoldDrive.version = ReadRegistryStringValue(rk, "Release");
            rk.Close();
         }
         else
         {
            if (!this.goldDriveFailureLogged)
            {
               EventLogger.LogEvent("Unable to read gold drive information in registry.", System.Diagnostics.EventLogEntryType.Information, EventLogger.EventId.READ_GOLD_DRIVE_INFOMATION_FAILED);
               this.goldDriveFailureLogged = true;
            }
         }
      }
      /// <summary>
      /// Sensors is replaced on every call, with fan readings first, then temperature, then
      /// voltage. When monitoring is disabled it becomes an empty array.
      /// </summary>
      private void CollectHwMonitorData()
      {
         List<Sensor> sensors = new List<Sensor>();
         if (this.collectHwMonitorData)
         {
            CollectHwMonitorFanData(sensors);
            CollectHwMonitorTemperatureData(sensors);
            CollectHwMonitorVoltageData(sensors);
         }
         this.terminalDynamicData.Sensors = sensors.ToArray();
      }
      /// <summary>
      /// Each subkey becomes one Fan sensor built from its Description and Value strings. A Value
      /// stored as a non-string kind is recorded as empty.
      /// </summary>
      private void CollectHwMonitorFanData(List<Sensor> sensors)
      {
         RegistryKey rk = Registry.OpenLocalMachineSoftwareKey(@"FENVIVIA\RSM\HWMonitor\Fan Status", false);
         if (rk != null)
         {
            string[] keys = rk.GetSubKeyNames();
            foreach (string key in keys)
            {
               RegistryKey subKey = rk.OpenSubKey(key, false);
               if (subKey != null)
               {
                  Sensor sensor = new Sensor();
                  sensor.type = SensorType.Fan;
                  sensor.name = ReadRegistryStringValue(subKey, "Description");
                  sensor.value = ReadRegistryStringValue(subKey, "Value");
                  sensors.Add(sensor);
                  subKey.Close();
               }
               else
               {
                  string eventLogMessage = string.Format("Unable to open Fan Status subkey in registry.\n\nSubkey: SOFTWARE\\FENVIVIA\\RSM\\HWMonitor\\Fan Status\\{0}", key);
                  EventLogger.LogEvent(eventLogMessage, System.Diagnostics.EventLogEntryType.Error, EventLogger.EventId.OPEN_FAN_STATUS_SUBKEY_FAILED);
               }
            }
            rk.Close();
         }
         else
         {
            if (!this.fanStatusFailureLogged)
            {
               EventLogger.LogEvent("Unable to open Fan Status key in registry.", System.Diagnostics.EventLogEntryType.Information, EventLogger.EventId.OPEN_FAN_STATUS_KEY_FAILED);
               this.fanStatusFailureLogged = true;
            }
         }
      }
      /// <summary>
      /// Same pattern as the fan method, using the temperature key, the Temperature sensor type and
      /// the temperature event IDs.
      /// </summary>
      private void CollectHwMonitorTemperatureData(List<Sensor> sensors)
      {
         RegistryKey rk = Registry.OpenLocalMachineSoftwareKey(@"FENVIVIA\RSM\HWMonitor\Temperature", false);
         if (rk != null)
         {
            string[] keys = rk.GetSubKeyNames();
            foreach (string key in keys)
            {
               RegistryKey subKey = rk.OpenSubKey(key, false);
               if (subKey != null)
               {
                  Sensor sensor = new Sensor();
                  sensor.type = SensorType.Temperature;
                  sensor.name = ReadRegistryStringValue(subKey, "Description");
                  sensor.value = ReadRegistryStringValue(subKey, "Value");
                  sensors.Add(sensor);
                  subKey.Close();
               }
               else
               {
                  string eventLogMessage = string.Format("Unable to open Temperature subkey in registry.\n\nSubkey: SOFTWARE\\FENVIVIA\\RSM\\HWMonitor\\Temperature\\{0}", key);
                  EventLogger.LogEvent(eventLogMessage, System.Diagnostics.EventLogEntryType.Error, EventLogger.EventId.OPEN_TEMPERATURE_SUBKEY_FAILED);
               }
            }
            rk.Close();
         }
         else
         {
            if (!this.temperatureFailureLogged)
            {
               EventLogger.LogEvent("Unable to open Temperature key in registry.", System.Diagnostics.EventLogEntryType.Information, EventLogger.EventId.OPEN_TEMPERATURE_KEY_FAILED);
               this.temperatureFailureLogged = true;
            }
         }
      }
      /// <summary>
      /// Same pattern as the fan method, using the voltage key, the Voltage sensor type and the
      /// voltage event IDs.
      /// </summary>
      private void CollectHwMonitorVoltageData(List<Sensor> sensors)
      {
         RegistryKey rk = Registry.OpenLocalMachineSoftwareKey(@"FENVIVIA\RSM\HWMonitor\Voltage", false);
         if (rk != null)
         {
            string[] keys = rk.GetSubKeyNames();
            foreach (string key in keys)
            {
               RegistryKey subKey = rk.OpenSubKey(key, false);
               if (subKey != null)
               {
                  Sensor sensor = new Sensor();
                  sensor.type = SensorType.Voltage;
                  sensor.name = ReadRegistryStringValue(subKey, "Description");
                  sensor.value = ReadRegistryStringValue(subKey, "Value");
                  sensors.Add(sensor);
                  subKey.Close();
               }
               else
               {
                  string eventLogMessage = string.Format("Unable to open Voltage subkey in registry.\n\nSubkey: SOFTWARE\\FENVIVIA\\RSM\\HWMonitor\\Voltage\\{0}", key);
                  EventLogger.LogEvent(eventLogMessage, System.Diagnostics.EventLogEntryType.Error, EventLogger.EventId.OPEN_VOLTAGE_SUBKEY_FAILED);
               }
            }
            rk.Close();
         }
         else
         {
            if (!this.voltageFailureLogged)
            {
               EventLogger.LogEvent("Unable to open Voltage key in registry.", System.Diagnostics.EventLogEntryType.Information, EventLogger.EventId.OPEN_VOLTAGE_KEY_FAILED);
               this.voltageFailureLogged = true;
            }
         }
      }
      /// <summary>
      /// Works in two phases: a one-time enumeration of devices and odometers into the cache, then
      /// a fresh value read for each cached odometer on every call. If the library is unavailable
      /// and the cache is empty, the loop has nothing to do and Odometers becomes an empty array.
      /// </summary>
      private void CollectOdometerData()
      {
         try
         {
            // Enumeration runs only while the cache is empty. Entries added before an exception
            // stay cached, and because the list is then nonempty, enumeration does not run again.
            if ( this.cachedOdometerData.Count == 0 && this.persistentMemory != null )
            {
               uint[] deviceIds = this.persistentMemory.GetOdometerDeviceIdentifiers();
               foreach (uint deviceId in deviceIds)
               {
                  string deviceLabel = this.persistentMemory.GetOdometerDeviceLabel(deviceId);
                  uint[] odometerIds = this.persistentMemory.GetOdometerIdentifiers(deviceId);
                  foreach (uint odometerId in odometerIds)
                  {
                     OdometerData odometerData = new OdometerData();
                     odometerData.DeviceId = deviceId;
                     odometerData.OdometerId = odometerId;
                     odometerData.DeviceLabel = deviceLabel;
                     odometerData.OdometerLabel = this.persistentMemory.GetOdometerLabel(deviceId, odometerId);
                     odometerData.OdometerUnitsLabel = this.persistentMemory.GetOdometerUnitsLabel(deviceId, odometerId);
                     this.cachedOdometerData.Add(odometerData);
                  }
               }
            }
            List<Odometer> odometers = new List<Odometer>();
            foreach (OdometerData odometerData in this.cachedOdometerData)
            {
               Odometer odometer = new Odometer();
               odometer.device = odometerData.DeviceLabel;
               odometer.name = odometerData.OdometerLabel;
               // Values are read on every call, while labels come from the cache.
               uint odometerValue = this.persistentMemory.GetOdometerValue(odometerData.DeviceId, odometerData.OdometerId);
               // For example, a value of 1520 with units label "hours" gives "1520 hours", and
               // with an empty units label gives "1520".
               if (odometerData.OdometerUnitsLabel.Length > 0)
               {
                  odometer.value = string.Format("{0} {1}", odometerValue, odometerData.OdometerUnitsLabel);
               }
               else
               {
                  odometer.value = string.Format("{0}", odometerValue);
               }
               odometers.Add(odometer);
            }
            // Assigned only after every value has been read, so a failure in any read keeps the
            // previous Odometers array.
            this.terminalDynamicData.Odometers = odometers.ToArray();
         }
         catch (Exception ex)
         {
            if (!this.odometerFailureLogged)
            {
               string eventLogMessage = string.Format("Unable to collect odometers.\n\nReason: {0}", ex.Message);
               EventLogger.LogEvent(eventLogMessage, System.Diagnostics.EventLogEntryType.Error, EventLogger.EventId.READ_ODOMETERS_FAILED);
               this.odometerFailureLogged = true;
            }
         }
      }
      /// <summary>
      /// The section name is ignored, so a key that appears in several sections keeps the last
      /// value read. Matching is case-sensitive, and names not listed are ignored.
      /// </summary>
      private void OnTerminalInfoPropertyFound(string section, string propertyName, string propertyValue)
      {
         switch (propertyName)
         {
            case "ClassModel":
               this.terminalData.Terminal.classModel = propertyValue;
               break;
            case "SerialNumber":
               this.terminalData.Terminal.serialNumber = propertyValue;
               break;
            case "MotherboardID":
               this.terminalData.Terminal.motherboardId = propertyValue;
               break;
            case "Manufacture":
               this.terminalData.Terminal.manufacturer = propertyValue;
               break;
            case "OEMString":
               this.terminalData.Bios.oem = propertyValue;
               break;
            case "BiosReleaseDate":
               this.terminalData.Bios.releaseDate = propertyValue;
               break;
            case "BiosROMSize":
               this.terminalData.Bios.size = propertyValue;
               break;
            case "BiosVendor":
               this.terminalData.Bios.vendor = propertyValue;
               break;
            case "BiosVersion":
               this.terminalData.Bios.version = propertyValue;
               break;
            case "ChassisMfg":
               this.terminalData.Chassis.manufacturer = propertyValue;
               break;
            case "ChassisSerialNumber":
               this.terminalData.Chassis.serialNumber = propertyValue;
               break;
            case "ChassisVersion":
               this.terminalData.Chassis.version = propertyValue;
               break;
         }
      }
      /// <summary>
      /// Returns an empty string when the value is absent, is not a plain String kind (for example
      /// a DWORD or ExpandString), or reading it throws. An absent value makes GetValueKind throw,
      /// and that exception is swallowed here.
      /// </summary>
      private string ReadRegistryStringValue(RegistryKey key, string valueName)
      {
         string value = "";
         try
         {
            RegistryValueKind valueKind = key.GetValueKind(valueName);
            if (valueKind == RegistryValueKind.String)
            {
               value = (string)key.GetValue(valueName);
            }
         }
         catch (Exception)
         {
         }
         return value;
      }
   }
}
