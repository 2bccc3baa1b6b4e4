using Microsoft.Win32;

namespace Valdemex.Utils
{
    public static class ClickOnce
    {
        /// <summary>
        /// A ClickOnce install records itself for the current user as an uninstall entry whose
        /// DisplayName is the product name.
        /// </summary>
        public static bool IsApplicationInstalled(string productName)
        {
            using (RegistryKey uninstall = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall"))
            {
                if (uninstall == null)
                    return false;

                foreach (string name in uninstall.GetSubKeyNames())
                {
                    using (RegistryKey entry = uninstall.OpenSubKey(name))
                    {
                        if (entry != null && productName == entry.GetValue("DisplayName") as string)
                            return true;
                    }
                }
            }
            return false;
        }
    }
}
