/*
 * Holds a server setting block: an enable flag, a default title and description, and two string
 * lists for default tags and pickup contents. Each value is imported by its snake_case key before
 * the base import.
 */
using System;
using System.Collections.Generic;

namespace Bom {
    [System.Serializable]
    public class NicoSetting : ServerDataBase {

        public bool enable;
        public string defaultTitle = string.Empty;
        public string defaultDescription = string.Empty;
        public List<string> defaultTags = new List<string>();
        public List<string> pickupContents = new List<string>();

        protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
        {

            TryImportBool(dict,   "enable",                 ref this.enable);
            TryImportString(dict, "default_title",          ref this.defaultTitle);
            TryImportString(dict, "default_description",    ref this.defaultDescription);
            TryImportStringList(dict, "default_tags",        ref this.defaultTags);
            TryImportStringList(dict, "pickup_contents",     ref this.pickupContents);

            base.ExecuteImportDictionary(dict);
        }

        /// <summary>
        /// The two lists are emptied in place, not replaced, so references held elsewhere see the
        /// cleared state. The other fields go back to their initializer values.
        /// </summary>
        protected override void ExecuteClear()
        {
            this.enable             = false;
            this.defaultTitle       = string.Empty;
            this.defaultDescription = string.Empty;
            this.defaultTags.Clear();
            this.pickupContents.Clear();

            base.ExecuteClear();
        }
    }
}
