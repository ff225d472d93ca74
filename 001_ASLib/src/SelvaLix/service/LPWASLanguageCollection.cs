using SelvaLix.Impl;

namespace SelvaLix.service
{
    /// <summary>
    /// Error texts by a text key instead of a number (the string-keyed sibling of LanguageCollection.getTextForID):
    /// the key names a text id of the language file; unknown keys or missing texts give the key itself.
    /// </summary>
    public static class LPWASLanguageCollection
    {
        public static string getErrorText(string language, string key)
        {
            int id = 0;
            switch (key)
            {
                case "unexpected.error":
                    id = 4530;
                    break;
            }
            string text = id > 0 ? LanguageCollection.getTextForID(language, id) : string.Empty;
            return string.IsNullOrEmpty(text) ? key : text;
        }
    }
}
