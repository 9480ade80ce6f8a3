/*
 * XML-serializable string table in which each item pairs a key with per-language strings, and
 * GetString looks a value up by key and language. Each entry's language field is matched as text
 * against the SystemLanguage name, such as "Japanese", so entries must spell it that way.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LORBERIA
{
    public class Language : XmlObjectProcessor<Language>
    {
        public SystemLanguage defaultLanguage = SystemLanguage.English;
        public List<SystemLanguage> supportLanguages = new List<SystemLanguage>();

        [XmlArray("items")]
        [XmlArrayItem("Item", typeof(Item))]
        public List<Item> items = new List<Item>();

        public class Item
        {
            public string key;

            [XmlArray("strings")]
            [XmlArrayItem("Strings", typeof(Strings))]
            public List<Strings> strings = new List<Strings>();
        }

        public class Strings
        {
            public string language;
            public string value;
        }


        /// <summary>
        /// Returns the first item whose key matches and, inside it, the first string whose language
        /// equals language.ToString(); null if either is absent. defaultLanguage and
        /// supportLanguages are not consulted here.
        /// </summary>
        public string GetString(SystemLanguage language, string key)
        {
            int index = items.FindIndex(i => i.key == key);
            if (index < 0)
            {
                return null;
            }

            var item = items[index];
            int strIndex = item.strings.FindIndex(str => str.language == language.ToString());

            if (strIndex < 0)
            {
                return null;
            }

            return item.strings[strIndex].value;
        }
    }
} // namespace LORBERIA
