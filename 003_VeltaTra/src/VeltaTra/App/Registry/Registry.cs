/*
 * Reads and writes named values under one fixed subkey of HKEY_LOCAL_MACHINE, opening that subkey
 * anew and flushing it on every call.
 */
using Microsoft.Win32;

namespace VeltaTra.App.Registry
{
    public class Registry : IRegistry
    {
        const string RegistryVersionControlPath = @"SOFTWARE\IikoPluginUpdater";


        public Registry()
        {
        }

        /// <summary>
        /// A stored value that is not a string, such as a DWORD, comes back from this overload as
        /// null, not as the default.
        /// </summary>
        public string ReadRegistryValue(string key, string value) => ReadRegistryValue(key, (object)value) as string;
        public object ReadRegistryValue(string key, object value)
        {
            object val = null;
            using (RegistryKey localMachine = Microsoft.Win32.Registry.LocalMachine)
            {
                // CreateSubKey opens the subkey for writing and creates it if it is missing, so
                // even a read needs write access to it.
                using (RegistryKey newKey = localMachine.CreateSubKey(RegistryVersionControlPath))
                {
                    // GetValue returns the given default when the name is absent.
                    val = newKey.GetValue(key, value);
                    newKey.Flush();
                }
                localMachine.Flush();
            }
            return val;
        }

        public void WriteRegistryValue(string key, string value) => WriteRegistryValue(key, value, RegistryValueKind.String);
        public void WriteRegistryValue(string key, object value, RegistryValueKind kind)
        {
            using (RegistryKey localMachine = Microsoft.Win32.Registry.LocalMachine)
            {
                using (RegistryKey newKey = localMachine.CreateSubKey(RegistryVersionControlPath))
                {
                    newKey.SetValue(key, value, kind);
                    newKey.Flush();
                }
                localMachine.Flush();
            }
        }
    }
}
