/*
 * Supplies the extension and the file dialog filter string for the editor's text files.
 */
namespace TLOEditor.Components.Helper
{
    internal static class MyFiles
    {
        public const string FilterSeparator = "|";
        public const string TextFileExtension = "stlotxt";

        public static string TextFileFilter
        {
            get
            {
                // Yields "description (*.stlotxt)|*.stlotxt", the description and pattern pair
                // separated by "|" that file dialog filters expect.
                return "Pelmeto TextLineOne Editor Files " + FileDescriptionExt(TextFileExtension) + FilterSeparator + "*." + TextFileExtension;
            }
        }

        private static string FileDescriptionExt(string extension)
        {
            return "(*." + extension + ")";
        }
    }
}
