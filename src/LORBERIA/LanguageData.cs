/*
 * String table held as object arrays, each row laid out as the key followed by alternating
 * language and text, for example { "title", (int)SystemLanguage.English, "Title" }. GetString
 * finds the row by key and then scans its pairs for the language.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace LORBERIA
{
    public class LanguageData : XmlObjectProcessor<LanguageData>
    {
        public SystemLanguage defaultLanguage = SystemLanguage.Japanese;
        public List<SystemLanguage> supportLanguages = new List<SystemLanguage>() { SystemLanguage.Japanese };

        public List<object[]> items = new List<object[]>();


        public string GetString(SystemLanguage language, string key)
        {
            int index = items.FindIndex(i => (i != null) && (i.Length > 0) && ((i[0] as string) == key));
            if (index < 0)
            {
                return null;
            }

            var item = items[index];
            int strIndex = -1;

            // A row needs the key plus at least one language and text pair; the bound (i + 1) <
            // Length skips a trailing element with no partner.
            if (item.Length >= (1 + 2))
            {
                for (int i = 1; (i + 1) < item.Length; i += 2)
                {
                    // The unboxing cast requires a boxed int here; any other stored type throws
                    // InvalidCastException.
                    SystemLanguage lang_buf = (SystemLanguage)(int)item[i];
                    if (language == lang_buf)
                    {
                        strIndex = i;
                        break;
                    }
                }
            }

            if (strIndex < 0)
            {
                return null;
            }

            // A text slot holding something other than a string yields null through the as cast.
            return item[strIndex + 1] as string;
        }
    }
} // namespace LORBERIA
