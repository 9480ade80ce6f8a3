/*
 * Holds a level with a min and max BP value from the server. ExecuteImportDictionary copies the
 * level, min and max keys when present, and ExecuteClear sets all three back to 0.
 */
using System.Collections.Generic;

namespace Bom
{
	[System.Serializable]
	public class RequireAvatarBp : ServerDataBase {
		public int level;
		public int min;
		public int max;

        protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
        {
            TryImportInt(dict, "level",   ref this.level);
            TryImportInt(dict, "min",    ref this.min);
            TryImportInt(dict, "max",    ref this.max);

            base.ExecuteImportDictionary(dict);
        }

        protected override void ExecuteClear()
        {
            this.level = 0;
            this.min = 0;
            this.max = 0;

            base.ExecuteClear();
        }
	}
}
