namespace TLOEditor.Components.Helper
{
    /// <summary>
    /// Open and save dialog filter for text files.
    /// </summary>
    internal static class MyFiles
    {
        public const string FilterSeparator = "|";
        public const string TextFileExtension = "stlotxt";

        public static string TextFileFilter
        {
            get
            {
                // The pattern after "|" must stay in step with TextFileExtension.
                return "Pelmeto TextLineOne Editor Files " + FileDescriptionExt(TextFileExtension) + "|*.stlotxt";
            }
        }

        private static string FileDescriptionExt(string extension)
        {
            return "(*." + extension + ")";
        }
    }
}
