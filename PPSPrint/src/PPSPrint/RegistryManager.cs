using System;
using Microsoft.Win32;
using System.Reflection;
using System.Runtime.InteropServices;

namespace PPSPrint
{
    class RegistryManager
    {

        //Flags required to create, open and write to registry
        [System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint = "RegCreateKeyExW", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        static extern int RegCreateKeyEx(IntPtr hKey, string subKey, int reserved, string lpClass, int options, int desired, int securityAttributes, out IntPtr phkResult, out IntPtr lpdwDisposition);

        const int KEY_QUERY_VALUE = 0x0001;
        const int KEY_SET_VALUE = 0x0002;
        const int KEY_CREATE_SUB_KEY = 0x0004;
        const int KEY_WOW64_32KEY = 0x0200;
        const int KEY_WOW64_64KEY = 0x0100;

        static RegistryKey GetRegestryKey(string patch, int regParam)
        {
            FieldInfo hkeyField = GetHkeyField();

            RegistryKey localMachine = RegistryKey.OpenRemoteBaseKey( RegistryHive.LocalMachine, "" );  //Gets the local machine record

            SafeHandle machineKey = (SafeHandle)hkeyField.GetValue(localMachine);

            //Get the Machine Handle
            IntPtr machineHandle = machineKey.DangerousGetHandle();

            IntPtr openRegKey;
            IntPtr dispostion;

            int status = RegCreateKeyEx(machineHandle, patch, 0, null, 0,  KEY_QUERY_VALUE | KEY_SET_VALUE | KEY_CREATE_SUB_KEY | regParam, 0, out openRegKey, out dispostion);
            //Error Checking
            if (status != 0)
            {
                throw new Exception("Cannot create registry key");
            }

            //Create a registry key object from the pt
            SafeHandle securityHandle = CreateRegistrySafeHandle(openRegKey);

            RegistryKey regSubKey = (RegistryKey)Activator.CreateInstance(typeof(RegistryKey), System.Reflection.BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { securityHandle, true }, null);

            return regSubKey;
        }

        /// <summary>
        /// Creates a safe hanle for the registry security
        /// </summary>
        /// <param name="handle">Handle name pointer</param>
        /// <returns>A Safehandle for the registry</returns>
        private static SafeHandle CreateRegistrySafeHandle(IntPtr handle)
        {
            //assembly match to get private Reg Handle class
            Assembly mscorlib = typeof(SafeHandle).Assembly;
            //gets the SafeHandle Type name for the registry
            Type safeHandleTrueType = mscorlib.GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle");
            return (SafeHandle)Activator.CreateInstance(safeHandleTrueType, System.Reflection.BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { handle, true }, null);
        }

        
        /// <summary>
        /// Gets the Registry Key Type instance from the RegistryKey class
        /// </summary>
        /// <returns>A field info object for the handle field</returns>
        private static FieldInfo GetHkeyField()
        {
            //Get our master registry type
            Type registryRootType = typeof(RegistryKey);

            //Get the native handle field
            return registryRootType.GetField("hkey", BindingFlags.NonPublic | BindingFlags.Instance);
        }
        public static void SetStandartValue(String path, String name, String value)
        {
            using(RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
                key.SetValue(name, value);
        }
        public static void SetValue(String path, String name, String value)
        {
            using (RegistryKey key = GetRegestryKey(path, KEY_WOW64_32KEY))
            {
                key.SetValue(name, value);
            }
            try
            {
                using (RegistryKey key = GetRegestryKey(path, KEY_WOW64_64KEY))
                {
                    key.SetValue(name, value);
                }
            }
            catch {}
        }
        public static void DeleteStandartValue(String path, String name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path, true))
                key.DeleteValue(name, false);
        }
        public static void DeleteValue(String path, String name)
        {
            using (RegistryKey key = GetRegestryKey(path, KEY_WOW64_32KEY))
            {
                key.DeleteValue(name, false);
            }
            if (IntPtr.Size == 8)
            {
                using (RegistryKey key = GetRegestryKey(path, KEY_WOW64_64KEY))
                {
                    key.DeleteValue(name, false);
                }
            }
        }
    }
}
