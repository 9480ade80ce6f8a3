/*
 * Resolves which language to use and serves localized text from a LanguageData table through a
 * per-language cache. GetCurrentLanguage combines the system language, an explicit override, the
 * supported list and a default, and memoizes the result in m_selectedLanguage until one of the
 * setters resets it. GetString caches both found and missing keys and flushes the cache whenever
 * the resolved language changes. GetLang and HasLang only treat keys starting with "lang:" as
 * lookups. SetLanguageData has to run before AddLanguageData, which reads m_languageData.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace LORBERIA
{
    public class LanguageManager : SystemBase
    {
        public const string LANG_PREFIX = "lang:";

        public LanguageData m_languageData;

        public SystemLanguage m_defaultLanguage = SystemLanguage.Unknown;
        public SystemLanguage m_currentLanguage = SystemLanguage.Unknown;

        public SystemLanguage[] m_supportedLanguages = new SystemLanguage[0];

        /// <summary>
        /// Memoized result of GetCurrentLanguage; Unknown means it must be recomputed on the next
        /// call.
        /// </summary>
        public SystemLanguage m_selectedLanguage = SystemLanguage.Unknown;
        private Dictionary<string, string> m_cache = new Dictionary<string, string>();
        /// <summary>
        /// Language the cached strings belong to; GetString compares it with the resolved language.
        /// </summary>
        private SystemLanguage m_cacheLanguage = SystemLanguage.Unknown;

        public LanguageManager()
        {
        }

        public void Clear()
        {
            m_cache.Clear();
        }

        public void SetDefaultLanguage(SystemLanguage language)
        {
            m_defaultLanguage = language;
            m_selectedLanguage = SystemLanguage.Unknown;
        }

        public void SetCurrentLanguage(SystemLanguage language)
        {
            m_currentLanguage = language;
            m_selectedLanguage = SystemLanguage.Unknown;
        }

        public void SetSupportedLanguages(params SystemLanguage[] supportedLanguages)
        {
            m_supportedLanguages = supportedLanguages;
            m_selectedLanguage = SystemLanguage.Unknown;
        }

        /// <summary>
        /// Example: system language French, no override, supported { Japanese, English }, default
        /// Japanese; French is not listed, so Japanese is returned and memoized. If the default is
        /// also Unknown, Unknown is stored, which forces the same work on every call.
        /// </summary>
        public SystemLanguage GetCurrentLanguage()
        {
            if (m_selectedLanguage != SystemLanguage.Unknown)
            {
                return m_selectedLanguage;
            }

            SystemLanguage language = Application.systemLanguage;

            if (m_currentLanguage != SystemLanguage.Unknown)
            {
                language = m_currentLanguage;
            }

            // A null or empty supported list accepts any language, including Unknown, which the
            // next check replaces with the default.
            if ((m_supportedLanguages != null) && (m_supportedLanguages.Length > 0))
            {
                int index = Array.IndexOf(m_supportedLanguages, language);

                if (index >= 0)
                {
                    language = m_supportedLanguages[index];
                }
                else
                {
                    language = m_defaultLanguage;
                }
            }

            if (language == SystemLanguage.Unknown)
            {
                language = m_defaultLanguage;
            }
            m_selectedLanguage = language;

            return language;
        }

        public void SetLanguageData(LanguageData languageData)
        {
            m_languageData = languageData;
            SetDefaultLanguage(m_languageData.defaultLanguage);
            SetSupportedLanguages(m_languageData.supportLanguages.ToArray());
            m_cache.Clear();
        }

        public void AddLanguageData(LanguageData languageData)
        {
            // The new rows end up first and the existing ones after, so for a repeated key
            // LanguageData.GetString finds the newly added row. The passed object's own list is
            // extended and then becomes the manager's list.
            List<object[]> itemsBk = languageData.items;
            itemsBk.AddRange(m_languageData.items);
            m_languageData.items = itemsBk;

            m_cache.Clear();
        }

        public string GetString(string key)
        {
            SystemLanguage language = GetCurrentLanguage();

            if (language != m_cacheLanguage)
            {
                m_cache.Clear();
                m_cacheLanguage = language;
            }

            // A cached null counts as a hit, so a missing key is not searched again until the
            // cache is cleared.
            if (m_cache.ContainsKey(key))
            {
                return m_cache[key];
            }

            // from language object
            if (m_languageData != null)
            {
                string value = m_languageData.GetString(language, key);
                if (value != null)
                {
                    m_cache[key] = value;
                    return value;
                }
            }

            m_cache[key] = null;
            return null;
        }

        public string GetLang(string key)
        {
            if (key == null)
            {
                return String.Empty;
            }

            if (!key.StartsWith(LANG_PREFIX))
            {
                return key;
            }

            // For example "lang:title" becomes "title"; if no text exists, the stripped "title" is
            // returned instead of null.
            key = key.Substring(LANG_PREFIX.Length);

            return GetString(key) ?? key;
        }

        public bool HasLang(string key)
        {
            if (key == null)
            {
                return false;
            }

            if (!key.StartsWith(LANG_PREFIX))
            {
                return false;
            }

            key = key.Substring(LANG_PREFIX.Length);

            string str = GetString(key);
            return (str != null);
        }
    }
} // namespace LORBERIA
