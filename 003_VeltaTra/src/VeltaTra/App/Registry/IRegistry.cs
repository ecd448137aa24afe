/*
 * Registry access contract keyed by name. The object overloads take a RegistryValueKind when
 * writing, and the string overloads handle text values.
 */
using Microsoft.Win32;

namespace VeltaTra.App.Registry
{
    public interface IRegistry
    {
        object ReadRegistryValue(string key, object value);
        string ReadRegistryValue(string key, string value);
        void WriteRegistryValue(string key, object value, RegistryValueKind kind);
        void WriteRegistryValue(string key, string value);
    }
}
