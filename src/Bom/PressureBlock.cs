/*
 * A crushing block that, once the map is ready, destroys what shares its cell, plays its start
 * animation and a sound, then waits for the animation to end. Update runs the INITIALIZE queue
 * even while paused; once that queue is empty, the SYSTEM queue runs only when the game is not
 * paused, taking Task_Update and then Task_Finish. Task_Finish sets m_isFinished, after which
 * Update does nothing and IsBlockDamaged returns false.
 */
using System;
using LORBERIA;
using UnityEngine;

namespace Bom
{
	// ==============================================================================
	//!	押しつぶしブロック
	/*!
	 *
	 */
	// ==============================================================================
	public class PressureBlock : Block
    {
		// ---------------------------------------------------------- variable
		private Animator			m_animCtrl;
		private bool				m_isFinished = false;
		private TaskManager			m_taskManager = new TaskManager();

		// ---------------------------------------------------------- function

		//======================================================================
		// public

		public PressureBlock() : base()
		{
		}
		
		// オブジェクト生成
		public static PressureBlock CreateBlock(MapCell.Position pos)
		{
			ResourceManager resource = BomGameEngine.GetInstance().GetResourceManager();
			// Loads the prefab named by GetPrefabName from the GIMMICK bundle and instantiates it
			// at the given cell.
			GameObject prefab = (UnityEngine.GameObject)resource.LoadAsset(BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath(GetPrefabName()));
			GameObject go = GameUnit.InstantiateCellEmptyOwner2D(prefab, pos);
			PressureBlock block = go.GetComponent<PressureBlock>();
			// A prefab without a PressureBlock component is destroyed again, and null is returned.
			if (block == null) {
				Destroy(go);
				return null;
			}

			return block;
		}

		//! プレファブ名取得
		public static string GetPrefabName()
		{
			return "PBlock";
		}

		protected override void Awake()
		{
			// Initialized with the HARD block type.
			Initialize(BLOCK_TYPE.HARD);	//ブロック タイプ初期化
			base.Awake();
		}

		protected override void Update()
		{
			if (m_isFinished) { return; }
			base.Update();
			
			//初期化用のタスクだけは止めずに動かす
			if (m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE) == false) {
				m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
				return;
			}

			if (IsPause()) { return; }
			
			for (int typeIndex = 1, maxType_ = (int)TASK_TYPE.MAX_NUM ; typeIndex < maxType_ ; ++typeIndex) {
				m_taskManager.Execute(typeIndex);
			}
		}

		public override void InitGameUnit()
		{
			base.InitGameUnit();
			
			if (m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)) {
				m_taskManager.Add((int)TASK_TYPE.INITIALIZE,  new TaskManager.Task(Task_Initialize));
			}
		}

		public override void ResetGameUnit() 
		{ 
			base.ResetGameUnit(); 
			m_taskManager.RemoveAll();			
		}
		
		public override void SetPause(bool enable)
		{
			base.SetPause(enable);
			// Pausing freezes the crush animation at speed 0 and unpausing restores speed 1, in
			// step with Update skipping the SYSTEM tasks while paused.
			if(m_animCtrl != null)
				m_animCtrl.speed = (enable)? 0 : 1;
		}

		//! ブロック破損状態
		public bool IsBlockDamaged()
		{
			// True from creation until Task_Finish runs, that is while the crush is still in
			// progress.
			return !m_isFinished;
		}

		//======================================================================
		// private

		//! タスク識別
		enum TASK_TYPE
		{
			INITIALIZE = 0,
			SYSTEM,
			MAX_NUM,	//! 最大値
		}

		bool Task_Initialize(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			if (IsInitialized()) { return true; }
			
			// 準備が終わったか調べる
			CommonWork work = BomGameEngine.GetCommonWork();
			// No map yet: returns false and tries again on the next frame.
			if (work == null || work.Map == null) { return false; }

			// マップ参照
			Map map = work.Map;

			// オブジェ取得
			GameObject tGO = GetUnitGraphics2DObject();

			// アニメーションコントローラー取得
			if (m_animCtrl == null)
				m_animCtrl = tGO.GetComponent<Animator>();

			// 初期アニメーションを再生
			if(m_animCtrl != null)
				m_animCtrl.Play("start");

			// Z座標初期化
			MapCell.Position mapPos = map.GetCellPos(GetCorePosition());
			MapCell mapCell = map.GetCell(mapPos);
			// If no cell is found, the task returns false and is retried, and the start animation
			// is played again on that retry.
			if(mapCell == null) { return false; }
			
			//! Z座標初期化
			SetPositionZ(0.0f);

			GameUnit[] units = mapCell.GetUnitAll();

			// Crushes everything else on the same cell, skipping empty slots and this block
			// itself.
			foreach (GameUnit unit in units)
			{
				if (unit == null)
					continue;
				if (unit == this)
					continue;

				BomType.UNIT_TYPE unitType = unit.GetUnitType();
				// Unit types not listed in the switch are left untouched.
				switch (unitType)
				{
					// ブロック、アイテム、爆弾は破壊
					case BomType.UNIT_TYPE.BLOCK:
					case BomType.UNIT_TYPE.ITEM:
					case BomType.UNIT_TYPE.BOMB:
						unit.DestroyUnitGameObject();
						break;
					// ギミックの場合は一部除外
					case BomType.UNIT_TYPE.GIMMICK:
						{
							// トンネルのみ見た目だけ消すように変更
							if (unit is Tunnel || unit is Warp)
							{
								// Tunnels only hide their graphic for this cell and warps are left
								// as they are; any other gimmick is destroyed.
								if (unit is Tunnel)
								{
									Tunnel tunnel = (Tunnel)unit;
									tunnel.SetTunnelPartsGraphicEnable(mapPos, false);
								}
								break;
							}
							//それ以外は破壊
							unit.DestroyUnitGameObject();
						}
						break;
				}
			}

			var SoundEngine = BomGameEngine.GetInstance().GetSoundEngine();
			SoundEngine.Play(	USnd.USndDefine.LabelString.SE_PRESSURE,
								0.0f,
								0);

            // Task_Update goes on the SYSTEM queue, which Update runs only once this INITIALIZE
            // task has finished and while the game is not paused.
            m_taskManager.AddNext((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_Update));
			return true;
		}

		//! 終了待ち
		bool Task_Update(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// ブロックのアニメが終了するまで待つ
			if(m_animCtrl.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
			{
				// A normalizedTime of layer 0 below 1 means the current state has not yet played
				// through once.
				return false;
			}

			m_taskManager.AddNext((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_Finish));
			return true;	// 終了
		}

		//! 後処理
		bool Task_Finish(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// Setting the flag stops all further Update work and makes IsBlockDamaged return
			// false.
			m_isFinished = true;
			InitializeFinished();

			return true;
		}
	}
}
