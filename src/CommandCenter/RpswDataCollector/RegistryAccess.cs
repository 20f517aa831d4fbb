using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Reflection;

namespace Fenvivia.Retail.CommandCenter.RpswDataCollector
{
    /// <summary>
    /// Helper for opening HKLM\SOFTWARE keys in an explicit 32-bit or 64-bit registry view,
    /// whatever the bitness of the running process.
    /// </summary>
    class Registry
    {
        /// <summary>
        /// Win32 access-mask flags passed as samDesired to RegOpenKeyEx. The WOW64 flags pick the
        /// registry view and are OR'd with the read and write rights.
        /// </summary>
        public const int KEY_WOW64_32KEY = 0x0200;
        public const int KEY_WOW64_64KEY = 0x0100;
        public const int KEY_READ = 0x20019;
        public const int KEY_WRITE = 0x20006;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegOpenKeyEx(IntPtr hKey, string subKey, uint options, int sam, out IntPtr phkResult);
        
        /// <summary>
        /// Gets a HKLM SOFTWARE subkey.
        /// </summary>
        /// <remarks>
        /// Searches the 32 bit portion of the registry first
        /// </remarks>
        /// <param name="keyPath">relative path to the key from SOFTWARE</param>
        /// <param name="writable">true if the key is to be writable</param>
        /// <returns>null if the path does not exist</returns>
        public static RegistryKey OpenLocalMachineSoftwareKey(string keyPath, bool writable)
        {
            RegistryKey key = null;

            // search in the 32 bit section of the registry
            try
            {
                string subkeyPath = "SOFTWARE\\" + keyPath;
                // The 32-bit view is tried first, so a key that exists in both views resolves to
                // the 32-bit copy. The 64-bit view is tried only when the first open yields null.
                key = OpenHklmSubkey(subkeyPath, KEY_WOW64_32KEY, writable);
                if (key == null)
                {
                    key = OpenHklmSubkey(subkeyPath, KEY_WOW64_64KEY, writable);
                }
            }
            catch (Exception )
            {
                // If P/Invoke or reflection throws, this falls back to the managed API, which
                // opens the view that matches the process bitness.
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + keyPath, writable);
            }

            return key;
        }

        private static RegistryKey OpenHklmSubkey(string subkeyPath, int whichReg, bool writable)
        {
            RegistryKey key = null;
            IntPtr handle = IntPtr.Zero;
            // KEY_READ is always requested and KEY_WRITE is added when writable. For example,
            // writable in the 32-bit view gives 0x20019 | 0x20006 | 0x0200 = 0x2021F.
            int winCode = RegOpenKeyEx(HandleFromRegistryKey(Microsoft.Win32.Registry.LocalMachine), subkeyPath, 0, KEY_READ | (writable ? KEY_WRITE : 0) | whichReg, out handle);
            // Any nonzero Win32 code, including a path that does not exist, yields null so the
            // caller can try the other view.
            if (winCode == 0)
            {
                key = RegistryKeyFromHandle(handle);
            }

            return key;
        }

         /// <summary>
        /// Get the internal handle associated with a given RegistryKey
        /// </summary>
        /// <param name="key">The given key</param>
        /// <returns>The internal handle of the key</returns>
        private static IntPtr HandleFromRegistryKey(RegistryKey key)
        {
            Type type = typeof(RegistryKey);
            // Reads RegistryKey's non-public "hkey" field by name. If the field is absent, info is
            // null and GetValue throws, which sends OpenLocalMachineSoftwareKey to its managed
            // fallback.
            FieldInfo info = type.GetField("hkey", BindingFlags.Instance | BindingFlags.NonPublic);
            System.Runtime.InteropServices.SafeHandle hkey = (System.Runtime.InteropServices.SafeHandle)info.GetValue(key);
            // The raw handle of LocalMachine is only borrowed as the parent for RegOpenKeyEx. It
            // is not released here.
            IntPtr handle = hkey.DangerousGetHandle();
            return handle;            
        }

        /// <summary>
        /// Gets a RegistryKey object from a handle.
        /// </summary>
        /// <remarks>
        /// Sadly, wasn't able to get the c++/cli implementation using techniuqes for this method to 
        /// work in c#:
        ///
        /// http://bytes.com/topic/c-sharp/answers/564101-how-create-registrykey-object-registry-handle
        /// http://social.msdn.microsoft.com/forums/en-US/csharpgeneral/thread/0cd7a667-4423-4a1c-8b8d-38279f259c44
        /// http://stackoverflow.com/questions/486859/create-microsoft-win32-registrykey-object-from-pvoid-registry-handle
        /// http://lists.ximian.com/pipermail/mono-list/2005-January/034285.html
        /// 
        /// </remarks>
        /// <param name="handle">The registry handle</param>
        /// <returns>A registry key or null if the registry key could not be retrieved</returns>
        private static RegistryKey RegistryKeyFromHandle(IntPtr handle)
        {
            // Tries a non-public, then a public SafeRegistryHandle(IntPtr, bool) constructor. It
            // then tries a non-public RegistryKey constructor, then RegistryKey.FromHandle, taking
            // the first the runtime provides.
            RegistryKey key = null;
            try
            {
                Assembly assembly = typeof(System.Runtime.InteropServices.SafeHandle).Assembly;
                // GetType returns null if the type is missing. The constructor attempts below then
                // throw, and the outer catch turns that into a null result.
                Type safeRegistryHandleType = assembly.GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle");

                System.Runtime.InteropServices.SafeHandle safeRegistryHandle = null;
                try
                {
                    // this should work in Windows XP
                    safeRegistryHandle = (System.Runtime.InteropServices.SafeHandle)Activator.CreateInstance(safeRegistryHandleType, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { handle, true }, null);
                }
                catch (Exception )
                {
                }

                // Null here means the non-public constructor was missing or threw. If the public
                // one also fails, the exception reaches the outer catch.
                if (safeRegistryHandle == null)
                {
                    // this should work in VISTA
                    safeRegistryHandle = (System.Runtime.InteropServices.SafeHandle)Activator.CreateInstance(safeRegistryHandleType, BindingFlags.Public | BindingFlags.Instance, null, new object[] { handle, true }, null);
                }

                try
                {
                    // this should work in Windows XP
                    key = (RegistryKey)Activator.CreateInstance(typeof(RegistryKey), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { safeRegistryHandle, true }, null);

                }
                catch (Exception )
                {
                }

                // Null here means the constructor attempt threw. If FromHandle is not found, m is
                // null and Invoke throws into the outer catch.
                if (key == null)
                {
                    // this should work in Vista
                    MethodInfo m =
                        typeof(RegistryKey).GetMethod("FromHandle",
                                                      BindingFlags.Public | BindingFlags.Static,
                                                      null,
                                                      new Type[] { safeRegistryHandleType },
                                                      null);
                    key = (RegistryKey)m.Invoke(null, new object[] { safeRegistryHandle });
                }

            }
            catch (Exception )
            {
                // Every reflection failure ends as null, which OpenHklmSubkey returns as if the
                // key were missing, so the caller goes on to the 64-bit view.
                key = null;
            }

            return key;
        }
    }
}
