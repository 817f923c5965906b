/*
 * Lookup that ignores the key and always returns the supplied default text.
 */
namespace PDFConverter.OfficeComAddIn
{
    public static class I18n
    {
        public static string Get(string key, string defaultValue)
        {
            return defaultValue;
        }
    }
}
