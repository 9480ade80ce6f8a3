/*
 * Carries one login-slot entry from the server: an item number, a quantity and a message. The
 * three are imported by snake_case key before the base import and reset to zero and the empty
 * string before the base clear.
 */
using System;
using System.Collections.Generic;

namespace Bom {
	[System.Serializable]
	public class LoginSlotData : ServerDataBase {

        public int      itemNo;
        public int      quantity;
        public string   message = string.Empty;

        protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
        {
            TryImportInt(dict, "item_no", ref this.itemNo);
            TryImportInt(dict, "quantity", ref this.quantity);
            TryImportString(dict, "message", ref this.message);

            base.ExecuteImportDictionary(dict);
        }

        protected override void ExecuteClear()
        {
            this.itemNo = 0;
            this.quantity = 0;
            this.message = string.Empty;

            base.ExecuteClear();
        }
	}
}
