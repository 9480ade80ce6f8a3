/*
 * Holds a server-sent list of gifts, each a GiftData built from one entry of the gift_list array.
 * The outer list and each GiftData both import their own fields by snake_case key and then pass
 * the same dictionary on to the base import. Each clear resets its own fields first and runs the
 * base clear last.
 */
using System;
using System.Collections.Generic;

namespace Bom
{
	[System.Serializable]
	public class GiftListData : ServerDataBase {
		/// <summary>
		/// ExecuteClear empties this same list instance in place rather than assigning a new one,
		/// so code that holds a reference to it sees it become empty.
		/// </summary>
		public List<GiftData> giftList = new List<GiftData>();

		[System.Serializable]
		public class GiftData : ServerDataBase {

            public int giftId;
            public int giftType;
            public int itemId;
            public int detailId;
            public int amount;
            public string description = string.Empty;
            public string memo = string.Empty;
            public DateTime expire = BomWebApi.FromUnixTime(0);
            public DateTime created = BomWebApi.FromUnixTime(0);

            protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
            {
                TryImportInt(dict, "gift_id",  ref this.giftId);
                TryImportInt(dict, "gift_type",    ref this.giftType);
                TryImportInt(dict, "item_id",  ref this.itemId);
                TryImportInt(dict, "detail_id",    ref this.detailId);
                TryImportInt(dict, "amount",   ref this.amount);
                TryImportString(dict, "description",   ref this.description);
                TryImportString(dict, "memo",  ref this.memo);
                TryImportDateTime(dict, "expire",  ref this.expire);
                TryImportDateTime(dict, "created", ref this.created);
                base.ExecuteImportDictionary(dict);
            }

            /// <summary>
            /// Resets each field to exactly its initializer value, so a cleared gift matches a
            /// newly built one. A new field needs the same default in both places.
            /// </summary>
            protected override void ExecuteClear()
            {
                this.giftId = 0;
                this.giftType = 0;
                this.itemId = 0;
                this.detailId = 0;
                this.amount  = 0;
                this.description = string.Empty;
                this.memo = string.Empty;
                this.expire = BomWebApi.FromUnixTime(0);
                this.created  = BomWebApi.FromUnixTime(0);
                base.ExecuteClear();
            }

            /// <summary>
            /// Exposes itemId as a BomType.GIFT.ItemID through a direct cast. The getter does no
            /// range check, so any int from the server passes through.
            /// </summary>
            public BomType.GIFT.ItemID ItemID
            {
                get { return (BomType.GIFT.ItemID)this.itemId; }
            }
		}
        
        protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
        {
            TryImportObjectList<GiftData>(dict, "gift_list", ref this.giftList);
            base.ExecuteImportDictionary(dict);
        }

        protected override void ExecuteClear()
        {
            this.giftList.Clear();
            base.ExecuteClear();
        }
	}
}
