/*
 * Collects the statistics of one battle as it runs and turns them into a server payload. Gameplay
 * code raises counters through the Count methods and records status, time, player number and
 * player types through the Set methods; Clear resets everything before reuse.
 * ExportComBattleResult then copies play time, block and bomb counts and the per-enemy and
 * per-item tallies into string-keyed dictionaries.
 */
using System.Collections.Generic;
using UnityEngine;

using LORBERIA;
using Bom;

using Garvetra.Bom.Net.Battle;

namespace Bom
{
public class BattleResultData
{
    // 終了ステータス
    public BomType.END_STATUS     endStatus;
    // 経過時間（フレーム数）
    public int          playTime;
    // ブロック消去数
    public int          softBlockEraseCount;
    // ボム設置数  
    public int          bombSetCount;
    // 敵出現数   
    public int          enemyNum;
    // 敵討伐数    
    public int          enemyKillNum;
    // 敵種別ごとの討伐数
    public Dictionary<string, int> enemyKillDetails = new Dictionary<string, int>();

    // 通信対戦の戦闘結果（現状、描画では使ってない）
    public List<BattleResult> netBattleResult;
    // 現在のプレイヤーナンバー
    public int myPlayerNo;

    // 通信戦: (ブロック消去回数, 行動回数, 最大コンボ数, チコク回数, 最後まで生き残ってたとき1) （client_resultから取得）
    // CPU戦: (撃破したCPU数, 行動回数, ブロック消去回数, アイテム使用回数1, アイテム使用回数2, ...) （server_pvCpuResultを分解するなどした後で取得）
    // これに分かりやすいラベルを付けるために作成。ここに追加してくれれば綺麗に整形する（計算が必要な場合は別途実装すること）
    public Dictionary<int, int> itemDetails = new Dictionary<int, int>();

    /// <summary>
    /// Maps player number to player type; SetPlayerType overwrites an existing entry, so each
    /// player number holds one type.
    /// </summary>
    public Dictionary<int, int> playerTypes = new Dictionary<int, int>(4);

    public BattleResultData()
    {
    }

    // データクリア
	public void Clear()
	{
        endStatus = BomType.END_STATUS.NON;
        playTime = 0;
        softBlockEraseCount = 0;
        bombSetCount = 0;
        enemyNum = 0;
        enemyKillNum = 0;
        // The two tally dictionaries are replaced with new instances, while playerTypes is emptied
        // in place. A reference taken earlier to an old tally dictionary therefore keeps its old
        // counts, but a reference to playerTypes sees it empty.
        enemyKillDetails = new Dictionary<string, int>();
        itemDetails = new Dictionary<int, int>();
        netBattleResult = null;
        myPlayerNo = 0;
		playerTypes.Clear (); 
	}

    // 通信対戦の場合、戦闘結果をセットする
    public void SetNetBattleData(List<BattleResult> netBattleData)
    {
        this.netBattleResult = netBattleData;
    }
    // プレイヤー番号を設定する
    public void SetMyPlayerNo(int playerNo)
    {
        this.myPlayerNo = playerNo;
    }

    // プレイヤータイプを設定する
    public void SetPlayerType(int playerNo, int playerType)
    {
        if (!playerTypes.ContainsKey( playerNo))
        {
            playerTypes.Add (playerNo, playerType) ;
        }
        else
        {
            playerTypes[playerNo] = playerType; 
        }
    }

    // 終了ステータスをセットする
    public void SetEndStatus(BomType.END_STATUS status)
    {
        endStatus = status;
    }

    // プレイ時間（フレーム数）をセットする
    public void SetPlayTime(int time)
    {
        playTime = time;
    }

    // ブロック消去数を加算する（※ 複数一気に消えた時に使いたくなると思うので n 指定可とする）
    public void CountSoftBlockErase(int n = 1)
    {
        softBlockEraseCount += n;
    }

    // ボム設置数を加算する（※ 複数一気に置いた時に使いたくなると思うので n 指定可とする）
    public void CountBombSet(int n = 1)
    {
        bombSetCount += n;
    }

    /*
    * @brief   敵を倒した数を加算する（※ 複数一気に倒した時に使いたくなると思うので n 指定可とする）
    * @param   enemyType   倒した敵の種類
    * @param   n           倒した敵の数
    */
    public void CountEnemyKill(BomType.ENEMY_TYPE enemyType, int n = 1)
    {
        // Tallies use the enum name as key. For example, CountEnemyKill(t) followed by
        // CountEnemyKill(t, 3) leaves enemyKillDetails[t.ToString()] at 4 and adds 4 to
        // enemyKillNum.
        string typeName = enemyType.ToString();
        if (enemyKillDetails.ContainsKey(typeName))
        {
            enemyKillDetails[typeName] += n;
        }
        else
        {
            enemyKillDetails[typeName] = n;
        }
        enemyKillNum += n;
    }

    /*
     * @brief   アイテムの使用数を加算する (※ 複数一気に置いた時に使いたくなると思うので n 指定可とする）
     * @param   itemType    使用したアイテム
     * @param   n           使用した数
     */
    public void CountItem(BomType.ITEM_TYPE itemType, int n = 1)
    {
        // Items are keyed by the enum's integer value and, unlike enemy kills, feed no running
        // total.
        int typeId = (int)itemType;
        if (itemDetails.ContainsKey(typeId))
        {
            itemDetails[typeId] += n;
        }
        else
        {
            itemDetails[typeId] = n;
        }
    }

    // 特定アイテムの使用数を取得する
    public int GetItemCount(BomType.ITEM_TYPE itemType)
    {
        // An item that was never counted reads as 0 instead of throwing.
        int typeId = (int)itemType;
        if (itemDetails.ContainsKey(typeId))
        {
            return itemDetails[typeId];
        }

        return 0;
    }

    /*
     * @brief   終了ステータスを出力する
     * @return  終了ステータス
     */
    public int ExportEndStatus()
    {
        return (int)endStatus;
    }

    /*
     * @brief   COM戦の戦闘結果を出力する（サーバへ送る用）
     * @return  COM戦の戦闘結果
     */
    public Dictionary<string, object> ExportComBattleResult()
    {
        var resurt = new Dictionary<string, object>();

        resurt.Clear();
        // Only these three fields and the two tallies below are exported; endStatus, enemyNum,
        // enemyKillNum, netBattleResult, myPlayerNo and playerTypes are left out.
        resurt["play_time"] = playTime;
        resurt["softblock_erase_count"] = softBlockEraseCount;
        resurt["bomb_set_count"] = bombSetCount;

        {
            var map = new Dictionary<string, object>();

            foreach( var pair in enemyKillDetails ) {
                map[ pair.Key.ToString() ] = pair.Value;
            }

            resurt["enemy_kill_details"] = map;
        }

        {
            var map = new Dictionary<string, object>();

            foreach( var pair in itemDetails ) {
                // Integer keys are turned back into ITEM_TYPE names, so the payload carries names,
                // not numbers; a value with no matching enum member becomes its digits through
                // ToString.
                var item= (BomType.ITEM_TYPE)pair.Key;
                var itemName = item.ToString();

                map[ itemName ] = pair.Value;
            }

            resurt["item_details"] = map;
        }

        return resurt;
    }
}
}
