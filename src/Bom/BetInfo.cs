/*
 * Describes one betting option from the server: a bet id, a coin stake, a multiplier and the
 * ranking range the bet applies to. The values are imported from server keys and zeroed on clear.
 */
namespace Bom
{
    using System.Collections.Generic;
    using System;
    using UnityEngine;

    [Serializable]
    public class BetInfo :
        ServerDataBase
    {
	    public int               betId;                  // 賭け金ID
	    public int               coin;                   // 賭け金
	    public float             scale;                  // ランキングから取得できるコインに対する賭け金の倍率
	    public int               rankFrom;               // 賭けることのできるランキング開始
	    public int               rankTo;                 // 賭けることのできるランキング終了

        protected override void ExecuteImportDictionary( Dictionary<string, object> dict )
        {
            TryImportInt		(dict , "bet_id"              , ref betId);
            TryImportInt		(dict , "coin"                , ref coin);
            TryImportFloat		(dict , "scale"               , ref scale);
            // The two ends of the rank range come from separate keys and are zeroed together on
            // clear, so a cleared bet covers the range 0 to 0.
            TryImportInt		(dict , "rank_from"           , ref rankFrom);
            TryImportInt		(dict , "rank_to"             , ref rankTo);

            base.ExecuteImportDictionary (dict);
        }

        protected override void ExecuteClear()
        {
            betId                 = 0;
            coin                  = 0;
            scale                 = 0;
            rankFrom              = 0;
            rankTo                = 0;

            base.ExecuteClear();
        }
    }
}
