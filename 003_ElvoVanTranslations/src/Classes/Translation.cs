/*
 * Pairs a source text with its translation; lookups match Text exactly, and the first match wins.
 */
namespace ElvoVan.Translations.Classes
{
    public class Translation
    {
        public string Text { get; set; } = string.Empty;
        public string Translated { get; set; } = string.Empty;
    }
}
