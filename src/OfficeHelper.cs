namespace DocumentLogoReplacer
{
    /// <summary>
    /// Holds the one Word application of this process.
    /// </summary>
    public static class OfficeHelper
    {
        public static object WordApp = null;

        /// <summary>
        /// Creates Word the first time it is called and keeps it in WordApp.
        /// </summary>
        public static void CreateWordApplication()
        {
            if (WordApp == null)
            {
                WordApp = Microsoft.VisualBasic.Interaction.CreateObject("Word.Application");
            }
        }
    }
}
