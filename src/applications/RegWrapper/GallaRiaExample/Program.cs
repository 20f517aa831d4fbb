using System;
using System.IO;

namespace GallaRia
{
    /// <summary>
    /// Does a COM client's part with RegComponent: hands Validate the key read from a file,
    /// then creates an HKLM key, writes a string value, reads it back, enumerates the key's
    /// values and closes it, printing each call's return code.
    /// Usage: GallaRiaExample.exe KEYFILE KEYNAME   (KEYNAME as "SOFTWARE\...\...")
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Exit codes: 1 for wrong arguments, 2 when the key check fails or CreateKey fails, 0
        /// after a full run.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: GallaRiaExample.exe KEYFILE KEYNAME");
                return 1;
            }

            RegComponent regComponent = new RegComponent();
            string sVersion;
            regComponent.GetVersionInfo(out sVersion);
            Console.WriteLine("GetVersionInfo: " + sVersion);

            // The whole file is the key; its length is passed alongside the bytes.
            byte[] cKey = File.ReadAllBytes(args[0]);
            UInt32 nResult = regComponent.Validate(ref cKey, (UInt32)cKey.Length);
            Console.WriteLine("Validate: " + nResult);

            UInt32 nKey;
            // With a failed key check, OpenKey is still called so its refusal code gets printed,
            // and no key is created.
            if (nResult != 0)
            {
                nResult = regComponent.OpenKey(out nKey, args[1]);
                Console.WriteLine("OpenKey: " + nResult);
                return 2;
            }

            nResult = regComponent.CreateKey(out nKey, args[1]);
            Console.WriteLine("CreateKey: " + nResult + ", nKey = " + nKey);
            if (nResult != 0)
            {
                return 2;
            }

            nResult = regComponent.WriteString(nKey, "Example", "Written by GallaRiaExample");
            Console.WriteLine("WriteString: " + nResult);

            string sData;
            nResult = regComponent.ReadString(nKey, "Example", out sData);
            Console.WriteLine("ReadString: " + nResult + ", " + sData);

            UInt32 nIndex = 0;
            UInt32 nNumValues;
            UInt32 nType;
            string sValue;
            // ReadEnumValue advances nIndex itself. The loop stops at the first nonzero result,
            // which is printed too.
            do
            {
                nResult = regComponent.ReadEnumValue(nKey, ref nIndex, out nNumValues, out sValue, out nType, out sData);
                Console.WriteLine("ReadEnumValue: " + nResult + (nResult == 0 ? ", " + sValue + " (type " + nType + ") = " + sData : ""));
            } while (nResult == 0);

            // CloseKey's result is neither checked nor printed.
            regComponent.CloseKey(nKey);
            Console.WriteLine("CloseKey");
            return 0;
        }
    }
}
