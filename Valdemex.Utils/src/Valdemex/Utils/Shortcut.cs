/*
 * Wraps shell and user32 calls that delete or write shortcut files, look up the all-users programs
 * menu folder and make the shell reload its menus. Every public method is static and independent
 * of the others. The file helpers catch exceptions and report them on the console or as a false
 * return. RefreshStartMenu runs a fixed lookup, notify and free sequence for each of two folders,
 * then ends with a broadcast.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Valdemex.Utils
{
    public sealed partial class Shortcut
    {
        /// <summary>
        /// Window handle that addresses the message to all top-level windows instead of one.
        /// </summary>
        private static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);

        [DllImport("shell32.dll", EntryPoint =
            "SHGetSpecialFolderPath")]
        private static extern bool
            SHGetSpecialFolderPath(IntPtr hwndOwner,
            System.Text.StringBuilder lpszPath,
            CSIDL nFolder,
            bool fCreate);
        
        [DllImport("shell32.dll", EntryPoint = "SHGetSpecialFolderLocation",
             SetLastError = true)]
        private static extern int
            SHGetSpecialFolderLocation(IntPtr hwndOwner,
            CSIDL nFolder,
            ref IntPtr pidl);

        [DllImport("user32.dll", EntryPoint = "SendMessageTimeout",
             SetLastError = true)]
        private static extern IntPtr
            SendMessageTimeout(IntPtr hWnd,
            int Msg,
            IntPtr wParam,
            string lParam,
            uint fuFlags,
            uint uTimeout,
            IntPtr lpdwResult);

        [DllImport("shell32.dll", EntryPoint = "SHChangeNotify")]
        private static extern void
            SHChangeNotify(HChangeNotifyEventID wEventId,
            HChangeNotifyFlags uFlags,
            IntPtr dwItem1,
            IntPtr dwItem2);

        // Deletes a shortcut
        public static void DeleteShortcut( string path )
        {
            // A missing file is silently skipped; a failed delete, such as on a locked or
            // read-only file, is written to the console and not rethrown.
            FileInfo fileInfo = new FileInfo(path);
            if (fileInfo.Exists)
            {
                try
                {
                    fileInfo.Delete();
                }
                catch (Exception e)
                {
                    Console.WriteLine("DeleteShortcut " + e.ToString());
                }
            }
        }

        public static bool CreateUrlShortcut(string path, string linkUrl)
        {
            bool success = false;

            try
            {
                // StreamWriter replaces any existing file at the path; the using block flushes and
                // closes it before success is set.
                using (StreamWriter writer = new StreamWriter(path))
                {
                    writer.WriteLine("[InternetShortcut]");
                    writer.WriteLine("URL=" + linkUrl);
                }

                success = true;
            }
            catch (Exception)
            {
                success = false;
            }

            return success;
        }

        public static string GetAllUsersStartMenuFolder()
        {
            // Buffer of 256 characters receives the folder path; the lookup passes fCreate false,
            // so a missing folder is not created.
            System.Text.StringBuilder path =
                new System.Text.StringBuilder(256);

            // get the shell folder for the programs menu of all users
            bool result = SHGetSpecialFolderPath(
                System.IntPtr.Zero,
                path,
                CSIDL.COMMON_PROGRAMS,
                false);

            // return the path or empty string if failed
            return result ? path.ToString() : string.Empty;
        }

        // Send a message to Windows Shell
        // to force it to refresh its start menu
        public static void RefreshStartMenu()
        {
            IntPtr result = IntPtr.Zero;

            // by refreshing the user start menu
            SHGetSpecialFolderLocation(
                System.IntPtr.Zero,
                CSIDL.STARTMENU,
                ref result);
            // SHCNF_IDLIST tells the shell that dwItem1 is an item list, the one just looked up,
            // and not a path.
            SHChangeNotify(
                HChangeNotifyEventID.SHCNE_UPDATEDIR,
                HChangeNotifyFlags.SHCNF_IDLIST,
                result,
                System.IntPtr.Zero);
            // The shell allocated the item list; it is freed once notified.
            Marshal.FreeCoTaskMem(result);
            // Cleared so the second lookup starts from a null pointer and not the freed one.
            result = IntPtr.Zero;

            // and refreshing the machine programs menu
            SHGetSpecialFolderLocation(
                System.IntPtr.Zero,
                CSIDL.COMMON_PROGRAMS,
                ref result);
            SHChangeNotify(
                HChangeNotifyEventID.SHCNE_UPDATEDIR,
                HChangeNotifyFlags.SHCNF_IDLIST,
                result,
                System.IntPtr.Zero);
            Marshal.FreeCoTaskMem(result);

            // and then broadcasting a settings change
            SendMessageTimeout(
                HWND_BROADCAST,
                Convert.ToInt32(WindowsMessages.WM_WININICHANGE),
                System.IntPtr.Zero,
                null,
                2,
                100,
                System.IntPtr.Zero);
        }
    }
}
