/*
 * Exercises RegComponent against Mono's registry through TestHost. The constructor builds a fresh
 * key under HKLM and marks the component as already validated, so most tests start from an open
 * handle nKey. Those tests then check the uint return codes: 0 for success, 1 for a missing key,
 * an unknown handle or a value of the wrong kind, and 2 for a component that was never validated.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GallaRia;
using Microsoft.Win32;
using Xunit;

namespace Fenvivia.Tests
{
    public class RegComponentTests
    {
        private const string TestKey = @"SOFTWARE\GallaRiaTests";
        private readonly RegComponent regComponent;
        private readonly UInt32 nKey;

        /// <summary>A component whose key check a test has passed by setting its validated state, and a new key under it.</summary>
        public RegComponentTests()
        {
            // xUnit builds a new instance for every test, so this gives each test an empty key;
            // with false as the second argument, DeleteSubKeyTree does not throw if the key is
            // absent.
            TestHost.DeleteKey(TestKey);
            regComponent = new RegComponent();
            // GetField looks the field up by name, so renaming m_bValid in RegComponent makes
            // GetField return null and fails every test here.
            typeof(RegComponent).GetField("m_bValid", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(regComponent, true);
            Assert.Equal(0u, regComponent.CreateKey(out nKey, TestKey));
        }

        [Fact]
        public void GetVersionInfoGivesTheVersion()
        {
            string sVersion;
            new RegComponent().GetVersionInfo(out sVersion);
            Assert.Equal("1.0.1.0", sVersion);
        }

        [Fact]
        public void WithoutAValidKeyNoKeyIsOpenedOrCreated()
        {
            RegComponent unvalidated = new RegComponent();
            byte[] wrongKey = new byte[20];
            // Validate returns different refusal codes, 2 for these twenty bytes and 1 for the
            // three-byte array below.
            Assert.Equal(2u, unvalidated.Validate(ref wrongKey, (UInt32)wrongKey.Length));
            byte[] offsetPastTheEnd = new byte[] { 200, 1, 2 };
            Assert.Equal(1u, unvalidated.Validate(ref offsetPastTheEnd, (UInt32)offsetPastTheEnd.Length));

            UInt32 nRefused;
            // Whatever code Validate gave, the component stays locked: both calls return 2 and set
            // the handle to 0.
            Assert.Equal(2u, unvalidated.OpenKey(out nRefused, TestKey));
            Assert.Equal(0u, nRefused);
            Assert.Equal(2u, unvalidated.CreateKey(out nRefused, TestKey + @"\Refused"));
            Assert.Equal(0u, nRefused);
            // The registry is read directly, so this proves no key was made, whatever CreateKey
            // reported.
            Assert.Null(Registry.LocalMachine.OpenSubKey(TestKey + @"\Refused"));
        }

        [Fact]
        public void HandlesAreNumberedUntilClosed()
        {
            UInt32 nOpened;
            Assert.Equal(0u, regComponent.OpenKey(out nOpened, TestKey));
            // Opening a path that is already open still gives a new handle number.
            Assert.NotEqual(nKey, nOpened);
            Assert.Equal(1u, regComponent.OpenKey(out nOpened, TestKey + @"\Missing"));

            string sData;
            // Once closed, nKey is refused in the same way as the never-issued handle 999, with 1.
            regComponent.CloseKey(nKey);
            Assert.Equal(1u, regComponent.WriteString(nKey, "Name", "value"));
            Assert.Equal(1u, regComponent.ReadString(nKey, "Name", out sData));
            Assert.Equal(1u, regComponent.ReadString(999, "Name", out sData));
        }

        [Fact]
        public void StringsRoundTrip()
        {
            string sData;
            Assert.Equal(0u, regComponent.WriteString(nKey, "Name", "Value one"));
            Assert.Equal(0u, regComponent.ReadString(nKey, "Name", out sData));
            Assert.Equal("Value one", sData);
            // A null string is refused with 1, not written as an empty value.
            Assert.Equal(1u, regComponent.WriteString(nKey, "Name", null));
        }

        [Fact]
        public void NumbersAreReadFromTheStartOfAString()
        {
            int nNumber;
            regComponent.WriteString(nKey, "Number", "17 -> seventeen");
            // ReadNumber reads the leading digits of a string value: "17 -> seventeen" gives 17.
            Assert.Equal(0u, regComponent.ReadNumber(nKey, "Number", out nNumber, 0));
            Assert.Equal(17, nNumber);

            regComponent.WriteDWORD(nKey, "DWord", 5);
            // A DWORD value is not parsed as a number; only string values are.
            Assert.Equal(1u, regComponent.ReadNumber(nKey, "DWord", out nNumber, 0));
        }

        [Fact]
        public void DWordsRoundTripAndANegativeNumberIsNoDWord()
        {
            UInt32 dwData;
            // 70000 is larger than 16 bits, so the round trip shows all 32 bits are kept.
            Assert.Equal(0u, regComponent.WriteDWORD(nKey, "DWord", 70000));
            Assert.Equal(0u, regComponent.ReadDWORD(nKey, "DWord", out dwData));
            Assert.Equal(70000u, dwData);

            Assert.Equal(0u, regComponent.WriteNumber(nKey, "Negative", -5));
            // WriteNumber accepts -5, but ReadDWORD refuses that value with 1.
            Assert.Equal(1u, regComponent.ReadDWORD(nKey, "Negative", out dwData));
        }

        [Fact]
        public void BinaryValuesRoundTrip()
        {
            // 0 and 255 at the ends would show any lost or changed byte at either limit.
            byte[] cData = new byte[] { 0, 1, 254, 255 };
            Assert.Equal(0u, regComponent.WriteBinaryString(nKey, "Binary", cData, (UInt32)cData.Length));
            byte[] cRead = null;
            Assert.Equal(0u, regComponent.ReadBinary(nKey, "Binary", ref cRead, 4));
            Assert.Equal(cData, cRead);
            // Reset to null so the next assertion cannot pass on the array left by the first read.
            cRead = null;
            Assert.Equal(0u, regComponent.ReadBinaryString(nKey, "Binary", ref cRead, 4));
            Assert.Equal(cData, cRead);

            regComponent.WriteString(nKey, "Text", "not binary");
            Assert.Equal(1u, regComponent.ReadBinary(nKey, "Text", ref cRead, 4));
        }

        [Fact]
        public void EnumerationWalksEveryValueAndSubkey()
        {
            regComponent.WriteString(nKey, "Text", "abc");
            regComponent.WriteDWORD(nKey, "DWord", 7);
            List<string> values = new List<string>();
            UInt32 nIndex = 0, nNumValues, nType;
            string sValue, sData;
            // The loop stops at the first nonzero return, which ends the walk after the last
            // value.
            while (regComponent.ReadEnumValue(nKey, ref nIndex, out nNumValues, out sValue, out nType, out sData) == 0)
            {
                Assert.Equal(2u, nNumValues);
                // Each call moves nIndex one further, so after the first value it is 1.
                Assert.Equal((UInt32)values.Count + 1, nIndex);
                values.Add(sValue + " " + (RegistryValueKind)nType + " " + sData);
            }
            // Enumeration order is not asserted, so both lists are sorted before comparing.
            values.Sort();
            Assert.Equal(new[] { "DWord DWord 7", "Text String abc" }, values);

            UInt32 nSubKey, nNumKeys;
            regComponent.CreateKey(out nSubKey, TestKey + @"\one");
            regComponent.CreateKey(out nSubKey, TestKey + @"\two");
            List<string> subKeys = new List<string>();
            string sSubKey;
            nIndex = 0;
            // ReadEnumKey walks subkeys the same way ReadEnumValue walks values, with nNumKeys
            // counting the subkeys.
            while (regComponent.ReadEnumKey(nKey, ref nIndex, out nNumKeys, out sSubKey) == 0)
            {
                Assert.Equal(2u, nNumKeys);
                subKeys.Add(sSubKey);
            }
            subKeys.Sort();
            Assert.Equal(new[] { "one", "two" }, subKeys);
        }

        [Fact]
        public void DeletionRemovesTheNamedValueAndKey()
        {
            UInt32 nSubKey;
            regComponent.WriteString(nKey, "Name", "value");
            regComponent.CreateKey(out nSubKey, TestKey + @"\Sub");
            regComponent.CloseKey(nSubKey);

            Assert.Equal(0u, regComponent.DeleteValue(nKey, "Name"));
            // The value is checked through Registry directly, not through the component.
            Assert.Null(Registry.LocalMachine.OpenSubKey(TestKey).GetValue("Name"));
            Assert.Equal(0u, regComponent.DeleteKey(nKey, "Sub"));
            // The deleted key now answers as a missing one, with 1.
            Assert.Equal(1u, regComponent.OpenKey(out nSubKey, TestKey + @"\Sub"));
        }

        [Fact]
        public void OpsLogEnableTracesCallsToTheEventLog()
        {
            const string ServiceInfo = @"Software\OleForRetail\ServiceInfo\FENVIVIA";
            // Setting OPSLogEnable to "1" turns on tracing; the component below is created only
            // after it is written.
            TestHost.SetValue(ServiceInfo, "OPSLogEnable", "1");
            try
            {
                string sVersion;
                new RegComponent().GetVersionInfo(out sVersion);
            }
            finally
            {
                // The key is removed in finally, so a failing call cannot leave tracing on for
                // later tests.
                TestHost.DeleteKey(ServiceInfo);
            }
            Assert.Contains("GetVersionInfo, GallaRia Version 1.0.1.0", TestHost.EventLogText());
        }
    }
}
