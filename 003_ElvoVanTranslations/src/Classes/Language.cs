/*
 * Holds one language's name and the translation pairs read from its XML file.
 */
using System.Collections.Generic;

namespace ElvoVan.Translations.Classes
{
    public class Language
    {
        public string Name { get; set; } = string.Empty;
        public List<Translation> ListOfTranslations { get; set; } = new List<Translation>();
    }
}
