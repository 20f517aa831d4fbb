/*
 * Exposes a handle-based registry API over HKEY_LOCAL_MACHINE as a COM+ serviced component, with
 * event-log tracing. A caller first passes a signed byte block to Validate, then obtains numeric
 * handles from OpenKey or CreateKey, uses those handles with the Read*, Write*, Delete* and
 * enumeration methods, and releases each with CloseKey. Handles map to open RegistryKey objects in
 * a per-instance dictionary, and every method reuses the shared m_hkey field as scratch space for
 * the key it looked up. Most methods return 0 on success and 1 on failure, and the key-opening
 * methods return 2 when Validate has not succeeded. A flag read once in the constructor decides
 * whether tracing messages reach the Application event log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.EnterpriseServices;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace GallaRia
{
    /// <summary>
    /// COM-facing contract. Handles are plain unsigned numbers issued by OpenKey or CreateKey, and
    /// results come back through out and ref parameters instead of exceptions.
    /// </summary>
    public interface IRegComponent
    {
        void CloseKey(uint nKey);
        uint CreateKey(out uint nKey, string sKeyName);
        uint DeleteKey(uint nKey, string sKeyName);
        uint DeleteValue(uint nKey, string sKeyName);
        void GetVersionInfo(out string sVersion);
        uint OpenKey(out uint nKey, string sKeyName);
        uint ReadBinary(uint nKey, string sValue, ref byte[] cData, uint nDataLen);
        uint ReadBinaryString(uint nKey, string sValue, ref byte[] cData, uint cbData);
        uint ReadDWORD(uint nKey, string sValueName, out uint dwData);
        uint ReadEnumKey(uint nKey, ref uint nIndex, out uint nNumKeys, out string sSubKey);
        uint ReadEnumValue(uint nKey, ref uint nIndex, out uint nNumValues, out string sValue, out uint nType, out string sData);
        uint ReadNumber(uint nKey, string sValueName, out int nNumber, uint Options);
        uint ReadString(uint nKey, string sValueName, out string sData);
        uint WriteBinaryString(uint nKey, string sValueName, byte[] cData, uint cbData);
        uint WriteDWORD(uint nKey, string sValueName, uint dwData);
        uint WriteNumber(uint nKey, string sValueName, int nNumber);
        uint WriteString(uint nKey, string sValueName, string sData);
        uint Validate(ref byte[] cKey, uint nDataLen);
    }

    /// <summary>
    /// ClassInterfaceType.None exposes only IRegComponent to COM clients.
    /// ComponentAccessControl(false) turns off COM+ role-based access checks at the component
    /// level.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComponentAccessControl(false)]
    public class RegComponent : ServicedComponent, IRegComponent
    {
        /// <summary>
        /// Maps each handle number handed to a caller to the RegistryKey it owns. Keys stay open
        /// until CloseKey removes them.
        /// </summary>
        private Dictionary<UInt32, RegistryKey> m_RegKeyDictionary;
        /// <summary>
        /// Next handle number to issue. It starts at 1, so 0 is never a live handle and can serve
        /// as the failure value for nKey. The counter only grows within an instance, so handles are
        /// not reused unless the uint wraps; if it wraps onto a number still in use, Add throws and
        /// the open is rolled back.
        /// </summary>
        private uint m_nHkeyInstance = 1;        
        /// <summary>
        /// Used only inside the constructor to read the logging switch. It is closed and set back
        /// to null before the constructor returns.
        /// </summary>
        private RegistryKey m_hklm = null;
        /// <summary>
        /// Shared scratch reference. OpenKey and CreateKey store a new key here, and every
        /// handle-based method overwrites it through TryGetValue, so its value depends on the last
        /// call made.
        /// </summary>
        private RegistryKey m_hkey = null;
        /// <summary>
        /// Set only in the constructor, when the OPSLogEnable value is the string "1". It gates
        /// OposLogEvent and does not affect direct m_log.WriteEntry calls.
        /// </summary>
        private bool m_bLogEnable = false;
        /// <summary>
        /// Writer for the Application log under the GallaRia source. It is used both for gated
        /// tracing and for unconditional failure messages.
        /// </summary>
        private EventLog m_log;
        /// <summary>
        /// Set by Validate. OpenKey and CreateKey refuse to issue handles while it is false. Every
        /// other method only accepts handles from those two methods, so in practice all of them
        /// depend on a prior successful Validate.
        /// </summary>
        private bool m_bValid = false;
        /// <summary>
        /// Records whether the last key was opened with write access or only read access after a
        /// fallback. CreateKey always sets it to true.
        /// </summary>
        private bool m_bReadWrite = true;
        /// <summary>
        /// Prepares logging before any registry work, reads the logging switch from a fixed key,
        /// and creates an empty handle table. Validation is left false, so a new instance cannot
        /// open keys until Validate succeeds.
        /// </summary>
        public RegComponent()
        {
            //Setup the message log
            string sComponent = "RegComponent";
            m_bReadWrite = true;
            // Registers the event source under the Application log the first time it is missing,
            // so that the EventLog created below has a source to write under.
            if (!EventLog.SourceExists("GallaRia"))
            {
                EventSourceCreationData nLogsrc = new EventSourceCreationData("GallaRia", "Application");
                EventLog.CreateEventSource(nLogsrc);
            }

            m_log = new EventLog("Application", ".", "GallaRia");

            m_hklm = null;
            m_nHkeyInstance = 1;

            //Try to open as read/write
            try
            {
                // Tries read/write access first. A SecurityException is turned into null, so both
                // a denial and a missing key lead to the read-only attempt below.
                m_hklm = Registry.LocalMachine.OpenSubKey(@"Software\OleForRetail\ServiceInfo\FENVIVIA", RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch (System.Security.SecurityException)
            {
                m_hklm = null;
            }
            // Falls back to read-only access, which is enough to read the logging switch. If the
            // key is still missing, OpenSubKey returns null again and the failure is logged.
            if (m_hklm == null)
            {
                m_bReadWrite = false;
                m_hklm = Registry.LocalMachine.OpenSubKey(@"Software\OleForRetail\ServiceInfo\FENVIVIA", RegistryKeyPermissionCheck.ReadSubTree);
            }

            if (m_hklm == null)
            {
                m_log.WriteEntry(sComponent + ", ServiceInfo\\FENVIVIA Subkey open failed.");
            }
            else
            {
                //Get the debug flag.  
                try
                {
                    string strLoggingSwitch = "";
                    string sLogName = "OPSLogEnable";
                    // GetValueKind throws when OPSLogEnable does not exist. The empty catch below
                    // absorbs that, so logging simply stays disabled.
                    if (m_hklm.GetValueKind(sLogName) == RegistryValueKind.String)
                    {
                        object oData = m_hklm.GetValue(sLogName);
                        if (null == oData)
                        {
                            strLoggingSwitch = "";
                        }
                        else
                        {
                            strLoggingSwitch = (string)oData;
                            // Only the exact string "1" enables logging. Values such as "true" or
                            // " 1" leave it off.
                            if (strLoggingSwitch.Equals("1"))
                            {
                                m_bLogEnable = true;
                                OposLogEvent(sComponent + ", Logging parameter = " + (m_bLogEnable ? "true" : "false"));
                            }
                        }
                    }
                    else
                    {
                        m_log.WriteEntry(sComponent + ", Logging parameter is not a string.");
                    }
                }
                catch (Exception)
                {
                }
            }

            // The handle table starts empty, with capacity for one entry, and grows as keys are
            // opened.
            m_RegKeyDictionary = new Dictionary<UInt32, RegistryKey>(1);

            if (m_hklm != null)
            {
                // Releases the registry handle right away, because the switch is read only once
                // per instance.
                m_hklm.Close();
            }
            m_hklm = null;

        }
        
        /// <summary>
        /// Reports a fixed version string through the out parameter and traces it when logging is
        /// enabled.
        /// </summary>
        public void GetVersionInfo(out string sVersion)
        {
            sVersion = "1.0.1.0";

            OposLogEvent("GetVersionInfo, " + "GallaRia Version " + sVersion);
        }

        // Open the key using the Form "SOFTWARE\....\...." or "SYSTEM\\....\...."
        public UInt32 OpenKey(out UInt32 nKey, string sKeyName)
        {
            // Opens sKeyName relative to HKEY_LOCAL_MACHINE and registers it under a new handle.
            // It returns 0 with nKey set, 1 with nKey 0 if the key cannot be opened or registered,
            // and 2 with nKey 0 if Validate has not succeeded.
            OposLogEvent("+OpenKey,  KeyName " + sKeyName);

            // The validation gate. Without a prior successful Validate, no handle is issued.
            if (m_bValid)
            {
                m_bReadWrite = true;
                try
                {
                    //Try to open as read/write
                    try
                    {
                        // Tries write access first, so that Write* and Delete* calls can work on
                        // the returned handle. A SecurityException here is treated the same as a
                        // missing key.
                        m_hkey = Registry.LocalMachine.OpenSubKey(sKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    }
                    catch (System.Security.SecurityException)
                    {
                        m_hkey = null;
                    }
                    // Falls back to read-only access. Write calls on such a handle later fail
                    // inside SetValue and return 1.
                    if (m_hkey == null)
                    {
                        m_bReadWrite = false;
                        m_hkey = Registry.LocalMachine.OpenSubKey(sKeyName, RegistryKeyPermissionCheck.ReadSubTree);
                    }
                    if (m_hkey != null)
                    {
                        try
                        {
                            // Registers the key before the counter advances. For example, with
                            // m_nHkeyInstance at 3 the caller gets nKey = 3 and the next open gets
                            // 4.
                            m_RegKeyDictionary.Add(m_nHkeyInstance, m_hkey);
                            OposLogEvent("OpenKey Added to Dictionary, instance# = " + m_nHkeyInstance);
                            nKey = m_nHkeyInstance;
                            m_nHkeyInstance++;
                            OposLogEvent("OpenKey success, nKey = " + nKey.ToString() + "KeyName= " + sKeyName);
                        }
                        catch (ArgumentException)
                        {
                            // On a duplicate handle number, closes the key just opened so it is
                            // not left open without an owner.
                            OposLogEvent("-OpenKey Dictionary add failed, closing key.");
                            m_hkey.Close();
                            nKey = 0;
                            return 1;
                        }
                    }
                    else
                    {
                        OposLogEvent("-OpenKey Failed.");
                        nKey = 0;
                        return 1;
                    }
                }
                catch (Exception e)
                {
                    OposLogEvent("-OpenKey:OpenSubKey exception = " + e.ToString());
                    nKey = 0;
                    return 1;
                }
                // This success path is reached only after the key was added to the table and nKey
                // was assigned.
                OposLogEvent("-OpenKey key/value pair count = " + m_RegKeyDictionary.Count());
                return 0;
            }

            m_log.WriteEntry("-OpenKey failed.  Not Validated.");
            nKey = 0;
            return 2;
        }//OpenKey


        /// <summary>
        /// Closes the RegistryKey behind nKey and drops it from the table, so that handle number is
        /// no longer accepted. An unknown handle is only logged, and the method reports nothing
        /// back to the caller.
        /// </summary>
        public void CloseKey(UInt32 nKey)
        {
            OposLogEvent("+CloseKey, nKey = " + nKey);
            try
            {
                // TryGetValue writes into the shared m_hkey. On a miss it sets m_hkey to null, so
                // the catch block below can only close a key that was found for this call.
                if (m_RegKeyDictionary.TryGetValue(nKey, out m_hkey))
                {
                    if (m_hkey != null)
                    {
                        m_hkey.Close();
                    }

                    OposLogEvent("CloseKey success, remove instance# = " + Convert.ToString(nKey));
                    // The key is removed after it is closed. A later call with the same number
                    // falls into the missing-entry branch.
                    m_RegKeyDictionary.Remove(nKey);
                }
                else
                {
                    OposLogEvent("CloseKey Failed.");
                }
            }
            catch (Exception e)
            {
                // If anything after the lookup throws, the key is still closed so the registry
                // handle is released.
                OposLogEvent("CloseKey Dictionary Remove key exception = " + e.ToString());
                if (m_hkey != null)
                {
                    m_hkey.Close();
                }
                nKey = 0;
            }
            OposLogEvent("-CloseKey key/value pair count = " + m_RegKeyDictionary.Count());
        }//CloseKey


        /// <summary>
        /// Opens sKeyName under HKEY_LOCAL_MACHINE, creating it if needed, and registers it under a
        /// new handle with the same numbering and return codes as OpenKey.
        /// </summary>
        public UInt32 CreateKey(out UInt32 nKey, string sKeyName)
        {


            OposLogEvent("+CreateKey,  KeyName " + sKeyName);

            if (m_bValid)
            {
                m_bReadWrite = true;

                nKey = 0;

                try
                {
                    // CreateSubKey opens the key with write access, which is why m_bReadWrite was
                    // set to true above. Access denial surfaces as an exception and returns 1.
                    m_hkey = Registry.LocalMachine.CreateSubKey(sKeyName);
                    if (m_hkey != null)
                    {
                        try
                        {
                            OposLogEvent("CreateKey Add to Dictionary, instance# = " + m_nHkeyInstance);
                            m_RegKeyDictionary.Add(m_nHkeyInstance, m_hkey);
                            nKey = m_nHkeyInstance;
                            m_nHkeyInstance++;
                            OposLogEvent("CreateKey success, instance# = " + nKey.ToString() + "KeyName= " + sKeyName);
                        }
                        catch (ArgumentException)
                        {
                            OposLogEvent("-CreateKey Dictionary add failed, closing key.KeyName= " + sKeyName);
                            m_hkey.Close();
                            nKey = 0;
                            return 1;
                        }
                    }
                    else
                    {
                        OposLogEvent("-CreateKey Failed.");
                        nKey = 0;
                        return 1;
                    }
                }
                catch (Exception e)
                {
                    OposLogEvent("-CreateKey exception = " + e.ToString());
                    nKey = 0;
                    return 1;
                }
                OposLogEvent("-CreateKey key/value pair count = " + m_RegKeyDictionary.Count());
                return 0;
            }

            m_log.WriteEntry("-CreateKey failed.  Not Validated.");
            nKey = 0;
            return 2;

        }//CreateKey


        /// <summary>
        /// Reads a string value into sData. It returns 1 for an unknown handle, a missing value or
        /// a read error, and 0 otherwise.
        /// </summary>
        public UInt32 ReadString(UInt32 nKey, string sValueName, out string sData)
        {

            sData = "";

            OposLogEvent("+ReadString, nKey = " + nKey.ToString() + " KeyName = " + sValueName);
            try
            {
                if (m_RegKeyDictionary.TryGetValue(nKey, out m_hkey))
                {
                    try
                    {
                        // GetValueKind throws for a missing value, so a missing name ends in the
                        // catch below and returns 1.
                        if (m_hkey.GetValueKind(sValueName) == RegistryValueKind.String)
                        {
                            object oData = m_hkey.GetValue(sValueName);
                            if (null == oData)
                            {
                                OposLogEvent("ReadString GetValue returned null.");
                                sData = "";
                                return 1;
                            }
                            else
                            {
                                sData = (string)oData;
                            }
                        }
                        else
                        {
                            // A value of another kind is only logged. Execution falls through to
                            // return 0 with sData still empty.
                            OposLogEvent("ReadString GetValueKind is not a string.");
                        }

                    }
                    catch (Exception e)
                    {
                        OposLogEvent("ReadString GetValue Exception = " + e.ToString());
                        sData = "";
                        return 1;
                    }
                }
                else
                {
                    OposLogEvent("ReadString missing dictionary entry.");
                    nKey = 0;
                    sData = "";
                    return 1;
                }
            }
            catch (Exception e)
            {
                OposLogEvent("-ReadString exception = " + e.ToString());
                nKey = 0;
                return 1;
            }
            return 0;
        }//ReadString


        /// <summary>
        /// Stores sData as a string value under the opened key. A null name or null data returns 1
        /// before anything is written.
        /// </summary>
        public UInt32 WriteString(UInt32 nKey, string sValueName, string sData)
        {
            // The full data text is written to the event log whenever logging is enabled.
            OposLogEvent("+WriteStringnKey = " + nKey.ToString() + ", Name = " + sValueName + ", Data = " + sData);
            try
            {
                if (m_RegKeyDictionary.TryGetValue(nKey, out m_hkey))
                {
                    // Both inputs are checked before SetValue, so a null name never reaches the
                    // registry call.
                    if ((sValueName == null) || (sData == null))
                    {
                        OposLogEvent("WriteString input string null.");
                        nKey = 0;
                        return 1;
                    }
                    else
                    {
                        try
                        {
                            // UnauthorizedAccessException typically comes from a handle that
                            // OpenKey opened read-only. It is logged separately, but the caller
                            // receives the same 1 as for any other write failure.
                            m_hkey.SetValue(sValueName, sData, RegistryValueKind.String);
                        }
                        catch (UnauthorizedAccessException e)
                        {
                            OposLogEvent("WriteString Read Only Exception = " + e.ToString());
                            nKey = 0;
                            return 1;
                        }
                        catch (Exception e)
                        {
                            OposLogEvent("WriteString SetValue Exception = " + e.ToString());
                            nKey = 0;
                            return 1;
                        }
                    }
                }
                else
                {
                    OposLogEvent("WriteString missing dictionary entry.");
                    nKey = 0;
                    return 1;
                }
            }
            catch (Exception e)
            {
                OposLogEvent("-WriteString exception = " + e.ToString());
                nKey = 0;
                return 1;
            }
            return 0;
        }//WriteString

        /// <summary>
        /// Parses an integer stored as a string value and ignores the Options argument. It accepts
        /// only string-kind values, and optional text after "-&gt;" is cut off before parsing.
        /// </summary>
        public UInt32 ReadNumber(UInt32 nKey, string sValueName, out int nNumber, UInt32 Options)
        {
            OposLogEvent("+ReadNumber, nKey = " + nKey.ToString() + " KeyName = " + sValueName);
            nNumber = 0;
            try
            {
                if (m_RegKeyDictionary.TryGetValue(nKey, out m_hkey))
                {
                    try
                    {
                        if (m_hkey.GetValueKind(sValueName) == RegistryValueKind.String)
                        {
                            object oData = m_hkey.GetValue(sValueName);
                            if (null == oData)
                            {
                                OposLogEvent("ReadNumber GetValue returned null.");
                                nNumber = 0;
                                return 1;
                            }
                            else
                            {
                                string sData = (string)oData;
                                // Finds a trailing "->" annotation. An index of 0 means the string
                                // starts with "->", and that case is not trimmed.
                                int nIndex = sData.IndexOf("->");
                                if (nIndex > 0)
                                {
                                    // Keeps the text up to one character before "->", which drops
                                    // the separator space. For example, "42 -> default" gives
                                    // IndexOf 3 and Substring(0, 2) = "42".
                                    sData = sData.Substring(0, nIndex - 1);
                                }
                                if (sData.Length > 0)
                                {
                                    // Text that is not a valid Int32 makes Convert.ToInt32 throw.
                                    // The inner catch turns that into 1 with nNumber 0. Empty text
                                    // instead returns 0 with nNumber left at 0.
                                    nNumber = Convert.ToInt32(sData);
                                }
                                else
                                {
                                    OposLogEvent("ReadNumber value length is zero.");
                                }
                            }//else
                        }
                        else //Registry value, not a string
                        {
                            OposLogEvent("ReadNumber is not type string.");
                            nNumber = 0;
                            return 1;
                        }

                    }
                    catch (Exception e)
                    {
                        OposLogEvent("ReadNumber GetValue Exception: " + e.ToString());
                        nNumber = 0;
                        return 1;
                    }
                }
                else
                {
                    OposLogEvent("ReadNumber missing dictionary entry.");
                    nNumber = 0;
                    return 1;
                }
            }
            catch (Exception e)
            {
                OposLogEvent("-ReadNumber exception = " + e.ToString());
                nKey = 0;
                return 1;
            }
            return 0;
        }//ReadNumber

        /// <summary>
        /// Stores a signed integer as a DWORD value. A null value name returns 1 before the write.
        /// </summary>
        public UInt32 WriteNumber(UInt32 nKey, string sValueName, int nNumber)
        {
            OposLogEvent("+WriteNumber, nKey = " + nKey.ToString() + ", KeyName = " + sValueName + ", Number = " + nNumber.ToString());
            try
            {
                if (m_RegKeyDictionary.TryGetValue(nKey, out m_hkey))
                {
                    if (sValueName == null)
                    {
                        OposLogEvent("WriteString input string null.");
                        nKey = 0;
                        return 1;
                    }
                    else
                    {
                        try
                        {
                            // A negative nNumber is stored as its 32-bit two's-complement pattern.
                            // For example, -1 is stored as 0xFFFFFFFF.
                            m_hkey.SetValue(sValueName, nNumber, RegistryValueKind.DWord);
                        }
                        catch (UnauthorizedAccessException e)
                        {
                            OposLogEvent("WriteNumber Read Only Exception = " + e.ToString());
                            nKey = 0;
                            return 1;
                        }
                        catch (Exception e)
                        {
                            OposLogEvent("WriteNumber SetValue Exception = " + e.ToString());
                            nKey = 0;
                            return 1;
                        }

                    }
                }
                else
                {
                    OposLogEvent("-WriteNumber missing dictionary entry.");
                    nKey = 0;
                    return 1;
                }
            }
            catch (Exception e)
            {
                OposLogEvent("-WriteNumber exception = " + e.ToString());
                nKey = 0;
                return 1;
            }
            return 0;
        }//WriteNumber




        /// <summary>
        /// Reads a DWORD value and returns it as unsigned. It reports 1 for a missing handle, a
        /// missing value, a read error or a negative result.
        /// </summary>
        public UInt32 ReadDWORD(UInt32 nKey, string sValueName, out UInt32 dwData)
        {

            dwData = 0;
            int nData = 0;

            OposLogEvent("+ReadDWORD, nKey = " + nKey.ToString() + ", KeyName = " + sValueName);

            try
            {
                if (m_RegKeyDictionary.TryGetValue(nKey, out m_hkey))
                {

                    // This check is outside the inner try, so a missing value is caught by the
                    // outer handler and returns 1. A value of another kind skips the read and
                    // returns 0 with dwData 0.
                    if (m_hkey.GetValueKind(sValueName) == RegistryValueKind.DWord)
                    {
                        try
                        {
                            object oData = m_hkey.GetValue(sValueName);
                            if (null == oData)
                            {
                                OposLogEvent("ReadDWORD GetValue Failed.");
                                dwData = 0;
                                return 1;
                            }
                            else
                            {
                                // The registry returns DWORD data boxed as a signed int, so values
                                // with the top bit set come back negative.
                                nData = (int)oData;
                                // Negative values are rejected instead of reinterpreted. For
                                // example, stored data 0xFFFFFFFF reads as -1 and returns 1 with
                                // dwData 0.
                                if (nData < 0)
                                {
                                    OposLogEvent("ReadDWORD: Negative value. ");
                                    dwData = 0;
                                    return 1;
                                }
                                dwData = (UInt32)nData;
                            }
                        }
                        catch (Exception e)
                        {
                            OposLogEvent("ReadDWORD GetValue Exception: " + e.ToString());
                            dwData = 0;
                            return 1;
                        }
                    }
                }
                else
                {
                    OposLogEvent("-ReadDWORD missing dictionary entry.");
                    dwData = 0;
                    return 1;
                }
            }
            catch (Exception e)
            {
                OposLogEvent("-ReadDWORD exception = " + e.ToString());
                nKey = 0;
                return 1;
            }
            return 0;
        }//ReadDWORD

        /// <summary>
        /// Stores dwData as a DWORD value. A null value name returns 1 without writing.
        /// </summary>
        public UInt32 WriteDWORD(UInt32 nKey, string sValueName, UInt32 dwData)
        {
            OposLogEvent("+WriteDWORD, nKey = " + nKey.ToString() + ", KeyName = " + sValueName);
            try
            {
                if (m_RegKeyDictionary.TryGetValue(nKey, out m_hkey))
                {
                    if (sValueName == null)
                    {
                        OposLogEvent("WriteDWORD input string null.");
                        nKey = 0;
                        return 1;
                    }
                    else
                    {
                        try
                        {
                            // The data is passed as a boxed uint, and the Registry API converts it
                            // when writing the DWORD.
                            m_hkey.SetValue(sValueName, dwData, RegistryValueKind.DWord);
                        }
                        catch (UnauthorizedAccessException e)
                        {
                            OposLogEvent("WriteDWORD Read Only Exception = " + e.ToString());
                            nKey = 0;
                            return 1;
                        }
                        catch (Exception e)
                        {
                            OposLogEvent("WriteDWORD SetValue Exception = " + e.ToString());
                            nKey = 0;
                            return 1;
                        }
                    }
                }
                else
                {
                    OposLogEvent("-WriteDWORD missing dictionary entry.");
                    nKey = 0;
                    return 1;
                }
            }
            catch (Exception e)
            {
                OposLogEvent("-WriteDWORD exception = " + e.ToString());
                nKey = 0;
                return 1;
            }
            return 0;
        }//WriteDWORD


        /// <summary>
        /// Replaces cData with the binary value's bytes. nDataLen is only logged and does not limit
        /// or size the result.
        /// </summary>
        public UInt32 ReadBinary(UInt32 nKey, string sValueName, ref byte[] cData, UInt32 nDataLen)
        {
            OposLogEvent("+ReadBinary, nKey = " + nKey.ToString() + ", KeyName = " + sValueName + ", Len = " + nDataLen.ToString());

            try
            {
                if (m_RegKeyDictionary.TryGetValue(nKey, out m_hkey))
                {
                    // GetValueKind runs outside the inner try. A missing value throws into the
                    // outer handler and returns 1, and a non-binary value returns 1 from the else
                    // branch.
                    if (m_hkey.GetValueKind(sValueName) == RegistryValueKind.Binary)
                    {
                        try
                        {
                            object oData = m_hkey.GetValue(sValueName);
                            if (null == oData)
                            {
                                OposLogEvent("ReadBinary GetValue Failed.");
                                return 1;
                            }
                            else
                            {
                                // Because cData is passed by ref, the caller receives the
                                // registry's own array, sized to the stored data, not a copy into
                                // the buffer the caller supplied.
                                cData = (byte[])oData;
                            }
                        }
                        catch (Exception e)
                        {
                            OposLogEvent("ReadBinary GetValue Exception: " + e.ToString());
                            return 1;
                        }
                    }
                    else
                    {
                        OposLogEvent("ReadBinary Not Binary property type.");
                        return 1;
                    }
                }
                else
                {
                    OposLogEvent("-ReadBinary missing dictionary entry.");
                    return 1;
                }
            }
            catch (Exception e)
            {
                OposLogEvent("-ReadBinary exception = " + e.ToString());
                nKey = 0;
                return 1;
            }
            return 0;
        }//ReadBinary

        /// <summary>
        /// Like ReadBinary, but without a value-kind check. The result depends on whether the
        /// stored data can be cast to byte[]. cbData does not limit the result.
        /// </summary>
        public UInt32 ReadBinaryString(UInt32 nKey, string sValueName, ref byte[] cData, UInt32 cbData)
        {
            OposLogEvent("+ReadBinaryString, nKey = " + nKey.ToString() + ", KeyName = " + sValueName);

            try
            {
                if (m_RegKeyDictionary.TryGetValue(nKey, out m_hkey))
                {
                    try
                    {
                        // GetValue returns null for a missing name, so a missing value returns 1
                        // through the null branch rather than through an exception.
                        object oData = m_hkey.GetValue(sValueName);
                        if (null == oData)
                        {
                            OposLogEvent("ReadBinaryString GetValue Failed.");
                            return 1;
                        }
                        else
                        {
                            // A value of any other kind, such as a string, makes this cast throw
                            // InvalidCastException. The catch below turns that into 1.
                            cData = (byte[])oData;
                        }
                    }
                    catch (Exception e)
                    {
                        OposLogEvent("ReadBinaryString GetValue Exception = " + e.ToString());
                        return 1;
                    }
                }
                else
                {
                    OposLogEvent("-ReadBinaryString missing dictionary entry.");
                    return 1;

                }

            }
            catch (Exception e)
            {
                OposLogEvent("-ReadBinaryString exception = " + e.ToString());
                nKey = 0;
                return 1;
            }


            return 0;
        }//ReadBinaryString

        /// <summary>
        /// Writes cData as a REG_BINARY value. cbData is ignored, so the whole array is stored.
        /// </summary>
        public UInt32 WriteBinaryString(UInt32 nKey, string sValueName, byte[] cData, UInt32 cbData)
        {
            OposLogEvent("+WriteBinaryString, nKey = " + nKey.ToString() + ", KeyName = " + sValueName);

            try
            {

                if (m_RegKeyDictionary.TryGetValue(nKey, out m_hkey))
                {
                    if (sValueName == null)
                    {
                        OposLogEvent("WriteBinaryString input string null.");
                        nKey = 0;
                        return 1;
                    }
                    else
                    {
                        try
                        {
                            // A null cData makes SetValue throw. The general catch below reports
                            // it as 1.
                            m_hkey.SetValue(sValueName, cData, RegistryValueKind.Binary);
                        }
                        catch (UnauthorizedAccessException e)
                        {
                            OposLogEvent("WriteBinaryString Read Only Exception = " + e.ToString());
                            nKey = 0;
                            return 1;
                        }
                        catch (Exception e)
                        {
                            OposLogEvent("WriteBinaryString SetValue Exception = " + e.ToString());
                            nKey = 0;
                            return 1;
                        }
                    }
                }
                else
                {
                    OposLogEvent("-WriteBinaryString missing dictionary entry.");
                    nKey = 0;
                    return 1;
                }
            }
            catch (Exception e)
            {
                OposLogEvent("-WriteBinaryString exception = " + e.ToString());
                nKey = 0;
                return 1;
            }
            return 0;
        }//WriteBinaryString






        /// <summary>
        /// Returns one value per call so a COM caller can enumerate a key. The caller starts with
        /// nIndex 0 and passes the updated nIndex back on each call. Each success reports the name,
        /// the RegistryValueKind number, the data as text and the total count.
        /// </summary>
        public UInt32 ReadEnumValue(UInt32 nKey, ref UInt32 nIndex, out UInt32 nNumValues, out string sValue, out UInt32 nType, out string sData)
        {
            OposLogEvent("+ReadEnumValue, nKey = " + nKey.ToString());
            object oData;
            string[] sValueIndex;

            try
            {
                if (m_RegKeyDictionary.TryGetValue(nKey, out m_hkey))
                {
                    try
                    {
                        // Names are fetched again on every call, so values added or removed
                        // between calls can shift which value a given index refers to.
                        sValueIndex = m_hkey.GetValueNames();
                        if (sValueIndex.Length == 0)
                        {
                            OposLogEvent("ReadEnumValue GetValueNames Failed.");
                            nIndex = 0;
                            nNumValues = 0;
                            nType = 0;
                            sData = "";
                            sValue = "";
                            return 1;
                        }
                        else
                        {
                            // An nIndex at or past the number of values throws
                            // IndexOutOfRangeException here. The catch resets nIndex to 0 and
                            // returns 1, and that is how a caller's loop sees the end of the list.
                            oData = m_hkey.GetValue(sValueIndex[nIndex]);
                            if (null == oData)
                            {
                                OposLogEvent("ReadEnumValue GetValue Failed.");
                                nIndex = 0;
                                nNumValues = 0;
                                nType = 0;
                                sData = "";
                                sValue = "";
                                return 1;
                            }
                            else
                            {
                                sValue = sValueIndex[nIndex];
                                nNumValues = (UInt32)(sValueIndex.Length);
                                // The RegistryValueKind enum is cast to its numeric value, which
                                // matches the Win32 REG_* type codes. For example, String is 1 and
                                // DWord is 4.
                                nType = (UInt32)m_hkey.GetValueKind(sValueIndex[nIndex]);
                                // ToString on a byte[] or string[] value gives the type name, not
                                // its contents, so only scalar kinds produce meaningful text here.
                                sData = oData.ToString();
                                // Advances the cursor for the next call. For example, with three
                                // values a caller gets indices 0, 1 and 2, and the fourth call
                                // returns 1.
                                nIndex++;
                                OposLogEvent("ReadEnumValue , nIndex = " + nIndex.ToString());
                            }

                        }

                    }
                    catch (Exception e)
                    {
                        OposLogEvent("-ReadEnumValue Exception = " + e.ToString());
                        nIndex = 0;
                        nNumValues = 0;
                        nType = 0;
                        sData = "";
                        sValue = "";
                        return 1;
                    }

                }
                else
                {

                    OposLogEvent("-ReadEnumValue missing dictionary entry.");
                    nIndex = 0;
                    nNumValues = 0;
                    nType = 0;
                    sData = "";
                    sValue = "";
                    return 1;
                }
            }
            catch (Exception e)
            {
                OposLogEvent("-ReadEnumValue exception = " + e.ToString());
                nKey = 0;
                nIndex = 0;
                nNumValues = 0;
                nType = 0;
                sData = "";
                sValue = "";
                return 1;
            }

            OposLogEvent("-ReadEnumValue Success, nIndex = " + nIndex.ToString() + " nNumValues = " + nNumValues.ToString() + " sValue = " + sValue + " nType = " + nType.ToString() + " sData = " + sData);

            return 0;
        }//ReadEnumValue


        /// <summary>
        /// Enumerates subkey names one per call, using the same cursor protocol as ReadEnumValue. A
        /// key with no subkeys returns 1 on the first call.
        /// </summary>
        public UInt32 ReadEnumKey(UInt32 nKey, ref UInt32 nIndex, out UInt32 nNumKeys, out string sSubKey)
        {


            OposLogEvent("+ReadEnumKey, nKey = " + nKey.ToString());

            try
            {
                if (m_RegKeyDictionary.TryGetValue(nKey, out m_hkey))
                {
                    try
                    {
                        // Subkey names are re-read on every call and are not cached between calls.
                        string[] sKeyIndex = m_hkey.GetSubKeyNames();
                        if (sKeyIndex.Length == 0)
                        {
                            OposLogEvent("ReadEnumKey GetSubKeyNames found no subkeys.");
                            nIndex = 0;
                            nNumKeys = 0;
                            sSubKey = "";
                            return 1;
                        }
                        else
                        {
                            nNumKeys = (UInt32)(sKeyIndex.Length);
                            // An out-of-range nIndex throws here. The catch resets the cursor to 0
                            // and returns 1, which ends the caller's loop.
                            sSubKey = sKeyIndex[nIndex];
                            nIndex++;
                        }

                    }
                    catch (Exception e)
                    {
                        OposLogEvent("-ReadEnumKey Exception = " + e.ToString());
                        nIndex = 0;
                        nNumKeys = 0;
                        sSubKey = "";
                        return 1;
                    }
                }
                else
                {

                    OposLogEvent("-ReadEnumKey missing dictionary entry.");
                    nIndex = 0;
                    nNumKeys = 0;
                    sSubKey = "";
                    return 1;
                }
            }
            catch (Exception e)
            {
                OposLogEvent("-ReadEnumKey exception = " + e.ToString());
                nKey = 0;
                nIndex = 0;
                nNumKeys = 0;
                sSubKey = "";
                return 1;
            }

            return 0;
        }//ReadEnumKey








        /// <summary>
        /// Deletes sKeyName as a subkey of the key behind nKey, so the name is relative to that key
        /// and not to HKEY_LOCAL_MACHINE.
        /// </summary>
        public UInt32 DeleteKey(UInt32 nKey, string sKeyName)
        {
            OposLogEvent("+DeleteKey, nKey = " + nKey.ToString() + ", KeyName = " + sKeyName);

            try
            {
                if (m_RegKeyDictionary.TryGetValue(nKey, out m_hkey))
                {
                    // DeleteSubKey throws if the subkey has children of its own or does not exist,
                    // so only an empty, existing subkey is removed. A read-only handle also fails
                    // here.
                    m_hkey.DeleteSubKey(sKeyName);
                }
                else
                {
                    OposLogEvent("-DeleteKey missing dictionary entry.");
                    return 1;
                }
            }
            catch (Exception e)
            {
                // Unlike the other methods, this exception message goes straight to the event log,
                // even when logging is disabled.
                m_log.WriteEntry("-DeleteKey exception = " + e.ToString());
                nKey = 0;
                return 1;
            }
            return 0;
        }//DeleteKey


        /// <summary>
        /// Removes the named value from the key behind nKey. Despite the parameter name, sKeyName
        /// names a value, not a subkey.
        /// </summary>
        public UInt32 DeleteValue(UInt32 nKey, string sKeyName)
        {
            OposLogEvent("+DeleteValue, nKey = " + nKey.ToString() + ", KeyName = " + sKeyName);
            try
            {
                if (m_RegKeyDictionary.TryGetValue(nKey, out m_hkey))
                {
                    // This overload throws when the value does not exist, so deleting a missing
                    // value returns 1.
                    m_hkey.DeleteValue(sKeyName);
                }
                else
                {
                    OposLogEvent("-DeleteValue missing dictionary entry.");
                    return 1;
                }
            }
            catch (Exception e)
            {
                OposLogEvent("-DeleteValue exception = " + e.ToString());
                nKey = 0;
                return 1;
            }

            return 0;
        }//DeleteValue


        /// <summary>
        /// Central tracing gate. Messages are dropped unless the constructor enabled logging.
        /// </summary>
        protected void OposLogEvent(string sEventInfo)
        {
            if (m_bLogEnable)
                m_log.WriteEntry(sEventInfo);
        }//OposLogEvent

        #region Validate
        /// <summary>
        /// Enables OpenKey and CreateKey when a 16-byte signature is found inside cData. It returns
        /// 0 on a match, 2 on a mismatch and 1 if reading the bytes throws. Each call sets the
        /// validation flag again, so a failed call also revokes an earlier success.
        /// </summary>
        public UInt32 Validate(ref byte[] cData, UInt32 nDataLen)
        {
            OposLogEvent("+Validate, Len = " + nDataLen.ToString());

            // Reference bytes are the ASCII encoding of a fixed string, and only its first 16
            // bytes are compared.
            byte[] sSig = System.Text.Encoding.ASCII.GetBytes("REPLACE_WITH_SIG");
            try
            {
                // Starts from valid and clears the flag on the first mismatch or on an exception.
                // As a result, m_bValid reflects only this call.
                m_bValid = true;
                // The first byte of cData gives the offset of the signature inside the same array.
                // For example, cData[0] = 4 means bytes 4 through 19 are compared.
                byte signatureOffset = cData[0];

                // nDataLen is not used for bounds. An array too short for offset + 16 throws
                // IndexOutOfRangeException, which is handled as an error below.
                for (byte nIndex = 0; nIndex < 16; nIndex++)
                {
                    if (cData[signatureOffset + nIndex] != sSig[nIndex])
                    {
                        m_bValid = false;
                        break;
                    }
                }
                if (!m_bValid)
                {
                    m_log.WriteEntry("-Validate failed.");
                    // The mismatch is always written to the event log, whatever the logging switch
                    // says.
                    return 2;
                }

            }
            catch (Exception e)
            {
                // A null or too-short array lands here. Clearing the flag ensures that a partial
                // comparison never counts as validated.
                m_bValid = false;
                m_log.WriteEntry("-Validate exception = " + e.ToString());
                return 1;
            }
            OposLogEvent("-Validate, success ");
            return 0;
        }//Validate

        #endregion
    }//class RegComponent

}//GallaRia
