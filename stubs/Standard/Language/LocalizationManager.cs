// Stand-in for the maker's Quarovan.Standard library: looks a key up in the "Translations.txt" (key=text lines)
// that the asking object's assembly embeds; the key itself when it has none.
using System;
using System.IO;
using System.Linq;

namespace Quarovan.Standard.Language
{
    public static class LocalizationManager
    {
        public static string GetTranslatedText(object source, string key)
        {
            var assembly = (source as Type ?? source.GetType()).Assembly;
            var resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("Translations.txt"));
            if (resource == null)
            {
                return key;
            }
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(resource)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith(key + "="))
                    {
                        return line.Substring(key.Length + 1);
                    }
                }
            }
            return key;
        }
    }

    public static class TranslateHelper
    {
        public static string Translate(object source, string key)
        {
            return LocalizationManager.GetTranslatedText(source, key);
        }
    }
}
