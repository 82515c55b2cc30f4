/*
 * Sets a Windows service to start automatically by writing its registry entries under HKLM, and
 * also marks it delayed when the OS major version is 6 or higher. A blank name or a missing
 * service key changes nothing.
 */
using Microsoft.Win32;
using System;

namespace TALLENEX.GalveVo.Utilities.WindowsServices
{
    public class ServiceStart
    {
        public static void SetStartAutomaticDelayed(string serviceName)
        {
            if (string.IsNullOrEmpty(serviceName))
                return;

            string keyPath = string.Format(@"System\CurrentControlSet\Services\{0}", serviceName);

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath, true))
            {
                if (key != null)
                {
                    // 2 is the Start value for automatic startup.
                    key.SetValue("Start", 2);

                    if (Environment.OSVersion.Version.Major >= 6)
                    {
                        key.SetValue("DelayedAutostart", 1, RegistryValueKind.DWord);
                    }
                }
            }
        }
    }
}
