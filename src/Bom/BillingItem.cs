/*
 * Describes purchasable billing products. BillingItem holds one product with its store product id,
 * display text, separate paid and free point counts and an asset id, and BillingItemList holds the
 * items read from billing_item_list. Both follow the base import and clear pattern, handling their
 * own fields before calling ServerDataBase.
 */
namespace Bom
{
    using System.Collections.Generic;
    using System;
    using UnityEngine;

    [Serializable]
    public class BillingItem :
        ServerDataBase
    {
        public int            billingItemId;            // 課金アイテムID
        /// <summary>
        /// productId is a string read from product_id and is kept separate from the integer
        /// billingItemId; ExecuteClear sets it back to empty.
        /// </summary>
        public string         productId            = string.Empty;                                 // プロダクトコード
        public string         name                 = string.Empty;                                 // アイテム名
        public string         description          = string.Empty;                                 // アイテム説明文
        public int            vmPaidPoint;
        public int            vmFreePoint;
        public int            assetId;

        protected override void ExecuteImportDictionary( Dictionary<string, object> dict )
        {
            TryImportInt		(dict , "billing_item_id"      , ref billingItemId);
            TryImportString	(dict , "product_id"           , ref productId);
            TryImportString	(dict , "name"                 , ref name);
            TryImportString	(dict , "description"          , ref description);
            // Paid and free points come from separate keys and are stored apart, never summed
            // here.
            TryImportInt		(dict , "vm_paid_point"        , ref vmPaidPoint);
            TryImportInt		(dict , "vm_free_point"        , ref vmFreePoint);
            TryImportInt		(dict , "asset_id"             , ref assetId);

            base.ExecuteImportDictionary (dict);
        }

        protected override void ExecuteClear()
        {
            billingItemId         = 0;
            productId             = string.Empty;
            name                  = string.Empty;
            description           = string.Empty;
            vmPaidPoint           = 0;
            vmFreePoint           = 0;
            assetId               = 0;

            base.ExecuteClear();
        }
    }

    [Serializable]
    public class BillingItemList :
        ServerDataBase
    {
        public List<BillingItem> billingItemList = new List<BillingItem>();

        protected override void ExecuteImportDictionary( Dictionary<string, object> dict )
        {
            this.TryImportObjectList<BillingItem>(dict, "billing_item_list", ref billingItemList);

            base.ExecuteImportDictionary (dict);
        }

        protected override void ExecuteClear()
        {
            // Clear empties the list in place, keeping the same List instance.
            billingItemList.Clear();

            base.ExecuteClear();
        }
    }
}
