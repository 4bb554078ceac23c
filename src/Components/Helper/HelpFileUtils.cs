/*
 * Builds help file names from the base name help.pdf by inserting a language code before the
 * extension.
 */
using System.Globalization;
using System.IO;
using System.Threading;

namespace TLOEditor.Components.Helper
{
    internal class HelpFileUtils
    {
        public static readonly string HelpFileName = "help.pdf";

        public static string GetLocalizedHelpFile()
        {
            string fileName = Path.GetFileNameWithoutExtension(HelpFileName);
            string extension = Path.GetExtension(HelpFileName);
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            // Uses the UI culture's two-letter ISO language code; a German UI gives "help-de.pdf".
            return fileName + "-" + culture.TwoLetterISOLanguageName + extension;
        }

        public static string GetDefaultHelpFile()
        {
            string fileName = Path.GetFileNameWithoutExtension(HelpFileName);
            string extension = Path.GetExtension(HelpFileName);
            // Always returns "help-en.pdf", whatever the current culture.
            return fileName + "-en" + extension;
        }
    }
}
