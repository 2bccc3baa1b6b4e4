/*
 * Declares named integer ids as public static readonly fields on one sealed class with no methods,
 * and nothing in the class reads them. The hex values are listed in strictly ascending order, from
 * 0x11537 at the top to 0x131c6 at the bottom, and no two fields share a value. They fall into
 * short consecutive runs separated by gaps of unused numbers.
 */
namespace Valdemex.Localization
{
    /// <summary>
    /// With no access modifier the class is internal, so its public fields are reachable only from
    /// this assembly. Sealed blocks derivation, but the class is not static, so its implicit
    /// constructor still allows instances, which carry no state. Because the fields are static
    /// readonly rather than const, their values are set when the type initializes, cannot serve as
    /// switch case labels or attribute arguments, and cannot be reassigned by callers.
    /// </summary>
    sealed class StringId
    {
        //
        // Fields
        //
        public static readonly int LAUNCHER_ACCOUNTMANAGEMENT = 0x11537;
        /// <summary>
        /// This value sits 0x62, or 98, above the one before it, and the next field jumps a further
        /// 0x33C, or 828. Declaration order still follows value order across such gaps, which makes
        /// a misplaced or repeated id easy to spot when scanning.
        /// </summary>
        public static readonly int LAUNCHER_UCASE_OK = 0x11599;
        /// <summary>
        /// 0x118d6 is unused between this pair and 0x118d9 to 0x118db before the next pair, but
        /// nothing here checks for duplicates, so a new field must be compared by hand against
        /// every value listed.
        /// </summary>
        public static readonly int LAUNCHER_LOGIN = 0x118d5;
        public static readonly int LAUNCHER_PASSWORD = 0x118d7;
        public static readonly int LAUNCHER_LOGGINGIN = 0x118d8;
        public static readonly int LAUNCHER_MISSINGUSERNAME = 0x118dc;
        public static readonly int LAUNCHER_MISSINGPASSWORD = 0x118dd;
        /// <summary>
        /// From here through 0x1190f the values are consecutive with no gap: 32 fields, since
        /// 0x1190f minus 0x118f0 is 31 and both ends count.
        /// </summary>
        public static readonly int LAUNCHER_MENU_WINSOCKINITFAIL = 0x118f0;
        public static readonly int LAUNCHER_MENU_UNINSTALLGAME = 0x118f1;
        public static readonly int LAUNCHER_MENU_ABOUTLAUNCHER = 0x118f2;
        public static readonly int LAUNCHER_INIT_FAILEDTOLOADARCHIVER = 0x118f3;
        public static readonly int LAUNCHER_INIT_FAILEDTOLOADBROWSER = 0x118f4;
        public static readonly int LAUNCHER_INIT_FAILEDTOLOADCHECKLIST = 0x118f5;
        public static readonly int LAUNCHER_INIT_FAILEDTOLOADDOWNLOADER = 0x118f6;
        public static readonly int LAUNCHER_INIT_FAILEDTOLOADHTTPDOWNLOADER = 0x118f7;
        public static readonly int LAUNCHER_INIT_FAILEDTOLOADLAUNCHIT = 0x118f8;
        public static readonly int LAUNCHER_INIT_FAILEDTOLOADPATCHER = 0x118f9;
        public static readonly int LAUNCHER_SETUP_DOWNLOADFAILED = 0x118fa;
        public static readonly int LAUNCHER_SETUP_UNABLETOOPENARCHIVE = 0x118fb;
        public static readonly int LAUNCHER_SETUP_PATCHERNOTLOADED = 0x118fc;
        public static readonly int LAUNCHER_SETUP_UNKNOWNERROR = 0x118fd;
        public static readonly int LAUNCHER_SETUP_FAILEDDOWNLOADFROMVERSIONSERVER = 0x118fe;
        public static readonly int LAUNCHER_SETUP_GAMESTILLRUNNING = 0x118ff;
        public static readonly int LAUNCHER_SETUP_UNKNOWNITEMRECOVERY = 0x11900;
        public static readonly int LAUNCHER_SETUP_DELETEFAILEDRETRYPROMPT = 0x11901;
        public static readonly int LAUNCHER_SETUP_DELETEFAILED = 0x11902;
        public static readonly int LAUNCHER_SETUP_DOWNLOADTORRENTFAILEDRETRYPROMPT = 0x11903;
        public static readonly int LAUNCHER_SETUP_DOWNLOADTORRENTFAILED = 0x11904;
        public static readonly int LAUNCHER_SETUP_INITTORRENTFAILEDRETRYPROMPT = 0x11905;
        public static readonly int LAUNCHER_SETUP_UNABLEOPENARCHIVERETRYPROMPT = 0x11906;
        public static readonly int LAUNCHER_SETUP_FAILCONNECTIONLISTENRETRYPROMPT = 0x11907;
        public static readonly int LAUNCHER_SETUP_FAILEDTRACKERCONNECTRETRYPROMPT = 0x11908;
        public static readonly int LAUNCHER_SETUP_FAILEDPATCHLOADRETRYPROMPT = 0x11909;
        public static readonly int LAUNCHER_SETUP_ERRORPATCHINGRETRYPROMPT = 0x1190a;
        public static readonly int LAUNCHER_SETUP_INSUFFICIENTDISKSPACERETRYPROMPT = 0x1190b;
        public static readonly int LAUNCHER_SETUP_ERRORGETTINGCORRECTVERSION = 0x1190c;
        public static readonly int LAUNCHER_SETUP_FAILEDGETCORRECTVERSIONRETRYPROMPT = 0x1190d;
        public static readonly int LAUNCHER_RUN_FAILEDTORUNRETRYPROMPT = 0x1190e;
        public static readonly int LAUNCHER_UNINSTALL_PROMPT = 0x1190f;
        /// <summary>
        /// After the run that ends at 0x1190f, this value jumps 0x74, or 116, ahead.
        /// </summary>
        public static readonly int LAUNCHER_INVALIDCREDENTIAL = 0x11983;
        /// <summary>
        /// Another consecutive run starts here and ends at 0x11997: 0x11997 minus 0x1198a is 13,
        /// giving 14 fields.
        /// </summary>
        public static readonly int LAUNCHER_APP_VERSION = 0x1198a;
        public static readonly int LAUNCHER_LAUNCHER_TITLE = 0x1198b;
        public static readonly int LAUNCHER_MINIMUMGBREQUIRED = 0x1198c;
        public static readonly int LAUNCHER_CHOOSELOCATION = 0x1198d;
        public static readonly int LAUNCHER_CHOSEFOLDER = 0x1198e;
        public static readonly int LAUNCHER_INVALIDPATH = 0x1198f;
        public static readonly int LAUNCHER_DRIVENOTFOUND = 0x11990;
        public static readonly int LAUNCHER_INSUFFICIENTSPACE = 0x11991;
        public static readonly int LAUNCHER_INSTALLGAMELAUNCHER = 0x11992;
        public static readonly int LAUNCHER_NEXT = 0x11993;
        public static readonly int LAUNCHER_CANCEL = 0x11994;
        public static readonly int LAUNCHER_FAILCREATEFOLDER = 0x11995;
        public static readonly int LAUNCHER_FAILRUN = 0x11996;
        public static readonly int LAUNCHER_VC90REDIS = 0x11997;
        /// <summary>
        /// 0x11998 is left unused, and a run of 16 consecutive values starts here, ending at
        /// 0x119a8.
        /// </summary>
        public static readonly int LAUNCHER_FAILTORUNGAME = 0x11999;
        public static readonly int LAUNCHER_LAUNCHERATTEMPTRECOVERY = 0x1199a;
        public static readonly int LAUNCHER_UNKNOWN = 0x1199b;
        public static readonly int LAUNCHER_INITIALIZING = 0x1199c;
        public static readonly int LAUNCHER_DOWNLOADING = 0x1199d;
        public static readonly int LAUNCHER_SEEDING = 0x1199e;
        public static readonly int LAUNCHER_READY = 0x1199f;
        public static readonly int LAUNCHER_FAILED = 0x119a0;
        public static readonly int LAUNCHER_DECOMPRESSING = 0x119a1;
        public static readonly int LAUNCHER_DECOMPRESSINGFAILED = 0x119a2;
        public static readonly int LAUNCHER_PATCHING = 0x119a3;
        public static readonly int LAUNCHER_PATCHINGFAILED = 0x119a4;
        public static readonly int LAUNCHER_ARCHIVERISNOTLOADED = 0x119a5;
        public static readonly int LAUNCHER_FAILTOINITIALIZETORRENT = 0x119a6;
        public static readonly int LAUNCHER_FAILTOLOADPATCH = 0x119a7;
        public static readonly int LAUNCHER_UNKNOWNERRORATTEMPTRECOVERY = 0x119a8;
        /// <summary>
        /// 0x119a9 is skipped, so this field stands one past the end of the previous run rather
        /// than continuing it.
        /// </summary>
        public static readonly int LAUNCHER_INSUFFICIENTDISKSPACE = 0x119aa;
        public static readonly int LAUNCHER_GAMEUNINSTALLER = 0x119bc;
        public static readonly int LAUNCHER_UNINSTALLINGINPROGRESS = 0x119bd;
        /// <summary>
        /// 0x11a00 and 0x11a01 are consecutive, and 0x11a07 follows after five unused numbers.
        /// </summary>
        public static readonly int LAUNCHER_NOADMINRPRIVILEGES = 0x11a00;
        public static readonly int LAUNCHER_NOPENDINGUPDATES = 0x11a01;
        public static readonly int LAUNCHER_DIAGNOSE = 0x11a07;
        /// <summary>
        /// 0x11a8c stands alone, and the next five fields form the consecutive run 0x11cae to
        /// 0x11cb2.
        /// </summary>
        public static readonly int LAUNCHER_FAILCONNECT = 0x11a8c;
        public static readonly int LAUNCHER_FORUMS = 0x11cae;
        public static readonly int LAUNCHER_TECHSUPPORT = 0x11caf;
        public static readonly int LAUNCHER_WEBSITE = 0x11cb0;
        public static readonly int LAUNCHER_HELP = 0x11cb1;
        public static readonly int LAUNCHER_SUPPORT = 0x11cb2;
        /// <summary>
        /// Six consecutive values, 0x11ccb to 0x11cd0, starting 0x19 after the previous run ends.
        /// </summary>
        public static readonly int LAUNCHER_RETRY = 0x11ccb;
        public static readonly int LAUNCHER_LANGUGES = 0x11ccc;
        public static readonly int LAUNCHER_UNABLECONNECTSERVER = 0x11ccd;
        public static readonly int LAUNCHER_CONNECTINGSERVER = 0x11cce;
        public static readonly int LAUNCHER_CHECKOUTGROFORUMS = 0x11ccf;
        public static readonly int LAUNCHER_GIVEUSURFEEDBACKNSTAYUPDATEDWITHLATESTNEWS = 0x11cd0;
        /// <summary>
        /// 0x11d93 stands alone before the three consecutive values 0x11d9a to 0x11d9c.
        /// </summary>
        public static readonly int LAUNCHER_STARTGAME = 0x11d93;
        public static readonly int LAUNCHER_UCASE_NO = 0x11d9a;
        public static readonly int LAUNCHER_UCASE_YES = 0x11d9b;
        public static readonly int LAUNCHER_GAMETITLE = 0x11d9c;
        public static readonly int LAUNCHER_INCOMPATIBLE_BROWSER = 0x11f14;
        public static readonly int LAUNCHER_APP_NEWVERSION = 0x1207b;
        /// <summary>
        /// The longest consecutive run starts here: 36 fields from 0x12089 to 0x120ac, since
        /// 0x120ac minus 0x12089 is 35. It crosses the STATUSWINDOW, CONNECTIONSETTINGS and
        /// SHORTCUT name prefixes, so prefix groups do not mark number blocks.
        /// </summary>
        public static readonly int LAUNCHER_STATUSWINDOW_CONNECTION = 0x12089;
        public static readonly int LAUNCHER_STATUSWINDOW_UPRATE = 0x1208a;
        public static readonly int LAUNCHER_STATUSWINDOW_UPTOTAL = 0x1208b;
        public static readonly int LAUNCHER_STATUSWINDOW_DOWNRATE = 0x1208c;
        public static readonly int LAUNCHER_STATUSWINDOW_DOWNTOTAL = 0x1208d;
        public static readonly int LAUNCHER_STATUSWINDOW_AVAILABLE = 0x1208e;
        public static readonly int LAUNCHER_STATUSWINDOW_VIA = 0x1208f;
        public static readonly int LAUNCHER_STATUSWINDOW_PEERID = 0x12090;
        public static readonly int LAUNCHER_STATUSWINDOW_VERSION = 0x12091;
        public static readonly int LAUNCHER_STATUSWINDOW_INSTALLPATH = 0x12092;
        public static readonly int LAUNCHER_STATUSWINDOW_TOTALPROGRESS = 0x12093;
        public static readonly int LAUNCHER_STATUSWINDOW_DOWNLOADER = 0x12094;
        public static readonly int LAUNCHER_STATUSWINDOW_COMPLETEDLABEL = 0x12095;
        public static readonly int LAUNCHER_STATUSWINDOW_DOWNLOADED = 0x12096;
        public static readonly int LAUNCHER_STATUSWINDOW_DOWNSPEED = 0x12097;
        public static readonly int LAUNCHER_STATUSWINDOW_UPLOADED = 0x12098;
        public static readonly int LAUNCHER_STATUSWINDOW_UPSPEED = 0x12099;
        public static readonly int LAUNCHER_STATUSWINDOW_PROGRESS = 0x1209a;
        public static readonly int LAUNCHER_STATUSWINDOW_IDLE = 0x1209b;
        public static readonly int LAUNCHER_STATUSWINDOW_EXTRACTING = 0x1209c;
        public static readonly int LAUNCHER_STATUSWINDOW_PATCHING = 0x1209d;
        public static readonly int LAUNCHER_STATUSWINDOW_DONE = 0x1209e;
        public static readonly int LAUNCHER_STATUSWINDOW_ERROR = 0x1209f;
        public static readonly int LAUNCHER_STATUSWINDOW_WEBSEED = 0x120a0;
        public static readonly int LAUNCHER_STATUSWINDOW_LOCAL = 0x120a1;
        public static readonly int LAUNCHER_STATUSWINDOW_PEER = 0x120a2;
        public static readonly int LAUNCHER_STATUSWINDOW_STATUS = 0x120a3;
        public static readonly int LAUNCHER_CONNECTIONSETTINGS_DOWNLOADLIMIT = 0x120a4;
        public static readonly int LAUNCHER_CONNECTIONSETTINGS_UPLOADLIMIT = 0x120a5;
        public static readonly int LAUNCHER_CONNECTIONSETTINGS_SETTINGS = 0x120a6;
        public static readonly int LAUNCHER_CONNECTIONSETTINGS_MODEM = 0x120a7;
        public static readonly int LAUNCHER_CONNECTIONSETTINGS_UNLIMITED = 0x120a8;
        public static readonly int LAUNCHER_CONNECTIONSETTINGS_DSL = 0x120a9;
        public static readonly int LAUNCHER_CONNECTIONSETTINGS_DSLCABLE = 0x120aa;
        public static readonly int LAUNCHER_CONNECTIONSETTINGS_DSLFIBRE = 0x120ab;
        public static readonly int LAUNCHER_SHORTCUT_UNINSTALL = 0x120ac;
        /// <summary>
        /// Three consecutive values, 0x120d4 to 0x120d6, followed by single values with wide gaps
        /// between them.
        /// </summary>
        public static readonly int LAUNCHER_PATCHER = 0x120d4;
        public static readonly int LAUNCHER_SHOW_PROXY_SETTINGS = 0x120d5;
        public static readonly int LAUNCHER_SHOW_CONNECTION_SETTINGS = 0x120d6;
        public static readonly int LAUNCHER_EXITANDTRYLATER = 0x1210c;
        /// <summary>
        /// 0x121c8 is skipped between these two fields.
        /// </summary>
        public static readonly int LAUNCHER_REMEMBERME = 0x121c7;
        public static readonly int LAUNCHER_FORGOTPASSWORD = 0x121c9;
        /// <summary>
        /// Five consecutive values, 0x12285 to 0x12289, all sharing the LICENSE prefix.
        /// </summary>
        public static readonly int LAUNCHER_LICENSE_PLEASE_ACCEPT = 0x12285;
        public static readonly int LAUNCHER_LICENSE_PLEASE_READ = 0x12286;
        public static readonly int LAUNCHER_LICENSE_LOADING = 0x12287;
        public static readonly int LAUNCHER_LICENSE_FAILED = 0x12288;
        public static readonly int LAUNCHER_LICENSE_ACCEPT = 0x12289;
        public static readonly int LAUNCHER_SELECT_LANGUAGE = 0x12357;
        public static readonly int LAUNCHER_CONNECTIONSETTINGS_INTERNETSETTTINGS = 0x12530;
        /// <summary>
        /// 0x12531 is skipped before this field, and the next run, 0x12730 to 0x12732, holds three
        /// values.
        /// </summary>
        public static readonly int LAUNCHER_LOGINERROR = 0x12532;
        public static readonly int LAUNCHER_IS_CLOSED = 0x12730;
        public static readonly int LAUNCHER_CONNECTION_FAILURE = 0x12731;
        public static readonly int LAUNCHER_CLOSING_MSG = 0x12732;
        /// <summary>
        /// The pair 0x12854 and 0x12855 is consecutive.
        /// </summary>
        public static readonly int LAUNCHER_PATHTOOLONG = 0x12854;
        public static readonly int LAUNCHER_INVALIDDIRNAME = 0x12855;
        /// <summary>
        /// Two runs of four follow: 0x128a6 to 0x128a9 here, then 0x128b1 to 0x128b4 after seven
        /// unused numbers.
        /// </summary>
        public static readonly int LAUNCHER_DOWNLOAD_LOADING_FASTRESUME = 0x128a6;
        public static readonly int LAUNCHER_DOWNLOAD_CHECK_MISSING_FILES = 0x128a7;
        public static readonly int LAUNCHER_DOWNLOAD_INVALID = 0x128a8;
        public static readonly int LAUNCHER_CHECKING = 0x128a9;
        public static readonly int LAUNCHER_IO_UNKNOWN_PATH = 0x128b1;
        public static readonly int LAUNCHER_IO_UNAUTHORIZED_ACCESS = 0x128b2;
        public static readonly int LAUNCHER_IO_PATH_TO_LONG = 0x128b3;
        public static readonly int LAUNCHER_IO_NOT_SUPPORTED = 0x128b4;
        /// <summary>
        /// These six fields with a trailing 2 hold 0x12937 to 0x1293c, values different from the
        /// fields without the suffix that share their base names, and they list those names in the
        /// reverse of the order used from 0x128a6 to 0x128b2. Code that reads one name therefore
        /// gets a different id from code that reads its twin.
        /// </summary>
        public static readonly int LAUNCHER_IO_UNAUTHORIZED_ACCESS2 = 0x12937;
        public static readonly int LAUNCHER_IO_UNKNOWN_PATH2 = 0x12938;
        public static readonly int LAUNCHER_CHECKING2 = 0x12939;
        public static readonly int LAUNCHER_DOWNLOAD_INVALID2 = 0x1293a;
        public static readonly int LAUNCHER_DOWNLOAD_CHECK_MISSING_FILES2 = 0x1293b;
        public static readonly int LAUNCHER_DOWNLOAD_LOADING_FASTRESUME2 = 0x1293c;
        /// <summary>
        /// Single values spaced 7 and then 10 apart: 0x1293f, 0x12946 and 0x12950.
        /// </summary>
        public static readonly int LAUNCHER_ALLOWED_FOLDER_CHARACTERS = 0x1293f;
        public static readonly int LAUNCHER_ERROR_CONTACT_SUPPORT = 0x12946;
        public static readonly int LAUNCHER_BEGINNERS_GUIDE = 0x12950;
        public static readonly int LAUNCHER_USERNAME = 0x12aff;
        /// <summary>
        /// The numeric suffixes 11 to 16 rise in step with the values 0x12bd4 to 0x12bd9, a
        /// consecutive run of six.
        /// </summary>
        public static readonly int LAUNCHER_11 = 0x12bd4;
        public static readonly int LAUNCHER_12 = 0x12bd5;
        public static readonly int LAUNCHER_13 = 0x12bd6;
        public static readonly int LAUNCHER_14 = 0x12bd7;
        public static readonly int LAUNCHER_15 = 0x12bd8;
        public static readonly int LAUNCHER_16 = 0x12bd9;
        /// <summary>
        /// From here to the end the fields are single values or short runs with gaps between them,
        /// still in ascending order.
        /// </summary>
        public static readonly int LAUNCHER_AUTOPLAY = 0x12c00;
        public static readonly int LAUNCHER_RUN_AS_CLICKONCE = 0x12c34;
        public static readonly int LAUNCHER_CONNECTING = 0x12cbd;
        public static readonly int LAUNCHER_REQUIREDLOGIN = 0x12cd5;
        public static readonly int LAUNCHER_LOGINTOPLAY = 0x12cd6;
        public static readonly int LAUNCHER_REGISTER = 0x12cd7;
        public static readonly int LAUNCHER_PREPARING = 0x12d70;
        public static readonly int LAUNCHER_STEAM_USERS_REGISTER = 0x12f09;
        public static readonly int LAUNCHER_UNINSTALL_FROM_STEAM = 0x12f0b;
        public static readonly int LAUNCHER_UPLAY_LOGIN = 0x12f18;
        /// <summary>
        /// 0x13018 and 0x13019 are consecutive.
        /// </summary>
        public static readonly int LAUNCHER_VIEW = 0x13018;
        public static readonly int LAUNCHER_EXIT = 0x13019;
        /// <summary>
        /// 0x130a2 to 0x130a5 are four consecutive values.
        /// </summary>
        public static readonly int LAUNCHER_UPLAY_CREATE = 0x130a2;
        public static readonly int LAUNCHER_UPLAY_CREATESUCCESS = 0x130a3;
        public static readonly int LAUNCHER_UPLAY_REGISTER = 0x130a4;
        public static readonly int LAUNCHER_NEWSFEED = 0x130a5;
        /// <summary>
        /// This run of three, 0x130fe to 0x13100, crosses a 0x100 boundary, with 0x130ff followed
        /// directly by 0x13100.
        /// </summary>
        public static readonly int LAUNCHER_UPLAY_REQUIRED = 0x130fe;
        public static readonly int LAUNCHER_UPLAY_REGISTERTOTHELEFT = 0x130ff;
        public static readonly int LAUNCHER_MOREINFO = 0x13100;
        /// <summary>
        /// 0x13109 and 0x1310a are consecutive.
        /// </summary>
        public static readonly int LAUNCHER_SETUP_NOINTERNET = 0x13109;
        public static readonly int LAUNCHER_SETUP_CLAIMCOUPON = 0x1310a;
        public static readonly int LAUNCHER_CONNECTION_RESTART = 0x13147;
        /// <summary>
        /// Three consecutive values, 0x13155 to 0x13157.
        /// </summary>
        public static readonly int LAUNCHER_STILL_RUNNING = 0x13155;
        public static readonly int LAUNCHER_RIGHTCLICK_EXIT = 0x13156;
        public static readonly int LAUNCHER_STOP_TRAYREMINDER = 0x13157;
        /// <summary>
        /// Three consecutive values, 0x1316c to 0x1316e.
        /// </summary>
        public static readonly int LAUNCHER_EPILEPSY_WARN = 0x1316c;
        public static readonly int LAUNCHER_SERVER_STATUS = 0x1316d;
        public static readonly int LAUNCHER_INFO = 0x1316e;
        /// <summary>
        /// The last three values, 0x131b4, 0x131bd and 0x131c6, are evenly spaced 9 apart.
        /// </summary>
        public static readonly int LAUNCHER_COPYRIGHT_TXT = 0x131b4;
        public static readonly int LAUNCHER_SETUP_ERROR_NOWRITEACCESS = 0x131bd;
        /// <summary>
        /// This is the highest value in the class, so keeping the ascending order means any field
        /// with a larger value is declared after this one.
        /// </summary>
        public static readonly int LAUNCHER_IP_BLOCKED = 0x131c6;
    }

}
