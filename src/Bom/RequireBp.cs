/*
 * Holds a rank with a min and max BP value from the server. Keys missing from a response leave the
 * previous numbers, and ExecuteClear resets all three to 0.
 */
using System.Collections.Generic;

namespace Bom
{
	[System.Serializable]
	public class RequireBp : ServerDataBase {
		public int rank;
		public int min;
		public int max;

        protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
        {
            TryImportInt(dict, "rank",   ref this.rank);
            TryImportInt(dict, "min",    ref this.min);
            TryImportInt(dict, "max",    ref this.max);

            base.ExecuteImportDictionary(dict);
        }

        protected override void ExecuteClear()
        {
            this.rank = 0;
            this.min = 0;
            this.max = 0;

            base.ExecuteClear();
        }
	}
}
