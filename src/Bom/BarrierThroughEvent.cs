/*
 * Turns one soft block into a block that drops a barrier item and drives the barrier pass-through
 * effect on blocks. An initialization task is retried every frame, before the pause check, until
 * the player is active, the map exists and block placement has finished. Offline, it converts a
 * block at once, starts the effect on every block holding a barrier item, and destroys itself. In
 * a network battle it converts nothing itself. Instead it keeps an update task running that each
 * frame ends the effect on blocks without a barrier item, and starts it on those whose item
 * belongs to this player or to no player. The static Execute exposes the conversion step directly.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LORBERIA;

namespace Bom
{

/// <summary>
/// バリア配置を行うためのクラス
/// </summary>
public class BarrierThroughEvent : UnitEvent
{
	// 処理の列挙
	private enum TASK_TYPE
	{
		/// <summary>
		/// The values are task slots. INITIALIZE is run on its own in OnEventUpdate, and the loop
		/// there runs slots 1 to MAX_NUM-1, which here is UPDATE only.
		/// </summary>
		INITIALIZE,
		UPDATE,

		MAX_NUM,
	};

	public BarrierThroughEvent() : base(){}

	// 静的関数呼び出し処理
	public static void Execute( int playerNo, MapCell.Position cellPos )
	{
		ExecuteBarrierThrough( playerNo, cellPos );
	}

	/// <summary>
	/// イベント開始した際に実行される処理
	/// </summary>
	protected override void OnEventStart()
	{
		base.OnEventStart();

		// 初期化タスクの生成
		m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, Task_Initialize );
	}

	/// <summary>
	/// 毎フレーム更新される処理
	/// </summary>
	protected override void OnEventUpdate()
	{
		// 初期化のタスクに伴う処理の抑制
		if( ! m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) )
		{
			// Task_Initialize returns false until its preconditions hold, so this branch keeps
			// returning early until initialization succeeds.
			m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE );
			return;	// 初期化タスクが消えるまで停止
		}

		// 一時停止していたら処理を行わない
		if( IsPause() ){ return; }

		// タスクを実行
		for( int i = (int)TASK_TYPE.MAX_NUM, j = 1; j < i; ++j )
		{
			// Starting j at 1 skips INITIALIZE; with MAX_NUM equal to 2, only UPDATE runs.
			m_taskManager.Execute( j );
		}
	}

	/// <summary>
	/// 実行する際に行う初期化処理
	/// </summary>
	private bool Task_Initialize( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
	{
		// 初期化失敗時の処理
		CommonWork common = BomGameEngine.GetCommonWork();
		if( common == null || common.Player == null || ! common.Player.gameObject.activeSelf || common.Map == null || ! IsUtility.IsBlockPopEventFinished() )
		{
			// Returning false leaves the task queued, so the check is retried next frame.
			return false;
		}

		// プレイヤーの取得
		Player player = common.Player;

		// 通信対戦中かのフラグを取得
		NetBattleManager netBattle = BomGameEngine.GetInstance().GetNetBattleManager();
		bool isNetBattle = (netBattle != null && netBattle.IsNetworkBattle() == true);

		// 通信中であれば、プレイヤーの状態を更新しながら、座標変更
		if( isNetBattle )
		{
			// Online, no block is converted here; Task_Update takes over for the rest of the
			// event's life.
			m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_Update );
		}
		else
		{
			// 通信対戦でなければ、処理を行って終了
			ExecuteBarrierThrough( player.GetPlayerNo(), player.GetCellPosition() );

			// アイテムを探索し、バリア状態のブロックの再生効果状態を見直す
			IList<GameUnit> blkList = common.UnitContainer.GetTypeListFilter<SoftBlock>( BomType.UNIT_TYPE.BLOCK );
			// This includes the block just converted, plus any block that already held a barrier
			// item.
			foreach( SoftBlock val in blkList )
			{
				if( val.GetDropItem() != BomType.ITEM_TYPE.BARRIER ){ continue; }

				// 貫通のエフェクトを再生
				val.StartBarrierThroughEffect();
			}

			// 不要になったので破棄
			DestroyUnitGameObject();
		}

		return true;
	}

	/// <summary>
	/// バリアブロックの貫通効果処理を更新する処理
	/// </summary>
	private bool Task_Update( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
	{
		// プレイヤーの取得
		CommonWork common = BomGameEngine.GetCommonWork();
		// Frames where the player is inactive or the game has not started are skipped; every path
		// returns false, so the task is never finished.
		if( common.Player == null || ! common.Player.gameObject.activeSelf || ! common.PlayData.isGameStart ){ return false; }
		int playerNo = common.Player.GetPlayerNo();

		// バリアブロックを取得
		IList<GameUnit> blkList = common.UnitContainer.GetTypeListFilter<SoftBlock>( BomType.UNIT_TYPE.BLOCK );
		foreach( SoftBlock val in blkList )
		{
			// 貫通効果があるアイテムを調べる
			if( val.GetDropItem() != BomType.ITEM_TYPE.BARRIER )
			{
				if( val.IsBarrierThrowEffect() )
				{
					// A block whose item is no longer a barrier has its effect ended.
					val.EndBarrierThroughEffect();
				}
				continue;
			}

			// アイテムネット情報を取得
			Item.NetInfo netItem = val.GetDropItemNetInfo();
			if( netItem.itemInfo == null ){ continue; }

			// 無効もしくは、番号一致で貫通効果を設定
			int player = netItem.itemInfo.Value;
			// Example: an owner value of -1 shows the effect for every player, while a value of 2
			// shows it only where the local player number is 2.
			if( player < 0 || playerNo == player )
			{
				val.StartBarrierThroughEffect();
				val.EndThroughGlassEffect();
			}
		}

		return false;
	}

	/// <summary>
	/// バリア貫通アイテムを生成するための実処理
	/// </summary>
	private static void ExecuteBarrierThrough( int playerNo, MapCell.Position cellPos )
	{
		CommonWork common = BomGameEngine.GetCommonWork();

		// 通信中であれば、通信処理を行う
		NetBattleManager netBattle = BomGameEngine.GetInstance().GetNetBattleManager();
		bool isNetBattle = netBattle != null && netBattle.IsNetworkBattle() == true;

		// 探索に応じてバリア化を行う
		// バリア化の優先順位は、アイテム無・アイテム持ち・ランダムよりの順番で行う
		IList<GameUnit> blkList = common.UnitContainer.GetTypeListFilter<SoftBlock>( BomType.UNIT_TYPE.BLOCK );
		// Despite the name, this list holds blocks with no drop item; popItemBlkList holds blocks
		// that already carry one.
		List<SoftBlock> ItemBlkList = new List<SoftBlock>();
		List<SoftBlock> popItemBlkList = new List<SoftBlock>();
		foreach( SoftBlock val in blkList )
		{
			if( val.GetDropItem() == BomType.ITEM_TYPE.NONE )
			{
				// アイテムがない場合
				ItemBlkList.Add( val );
			}
			else
			{
				popItemBlkList.Add( val );
			}
		}

		SoftBlock setBarrierItemBlk = null;
		// Priority: the nearest block without an item, then the nearest block with an item, then a
		// random block.
		if( 0 < ItemBlkList.Count )
		{
			// アイテム無のブロックから近いブロックを検索
			setBarrierItemBlk = GetUtility.GetNearBlock( cellPos, ItemBlkList, false );
		}
		else if( 0 < popItemBlkList.Count )
		{
			// アイテム持ちのブロックから近いブロックを検索
			setBarrierItemBlk = GetUtility.GetNearBlock( cellPos, popItemBlkList, false );
		}
		else if( blkList != null && 0 < blkList.Count )
		{
			// それでもブロックがあれば、ランダムに１つバリアブロック化
			int num = UnityEngine.Random.Range( 0, blkList.Count );
			setBarrierItemBlk = blkList[num] as SoftBlock;
		}

		if( setBarrierItemBlk != null )
		{
			// バリアアイテムのセッティング
			setBarrierItemBlk.ResetItemList( BomType.ITEM_TYPE.BARRIER );

			// 通信中なら通信用のメッセージを送信
			if( isNetBattle )
			{
				MapCell.Position pos = setBarrierItemBlk.GetCellPosition();
				// Sends the acting player number and the converted block's cell.
				netBattle.SendSpecialBarrierItemCreate( playerNo, pos );
			}
		}
	}

// ////////////////////////////////////////////////////////////
// member data
// ////////////////////////////////////////////////////////////
	// タスク実行用管理オブジェクト
	private TaskManager m_taskManager = new TaskManager( 10, 50, 1000 );
}
}
