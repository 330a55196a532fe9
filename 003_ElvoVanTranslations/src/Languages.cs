using ElvoVan.Translations.Classes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace ElvoVan.Translations
{
    /// <summary>
    /// Static registry of loaded languages and the active selection, shared by the whole process.
    /// </summary>
    public class Languages
    {
        #region Properties

        /// <summary>
        /// Listeners get no arguments; they read the new state back through GetTranslation or
        /// Translations.
        /// </summary>
        public delegate void OnChangeLanguageEventHandler();
        public static event OnChangeLanguageEventHandler OnChangeLanguage;

       

        public static List<string> Names
        {
            get
            {
                // Order follows the order the files were added in Initialize.
                return ListOfLanguages.Select(l => l.Name).ToList();
            }
        }
        /// <summary>
        /// Path del directorio en donde se almacenan los archivos de los lenguajes.
        /// </summary>
        public static string DirectoryPath { get; private set; } = string.Empty;
        /// <summary>
        /// Listado de lenguajes disponibles.
        /// </summary>
        static List<Language> ListOfLanguages = new List<Language>();
        /// <summary>
        /// Propiedad que hace referencia al lenguaje seleccionado actualmente.
        /// </summary>
        public static string SelectedLanguage { get; private set; } = "Español";
        /// <summary>
        /// Listado de traducciones del idioma actual.
        /// </summary>
        public static List<Translation> Translations
        {
            get
            {
                try
                {
                    // An unknown selection falls back to the language named "Español". If that is
                    // also absent, First throws and the catch yields an empty list.
                    if (ListOfLanguages.Exists(x => x.Name == SelectedLanguage))
                    {
                        return ListOfLanguages.First(x => x.Name == SelectedLanguage).ListOfTranslations;
                    }
                    else
                    {
                        return ListOfLanguages.First(x => x.Name == "Español").ListOfTranslations;
                    }
                }
                catch
                {
                    // An empty list makes GetTranslation return every text unchanged.
                    return new List<Translation>();
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Permite inicializar la clase con un directorio con archivos .xml. The returned task
        /// fails when the directory does not exist.
        /// </summary>
        public static async Task Initialize(string path)
        {
            // Only files with the exact extension ".xml" are read. The comparison is
            // case-sensitive, so ".XML" is skipped.
            var task = new Task<bool>(() =>
            {
                if (!Directory.Exists(path))
                {
                    throw new Exception("Directory does not exist. [" + path + "]");
                }
                DirectoryPath = path;
                DirectoryInfo d = new DirectoryInfo(DirectoryPath);
                foreach (var file in d.GetFiles())
                {
                    if (file.Extension == ".xml")
                    {
                        var Lenguaje = Open(file.FullName);
                        if (Lenguaje != null)
                        {
                            // Languages are appended to those already loaded. The list is not
                            // cleared first. A new list replaces the old one, so a reader on
                            // another thread never sees it change.
                            ListOfLanguages = new List<Language>(ListOfLanguages) { Lenguaje };
                        }
                    }
                }
                return true;
            });
            task.Start();
            await task;
        }
        /// <summary>
        /// Metodo para abrir un archivo y leer su contenido.
        /// </summary>
        static Language Open(string FileName)
        {
            try
            {
                // Any read or parse error is caught below and returns null, so Initialize skips
                // that file; the reader is closed either way.
                using XmlTextReader reader = new XmlTextReader(FileName);
                // With no resolver, external references such as DTDs are not fetched.
                reader.XmlResolver = null;
                Language lenguaje = new Language();
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element: // The node is an element.

                            switch (reader.Name)
                            {
                                case "Language":


                                    // Only the first attribute is examined. If "Name" is not
                                    // first, the language keeps an empty Name.
                                    reader.MoveToNextAttribute(); // Read the attribute.
                                    if (reader.Name == "Name")
                                    {
                                        lenguaje.Name = reader.Value;
                                    }
                                    break;
                                case "Translation":
                                    // An attribute missing from the element leaves that field as
                                    // an empty string.
                                    Translation translation = new Translation();
                                    while (reader.MoveToNextAttribute()) // Read the attributes.
                                    {
                                        if (reader.Name == "Text")
                                        {
                                            translation.Text = reader.Value;
                                        }
                                        if (reader.Name == "Translated")
                                        {
                                            translation.Translated = reader.Value;
                                        }
                                    }
                                    lenguaje.ListOfTranslations.Add(translation);
                                    break;
                            }
                            break;
                    }
                }
                reader.Close();
                return lenguaje;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Permite cambiar el lenguaje a mostrar en el programa.
        /// </summary>
        public static void SetLanguage(string Name)
        {
            // An unknown name is ignored: the selection stays unchanged and no event is raised.
            if (ListOfLanguages.Exists(x => x.Name == Name))
            {
                SelectedLanguage = Name;
                Refresh();
            }
        }



        /// <summary>
        /// Obtiene la traducción actual del texto
        /// </summary>
        public static string GetTranslation(string Text)
        {
            if (Translations.Count > 0)
            {
                // With duplicate Text entries, the first one in file order wins.
                if (Translations.Exists(x => x.Text == Text))
                {
                    return Translations.First(x => x.Text == Text).Translated;
                }
            }
            // A text with no entry is returned as given, so untranslated strings still display.
            return Text;
        }

        /// <summary>
        /// Raises the event even when the language has not changed. It can also be called to force
        /// a redraw.
        /// </summary>
        public static void Refresh()
        {
            OnChangeLanguage?.Invoke();
        }
        #endregion
    }
}
