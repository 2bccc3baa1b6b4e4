/*
 * Detects whether another copy of the program is already running by creating a named mutex, whose
 * name joins the app domain's friendly name with a caller-supplied name. Run creates that mutex
 * through AppCanStart. If the mutex already existed, Run returns false. For non-console programs
 * it also looks for another process with the same name and executable path and brings its main
 * window to the foreground.
 */
using Microsoft.Test.CommandLineParsing;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace Valdemex.Utils
{
    public class SingleApplication
    {

        public SingleApplication()
        {
        }

        [DllImport("user32.dll")]
        private static extern int ShowWindow(IntPtr hwnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern int SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern int IsIconic(IntPtr hWnd);

        /// <summary>
        /// Kept in a static field so the named mutex stays referenced while this process runs.
        /// </summary>
        private static Mutex mutex;
        private static IntPtr GetRunningInstance()
        {
            IntPtr handle = IntPtr.Zero;
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(current.ProcessName);
            foreach (Process process in processes)
            {
                try
                {
                    // Reading MainModule can throw for some processes; the empty catch skips them
                    // and keeps searching.
                    if (process.Id != current.Id && process.MainModule.FileName == current.MainModule.FileName && process.MainWindowHandle != IntPtr.Zero)
                    {
                        handle = process.MainWindowHandle;
                        break;
                    }
                }
                catch (Exception)
                {
                }
            }
            return handle;
        }
        private static void HandleRunningInstance()
        {
            IntPtr handle = GetRunningInstance();

            if (handle != IntPtr.Zero)
            {

                // The window is only shown again when it is minimized, before it is brought to the
                // foreground.
                if (IsIconic(handle) != 0)
                {
                    ShowWindow(handle, 9);
                }
                SetForegroundWindow(handle);
            }
        }

        public static bool Run(String appName, bool isConsole)
        {
            if (!AppCanStart(appName))
            {
                if (!isConsole)
                {
                    HandleRunningInstance();
                }
                return false;
            }

            return true;
        }


        private static bool AppCanStart(string appName)
        {
            try
            {
                string name = String.Concat(AppDomain.CurrentDomain.FriendlyName, appName);
                mutex = new Mutex(true, name, out bool createdNew);
                GC.KeepAlive(mutex);

                // createdNew is false when a mutex with this name already exists, meaning another
                // instance got there first.
                return createdNew;
            }
            catch (Exception)
            {
                // If the mutex cannot be created, the start is allowed rather than blocked.
                return true;
            }
        }
    }
}
