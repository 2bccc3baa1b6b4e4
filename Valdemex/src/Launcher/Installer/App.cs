/*
 * Reads the -lang= and -dir= startup arguments, hands them to an InstallerWindow and either starts
 * the install and update or shuts the application down; LanguageMapper turns a two-letter code
 * into a language name.
 */
using System.Windows;

namespace Valdemex.Launcher.Installer
{
	public partial class App
	{
		// Members
		private static string language = "";
		private static string installDir = "";

		// Events
		private void Application_Startup(object sender, StartupEventArgs e)
		{
            // Prefixes match case-insensitively, but the value keeps its own case: -LANG=de stores
            // de. A later match overwrites an earlier one, and other arguments are ignored.
            foreach (string arg in e.Args)
            {
                if (arg.StartsWith("-lang=", System.StringComparison.OrdinalIgnoreCase))
                {
                    language = arg.Substring("-lang=".Length);
                }
                else if (arg.StartsWith("-dir=", System.StringComparison.OrdinalIgnoreCase))
                {
                    installDir = arg.Substring("-dir=".Length);
                }
            }

            InstallerWindow installerWindow = new InstallerWindow();
			installerWindow.Language = language;
			installerWindow.InstallDir = installDir;
            if (installerWindow.Initialize())
            {
                // A failed Initialize shuts the whole application down, but a false result here
                // only closes the window.
                if (installerWindow.BeginInstallAndUpdateLauncher() == false)
                {
                    installerWindow.Close();
                    return;
                }
            }
			else
            {
				Shutdown();
			}
		}
	}

    internal class LanguageMapper
    {
        public static string GetLauncherLanguageFromTwoLetterISO(string twoLetterISO)
        {   
            // Matching is exact and case-sensitive, so EN, en-US or null all fall to the default
            // and give English.
            switch (twoLetterISO)
            {
                case "en": return "English";
                case "de": return "German";
                case "fr": return "French";
                case "pl": return "Polish";
                case "it": return "Italian";
                case "pt": return "BrazilPortuguese";
                case "es": return "Spanish";
                case "ru": return "Russian";
                default:
                    // Some unknown twoLetterISO, cop out to english.
                    return "English";
            }
        }
    }
}
