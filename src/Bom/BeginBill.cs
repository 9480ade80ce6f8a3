/*
 * Carries the server's reply when a purchase begins: an error code, a billing amount, an age
 * category and a tag. Each is read from its server key and reset to zero or empty on clear.
 */
namespace Bom
{
    using System.Collections.Generic;
    using System;
    using UnityEngine;

    [Serializable]
    public class BeginBill :
        ServerDataBase
    {
        public int		   errorCode;
        public int		   billingAmount;
        public int		   ageCategory;
        public string	   tag = string.Empty;

        protected override void ExecuteImportDictionary( Dictionary<string, object> dict )
        {
            // errorCode is read from the key error_cd, so here the field name and the key differ.
            TryImportInt		(dict , "error_cd"            , ref errorCode);
            TryImportInt		(dict , "billing_amount"      , ref billingAmount);
            TryImportInt		(dict , "age_category"        , ref ageCategory);
            TryImportString	(dict , "tag"                 , ref tag);

            base.ExecuteImportDictionary (dict);
        }

        protected override void ExecuteClear ()
        {
            errorCode           = 0;
            billingAmount       = 0;
            ageCategory         = 0;
            tag                 = string.Empty;

            base.ExecuteClear();
        }
    }
}
