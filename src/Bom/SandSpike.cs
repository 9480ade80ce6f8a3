/*
 * Timed spike trap that occupies one map cell and stuns through its StunCollision children.
 * Task_Initialize snaps it to its cell centre, registers it in the cell and disables the
 * collisions. After that, the STATE queue cycles through Task_Wait, Task_Warning and Task_Attack,
 * each adding the next task and returning true when its time is up. Each phase compares its own
 * fExecSec with coolTime, warningTime or attackTime, so one cycle lasts roughly their sum, and
 * collisions are enabled only during the attack phase. On HARD or higher difficulty the cool time
 * is one second shorter, but never below one second.
 */
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// 砂の針
	/// </summary>
	public class SandSpike : Gimmick {
		/// <summary>
		/// 砂の針のパラメータ
		/// </summary>
		[System.Serializable]
		private class SandSpaikeParam {
			/// <summary>
			/// Seconds spent in Task_Wait before the warning; 3.0 becomes 2.0 on HARD or higher.
			/// </summary>
			public float coolTime		= 3.0f;		///< 待機時間
			public float warningTime	= 1.0f;		///< 警告時間
			public float attackTime	= 1.0f;			///< 攻撃時間
		};

		/// <summary>
		/// タスク識別子
		/// </summary>
		private enum TASK_TYPE {
			INITIALIZE	= 0,			///< 初期化
			STATE,						///< 状態
			MAX_NUM,
		};

		private Animator	m_animCtrl = null;			///< アニメーションコントローラー
		/// <summary>
		/// Filled lazily by the first SetDamageEnable call.
		/// </summary>
		private StunCollision[] m_damageList = null;	///< スタン用コリジョンリスト

		[SerializeField]
		private SandSpaikeParam m_sandSpaikeParam = new SandSpaikeParam();	///< 砂の針のパラメータ
		private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager( 10, 50, 1000 );

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SandSpike() {
			return;
		}

		/// <summary>
		///  デリゲート設定(起動)
		/// </summary>
		protected override void Awake() {
			base.Awake();

			// 初期化タスク
			m_taskManager.Add(
				(int)TASK_TYPE.INITIALIZE,
				new LORBERIA.TaskManager.Task( Task_Initialize )
			);
		}

		/// <summary>
		/// とりあえずオーバーライドしとく
		/// </summary>
		protected override void Update() {
			// Initialization blocks the state cycle until it succeeds; while paused, the state
			// tasks are skipped for that frame.
			lock ( this ) {
				base.Update();

				// 初期化タスク実行中
				if ( !m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) ) {
					m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE );
					return;
				}

				// 停止中は処理しない
				if ( IsPause() ) {
					return;
				}

				// 処理
				for ( int i = (int)TASK_TYPE.STATE, iMax = (int)TASK_TYPE.MAX_NUM; i < iMax; ++i ) {
					m_taskManager.Execute( i );
				}

				return;
			}
		}

		/// <summary>
		/// ダメージ判定の有効設定
		/// </summary>
		/// <param name="enable">true:有効 / false:無効</param>
		protected void SetDamageEnable( bool enable ) {
			// まだダメージ判定を取得していない
			if ( m_damageList == null ) {
				// Collected once from the collision object's children and reused on later calls.
				m_damageList = GetUnitCollisionObject().GetComponentsInChildren<StunCollision>();
			}

			// ダメージ判定が存在していない
			if ( m_damageList == null ) {
				return;
			}

			// ダメージ判定を設定
			foreach ( var damage in m_damageList ) {
				damage.SetCollisionEnable( enable );
			}
		}

		/// <summary>
		/// 初期化タスク
		/// </summary>
		/// <param name="tThis">タスクID</param>
		/// <param name="nExecNum">タスク実行回数</param>
		/// <param name="fExecSec">タスク総実行時間</param>
		/// <param name="tParam">任意引数</param>
		/// <returns>true:終了 / false:継続</returns>
		private bool Task_Initialize( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			if ( IsInitialized() ) {
				return true;
			}

			//
			// 必要なコンポーネントの取得
			//
			var rCommon	= BomGameEngine.GetCommonWork();
			if ( rCommon == null || rCommon.Map == null ) {
				return false;
			}
			Map	rMap = rCommon.Map;

			//
			// 配置情報を元にマス目中央に配置
			//
			MapCell.Position cellPos = GetCellPosition();
			SetCorePosition( rMap.GetCellCenterWorldPos(cellPos) );

			//
			// セル位置に通行情報をセットする
			//
			MapCell	cell = rMap.GetCell(cellPos);
			cell.AddUnit( this );

			//
			// 後から取得
			//
			GameObject graphicsForward2D = GetUnitGraphics2DObject();
			// The animator may be null; every Play call below checks for that.
			m_animCtrl = graphicsForward2D.GetComponent<Animator>();

			// ダメージ判定無効
			SetDamageEnable( false );

			//
			// 難易度が高ければクールタイムを変更する
			//
			BomGameEngine	rThis = BomGameEngine.GetInstance();
			GameLevelFlow	rFlow = rThis.GetGameLevelFlow();
			BattleParameter	rBattlePram = rFlow.GetNowLevelParameter<BattleParameter>();
			var rBattleStageData = rBattlePram.stageData;

			// 難易度が「難しい／かなり難しい」ならばクールタイムの待機時間 -1.0秒 にする
			if ( ComBattleStageDetailData.DIFFICULTY.HARD <= rBattleStageData.difficulty ) {
				// Example: 3.0 becomes 2.0; a cool time of 1.5 would drop to 0.5 and be raised
				// back to 1.0.
				m_sandSpaikeParam.coolTime -= 1.0f;

				// 1.0秒未満の場合は1.0秒に
				if ( m_sandSpaikeParam.coolTime < 1.0f ) {
					m_sandSpaikeParam.coolTime = 1.0f;
				}
			}

			// Clearing all queues also empties INITIALIZE, which is what lets Update move on to
			// the STATE queue.
			m_taskManager.RemoveAll();
			m_taskManager.Add(
				(int)TASK_TYPE.STATE,
				new LORBERIA.TaskManager.Task( Task_Wait )
			);

			InitializeFinished();
			return	true;
		}

		/// <summary>
		/// 待機タスク
		/// </summary>
		/// <param name="tThis">タスクID</param>
		/// <param name="nExecNum">タスク実行回数</param>
		/// <param name="fExecSec">タスク総実行時間</param>
		/// <param name="tParam">任意引数</param>
		/// <returns>true:終了 / false:継続</returns>
		private bool Task_Wait( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			//
			// クールタイム経過してないならば処理しない
			//
			if ( fExecSec < m_sandSpaikeParam.coolTime ) {
				// fExecSec is the running time of this task, and a new wait task is added each
				// cycle, so the wait counts from its own start.
				return false;
			}

			// 警告タスクを追加
			m_taskManager.Add(
				(int)TASK_TYPE.STATE,
				new LORBERIA.TaskManager.Task( Task_Warning )
			);

			// Ends the wait task after queuing the warning in the same STATE queue.
			return	true;
		}

		/// <summary>
		/// 警告タスク
		/// </summary>
		/// <param name="tThis">タスクID</param>
		/// <param name="nExecNum">タスク実行回数</param>
		/// <param name="fExecSec">タスク総実行時間</param>
		/// <param name="tParam">任意引数</param>
		/// <returns>true:終了 / false:継続</returns>
		private bool Task_Warning( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			// 初回のみ
			if ( nExecNum == 1 ) {
				// アニメーション変更
				if ( m_animCtrl != null ) {
					m_animCtrl.Play("Warning");
				}

				// The first run only switches the animation; timing is checked from the second run
				// on, so the warning lasts at least two runs.
				return false;
			}

			//
			// 警告時間経過してないならば処理しない
			//
			if ( fExecSec < m_sandSpaikeParam.warningTime ) {
				return false;
			}

			// 攻撃タスクを追加
			m_taskManager.Add(
				(int)TASK_TYPE.STATE,
				new LORBERIA.TaskManager.Task( Task_Attack )
			);

			return	true;
		}

		/// <summary>
		/// 攻撃タスク
		/// </summary>
		/// <param name="tThis">タスクID</param>
		/// <param name="nExecNum">タスク実行回数</param>
		/// <param name="fExecSec">タスク総実行時間</param>
		/// <param name="tParam">任意引数</param>
		/// <returns>true:終了 / false:継続</returns>
		private bool Task_Attack( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			//
			// 初回のみ
			//
			if ( nExecNum == 1 ) {
				// アニメーション変更
				if ( m_animCtrl != null ) {
					m_animCtrl.Play("Attack");
				}

				// ダメージ判定開始
				SetDamageEnable( true );

				// トゲトゲはえてくる音再生
				var rSoundEngine	= BomGameEngine.GetInstance().GetSoundEngine();
				rSoundEngine.Play( USnd.USndDefine.LabelString.SE_TRAP_TOGE, 0.0f );

				// Collisions stay enabled from here until attackTime has passed.
				return false;
			}

			//
			// 攻撃時間が経過してないならば処理しない
			//
			if ( fExecSec < m_sandSpaikeParam.attackTime ) {
				return false;
			}

			// ダメージ判定を無効
			SetDamageEnable( false );

			// アニメーション変更
			if ( m_animCtrl != null ) {
				// Collisions are already off when the finish animation plays and the cycle returns
				// to Task_Wait.
				m_animCtrl.Play("Finish");
			}

			// 待機タスクを追加
			m_taskManager.Add(
				(int)TASK_TYPE.STATE,
				new LORBERIA.TaskManager.Task( Task_Wait )
			);

			// true ends this task; the Task_Wait just added restarts the cycle.
			return	true;
		}
	};
};
