namespace DocumentLogoReplacer
{
    public static class TranslateHelper
    {
        /// <summary>
        /// The program carries English text only, so the text is returned as it is given.
        /// </summary>
        public static string Translate(string text)
        {
            return text;
        }
    }
}
