/*
 * Gives each save type T one lazily loaded static object, stored as XML in a single PlayerPrefs
 * string. Profile, created on first use from P's constructor, supplies the key and the string
 * transforms. Instance calls Load on first access, and Save and Clear write through the same key
 * and transforms. The virtual On hooks let T add steps to init, load, save and clear.
 */
namespace Bom
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;
    using System.IO;
    using UnityEngine;

    [Serializable]
    [XmlType]
    public class SaveDataBase<T, P> where T : SaveDataBase<T, P>, new() where P : SaveDataBase<T, P>.SaveProfileBase, new() {

        static SaveDataBase() {
        }

        [XmlIgnore]
        protected static P profile;

        [XmlIgnore]
        public static T instance;

        public SaveDataBase() {
        }

        protected virtual void OnInit() {
        }

        protected virtual void OnLoad() {
        }

        protected virtual void OnSave() {
        }

        protected virtual void OnClear() {
        }

        [XmlIgnore]
        protected static P Profile {
            get {
                if (profile == null)
                {
                    profile = new P();
                }

                return profile;
            }
        }

        [XmlIgnore]
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    // Only this getter stores into instance; calling Load directly returns a
                    // separate object.
                    instance = Load();
                }

                return instance;
            }
        }

        public static T Load()
        {
            T save = null;

            string savedData = PlayerPrefs.GetString(Profile.prefsKey, string.Empty);
            // No stored string means a first run: the new object gets OnInit and then OnLoad,
            // while a deserialized object gets only OnLoad.
            if (string.IsNullOrEmpty(savedData))
            {
                save = new T();
                save.OnInit();
                save.OnLoad();
                return save;
            }

	        try {
	            var xs = new XmlSerializer(typeof(T));
	            var settings = new XmlReaderSettings();
	            // With no resolver set, the reader cannot fetch external resources referenced by
	            // the stored XML.
	            settings.XmlResolver = null;
	            using (var reader = new StringReader(Profile.dec(savedData)))
	            using (var xmlReader = XmlReader.Create(reader, settings)) {
	                save = (T)xs.Deserialize(xmlReader);
	                save.OnLoad();
	            }
            }
	        catch (Exception) {
                // A failure in the decode transform or in XML parsing discards the stored data and
                // yields a fresh default object. The old string stays in PlayerPrefs until Save
                // overwrites it.
                save = new T();
                save.OnInit();
                save.OnLoad();
                return save;
	        }
            return save;
        }

        public void Save()
        {
            var xs = new XmlSerializer(typeof(T));
            OnSave();

            StringWriter sw = new System.IO.StringWriter();
            xs.Serialize(sw, this);
            string xml = sw.ToString();
            PlayerPrefs.SetString(Profile.prefsKey, Profile.enc(xml));
            PlayerPrefs.Save();
        }

        public void Clear()
        {
            OnClear();
            // After the key is deleted, Save writes the cleared state back, so the key ends up
            // holding defaults rather than staying absent.
            PlayerPrefs.DeleteKey(Profile.prefsKey);
            PlayerPrefs.Save();
            Save();
        }

        public class SaveProfileBase
        {
            public string prefsKey = "SaveDataBase";
            /// <summary>
            /// Both default transforms return their input unchanged, so a profile that does not
            /// replace them stores plain XML.
            /// </summary>
            public Func<string, string> enc = DefaultEncryption;
            public Func<string, string> dec = DefaultDecryption;

            private static string DefaultEncryption(string text)
            {
                return text;
            }

            private static string DefaultDecryption(string text)
            {
                return text;
            }
        }
    }
}
