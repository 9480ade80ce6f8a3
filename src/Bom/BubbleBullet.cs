/*
 * Moves a bubble shot across the map one frame at a time and, when it reaches a bomb or an
 * unshielded player, traps that target and plays out its removal. Update first drains the
 * INITIALIZE category. Task_Initialize then registers Task_Move under SYSTEM and Task_Collision
 * under COLLISION, and from then on both run every unpaused frame, movement first. A hit replaces
 * the SYSTEM category with a timed chain of wait, fade and destroy tasks, so the bullet stops
 * moving while the chain plays. ResetGameUnit clears every category, so a reused unit restarts
 * only through InitGameUnit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LORBERIA;

namespace Bom
{
	/// <summary>
	/// 弾
	/// </summary>
	public class BubbleBullet : Bullet
	{

		/// <summary>
		/// 初期化処理の状態
		/// </summary>
		private enum TASK_TYPE
		{
			INITIALIZE = 0,
			SYSTEM,
			COLLISION,

			MAX_NUM
		}

		
		/// <summary>
		/// 演出データ
		/// </summary>
		private class ResourceData
		{
			public GameObject prefabBurstEffect;	//	バーストエフェクトのプレハブ
		}
		/// <summary>
		/// Holds all of this bullet's behaviour, grouped by TASK_TYPE category; every task method
		/// below uses its callback signature.
		/// </summary>
		private TaskManager m_taskManager = new TaskManager(10,50,1000);		//	動作タスク登録用
		
		/// <summary>
		/// 初期化
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			m_bulletType = BomType.BULLET_TYPE.BUBBLE;
		}
		
		/// <summary>
		/// 更新
		/// </summary>
		protected override void Update()
		{
			base.Update();
			
			// While any initialization task is still queued, nothing else runs, not even the pause
			// check; SYSTEM and COLLISION start only once INITIALIZE is empty.
			if(!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)) {
				m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
				return;
			}

			if(IsPause()) {
				return;
			}

			// Runs SYSTEM before COLLISION, so each frame's collision check sees the position
			// Task_Move has just set.
			for(int tNo = (int)TASK_TYPE.SYSTEM; tNo < (int)TASK_TYPE.MAX_NUM; ++tNo) {
				m_taskManager.Execute(tNo);
			}
		}
		
		/// <summary>
		/// ゲーム動作の初期化処理
		/// 内部のメンバを次回のゲーム動作用に初期化する
		/// </summary>
		public override void InitGameUnit() {
			lock(this) {
				base.InitGameUnit();

				// Queues at most one initialization task, so repeated calls before it runs don't
				// add duplicates.
				if(m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)) {
					m_taskManager.Add((int)TASK_TYPE.INITIALIZE, new TaskManager.Task(Task_Initialize));
				}
			}
		}
		
		/// <summary>
		/// 全ての遷移時のメモリを解放する事
		/// マップを使い回すのでその時のために全部リセットする
		/// </summary>
		public override void ResetGameUnit() {
			lock(this) {
				base.ResetGameUnit();

				// Drops movement, collision and any pending hit chain; InitGameUnit must run again
				// to restart the bullet.
				m_taskManager.RemoveAll();

				SetGraphicsEnable (true);
			}
		}
		

		/// <summary>
		/// 待機
		/// </summary>
		private bool Task_Wait(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam){
			
			// tParam is the wait in seconds, boxed as a float; with none the wait is 0 and the
			// task finishes on its first run. For 0.5 it returns false until the first run where
			// fExecSec reaches 0.5.
			float w = 0.0f;
			if(tParam != null) {
				w = (float)tParam;
			}
			
			if(fExecSec < w) {
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// 初期化処理
		/// </summary>
		private bool Task_Initialize(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam){
			// Already initialized: ends without registering the move and collision tasks a second
			// time.
			if(IsInitialized()) {
				return	true;
			}
			
			CommonWork	common = BomGameEngine.GetCommonWork();
			// Returning false retries on the next frame until the shared work and its map exist.
			if(common == null || common.Map == null) {
				return	false;
			}
			
			m_taskManager.Add((int)TASK_TYPE.SYSTEM,	new TaskManager.Task(Task_Move));
			m_taskManager.Add((int)TASK_TYPE.COLLISION,	new TaskManager.Task(Task_Collision));

			InitializeFinished();

			return	true;
		}

		/// <summary>
		/// 移動
		/// </summary>
		private bool Task_Move(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			float	delta = 0.0f;
			// The task's local data holds the fExecSec of its previous run, so delta is the time
			// since that run; the first run only records the time and moves nothing.
			object local = m_taskManager.GetLocalData(tThis);
			if(local != null) {
				delta = fExecSec - (float)local;
				m_taskManager.SetLocalData(tThis, fExecSec);
			} else {
				m_taskManager.SetLocalData(tThis, fExecSec);
				return false;
			}

			Bullet.Param parameter = GetParam();
			if(parameter.dir == Vector3.zero) {
				//	待機のままなので移動しない
				return false;
			}

			//	マップがない時は動作を起動しない
			CommonWork	common = BomGameEngine.GetCommonWork();
			Map	map = common.Map;

			//	移動量計算の作成
			float	cellsize_x, par, trans;
			Map.BaseInfo mapBaseInfo = map.GetMapBaseInfo();
			cellsize_x	= mapBaseInfo.cellSize.x;
			// speed is the time to cross one cell, so par is the share of a cell covered in delta,
			// capped at one cell per frame. Example: delta 0.02, speed 0.25 and cell width 1.0
			// give par 0.08 and a step of 0.08 along dir.
			par			= (delta / parameter.speed);
			if(1.0f < par) {
				par = 1.0f;
			}
			trans		= cellsize_x * par;
			
			//	移動
			transform.position += parameter.dir * trans;
			
			// Always false, so movement stays registered until the SYSTEM category is cleared.
			return false;
		}

		/// <summary>
		/// 衝突判定
		/// </summary>
		private bool Task_Collision(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			//	衝突判定
			CommonWork	common = BomGameEngine.GetCommonWork();
			Map	map = common.Map;
			MapCell.Position	pos = GetCellPosition();
			MapCell	cell = map.GetCell(pos);

			//	範囲外・ブロック(落下ブロック以外)
			if(cell == null || (cell.IsUnit<Block>() && !cell.IsUnit<FallBlock>())) {
				// Leaving the map, or entering a block that isn't a falling block, destroys the
				// bullet; true ends the collision task.
				DestroyUnitGameObject();
				return	true;
			}

			//	爆弾
			Bomb	bomb = null;
			// Scans every bomb unit for one on this cell that hasn't exploded; if several match,
			// the last one in the list is taken.
			IList<GameUnit>	unitlist = common.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB);
			foreach(GameUnit tUnit in unitlist) {
				Bomb	tBomb = (Bomb)tUnit;
				if(tBomb.GetCellPosition() != pos) {
					continue;
				}
				if(tBomb.IsExplosion()) {
					//	爆発済みはスルー
					continue;
				}

				bomb = tBomb;
			}
			if(bomb != null) {
				bool	block = true;
				// A kicked bomb is snapped to its cell and always caught; a resting bomb is caught
				// only when map.IsDuplicateUnit(bomb, true) returns true.
				if(bomb.IsKick()) {
					bomb.SetBombPosition(bomb.GetCellPosition(), true);	//	マス位置にスナップ
				} else {
					block = map.IsDuplicateUnit(bomb, true);	//	自身のすり抜け判定
				}
				if(block) {
					// Takes the bomb off the map and out of play, then moves the bullet onto it.
					map.RemoveElement(bomb);
					bomb.RemoveExecute();

					SetCorePosition(bomb.GetCorePosition());

					//	置き換えるように表示を生成する
					m_taskManager.RemoveCategory((int)TASK_TYPE.SYSTEM);
					m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_Wait), 0.5f);
					m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_FadeOut), bomb.gameObject);
					m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_DestroyBomb), bomb);
					m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_Wait), 0.3f);
					m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_Destroy));
					
					BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_BOMB_DSPR, 0.0f, 0);
					// True ends collision checks, so one bullet catches at most one target.
					return	true;
				}
			}

			//	プレイヤー
			Player[]	players = cell.GetUnitAll<Player>();
			foreach(var player in players) {
				// Players the cell reports are still filtered on their own cell position; dead
				// players and those with a barrier are passed over.
				if(player.GetCellPosition() != pos || player.IsDead() || player.GetStatusData().equipBarrier) {
					//	死亡済み・バリア装備中のプレイヤーは対象外
					continue;
				}

				// Only the first eligible player is killed: the bullet moves onto them, and SYSTEM
				// is replaced with a 0.5 s wait followed by the bullet's own destruction.
				player.Control(Player.CONTROL_TYPE.DEAD_FORCE, null);

				SetCorePosition(player.GetCorePosition());

				//	置き換えるように表示を生成する
				m_taskManager.RemoveCategory((int)TASK_TYPE.SYSTEM);
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_Wait), 0.5f);
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_Destroy));

				return	true;
			}

			return false;
		}
		
		/// <summary>
		/// フェードアウト
		/// </summary>
		private bool Task_FadeOut(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			// With no target object there is nothing to fade, so the task ends at once.
			if(tParam == null) {
				return	true;
			}
			
			GameObject gameObj = (GameObject)tParam;

			//	1回だけ起動
			if(nExecNum == 1) {
				// Starts a 2-second fade on the first run only; later runs keep returning false
				// while the fade effect remains on the object.
				SystemEffect.StartFadeEffect(gameObj, FadeEffect.FADE_TYPE.FADE_OUT, 2.0f);
			}

			//	待機
			if(SystemEffect.IsEffect<FadeEffect>(gameObj)) {
				return false;
			}
			
			return	true;
		}

		/// <summary>
		/// 消滅
		/// </summary>
		private bool Task_Destroy(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			DestroyUnitGameObject();
			return	true;
		}

		/// <summary>
		/// 消滅
		/// </summary>
		private bool Task_DestroyBomb(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			// tParam is the caught bomb; its object is destroyed here, after the fade task has
			// finished.
			if(tParam == null) {
				return	true;
			}
			
			Bomb	bomb = (Bomb)tParam;
			bomb.DestroyUnitGameObject();
			
			return	true;
		}
	}
}
