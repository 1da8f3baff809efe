using Microsoft.Win32;

namespace QEService.Platform.Windows
{
    /// <summary>
    /// A registry key opened in the 64-bit view, whatever the bitness of the process,
    /// so that the audio endpoint keys of the system are reached.
    /// </summary>
    internal class RegistryKeyEx
    {
        public enum RootKeyType
        {
            HKEY_CLASSES_ROOT,
            HKEY_CURRENT_USER,
            HKEY_LOCAL_MACHINE,
            HKEY_USERS,
        }

        private readonly RegistryKey m_Key;

        private RegistryKeyEx(RegistryKey key)
        {
            m_Key = key;
        }

        public static RegistryKeyEx? OpenSubKey(RootKeyType root, string name, bool bWritable)
        {
            RegistryHive hive = root switch
            {
                RootKeyType.HKEY_CLASSES_ROOT => RegistryHive.ClassesRoot,
                RootKeyType.HKEY_CURRENT_USER => RegistryHive.CurrentUser,
                RootKeyType.HKEY_USERS => RegistryHive.Users,
                _ => RegistryHive.LocalMachine,
            };

            using RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            RegistryKey? key = baseKey.OpenSubKey(name, bWritable);
            return key == null ? null : new RegistryKeyEx(key);
        }

        public object? GetValue(string name, object? defaultValue)
        {
            return m_Key.GetValue(name, defaultValue);
        }

        public void SetValue(string name, object value)
        {
            m_Key.SetValue(name, value);
        }

        public void Close()
        {
            m_Key.Close();
        }
    }
}
