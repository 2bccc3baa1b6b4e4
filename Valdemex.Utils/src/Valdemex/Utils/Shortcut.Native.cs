namespace Valdemex.Utils
{
    /// <summary>
    /// The Win32 constants that Shortcut passes to shell32 and user32, with their Windows values.
    /// </summary>
    public sealed partial class Shortcut
    {
        private enum CSIDL
        {
            STARTMENU = 0x000b,
            COMMON_PROGRAMS = 0x0017
        }

        private enum HChangeNotifyEventID
        {
            SHCNE_UPDATEDIR = 0x00001000
        }

        private enum HChangeNotifyFlags
        {
            SHCNF_IDLIST = 0x0000
        }

        private enum WindowsMessages
        {
            WM_WININICHANGE = 0x001A
        }
    }
}
