/*
 * Abstracts a registry key so callers work through IRegistryKey rather than a concrete key. A key
 * can open or create subkeys, optionally in a chosen registry view, list subkey names, delete a
 * subkey tree, and get, set or delete values. RegistryWowMode picks the view: the normal one, or
 * the 32-bit or 64-bit one.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Daldarix.Common.Base.Registry
{
    [Obfuscation(Exclude = true)]
    public enum RegistryWowMode
    {
        Normal,
        Wow32Bit,
        Wow64Bit
    }

    public interface IRegistryKey
    {
        #region Methods

        IRegistryKey OpenSubKey(string name, bool writable);

        IRegistryKey OpenSubKey(string name, bool writable, RegistryWowMode registryWowMode);

        IRegistryKey CreateSubKey(string name);

        IRegistryKey CreateSubKey(string name, RegistryWowMode registryWowMode);

        void DeleteSubKeyTree(string name);

        IEnumerable<string> GetSubKeyNames();

        object GetValue(string name);

        void SetValue(string name, object value);

        void DeleteValue(string name);

        #endregion
    }
}
