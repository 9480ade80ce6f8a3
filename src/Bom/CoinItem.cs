/*
 * Runs a coin's life cycle once the map exists and the game has started. On the SYSTEM track it
 * blinks after three quarters of m_timeLimit and destroys itself, with a network notice, when the
 * blink ends. On the GAME_CLEAR_CHECK track it waits for a clear result; if the coin is not being
 * held, it drops the lifetime tasks and flies to the player along an arc. At the end the player
 * receives the coin through ExecutePlayerGetItem. Lifecycle methods and task bodies run under
 * lock(this) on the same instance.
 */
using System;

using UnityEngine;
using LORBERIA;

namespace Bom
{
	/*-----------------------------------------------*/
	/*        コインアイテムクラス.				   */
	/*-----------------------------------------------*/
	public class CoinItem : Item
	{
		/*===============================================*/
		/*              公開変数の宣言.                  */
		/*===============================================*/
		public enum COIN_TYPE
		{
			/// <summary>
			/// Awake maps NORMAL to the COIN item type.
			/// </summary>
			NORMAL,	//通常.
			/// <summary>
			/// Awake maps BIG to the COIN_BIG item type.
			/// </summary>
			BIG,		//大きい.
		};

		/*===============================================*/
		/*              非公開変数の宣言.                */
		/*===============================================*/
		private enum TASK_TYPE
		{
			INITIALIZE,			//初期化.
			SYSTEM,				//システム.
			GAME_CLEAR_CHECK,	//ゲームクリアチェック.

			MAX_NUM
		};

		/// <summary>
		/// Target position and duration in seconds handed to Task_PositionAnimation as its tParam.
		/// </summary>
		private struct PositionAnimParam
		{
			public PositionAnimParam( Vector3 p, float t )
			{
				pos = p;
				time = t;
			}
			public Vector3	pos;
			public float		time;
		};

		[SerializeField]
		private COIN_TYPE		m_coinType = COIN_TYPE.NORMAL;

		/// <summary>
		/// Lifetime in seconds, counted from when Task_UpdateTimeLimit starts; with 15, blinking
		/// starts at 11.25 seconds and lasts the remaining 3.75.
		/// </summary>
		[SerializeField]
		private float			m_timeLimit = 15.0f;

		private LORBERIA.TaskManager	m_taskManager	= new LORBERIA.TaskManager( 10, 50, 1000 );

		/*------------------------------------------------------------------------------------------*/
		/*		初期化. 																			*/
		/*------------------------------------------------------------------------------------------*/
		protected override void Awake()
		{
			base.Awake();

			// Any coin type not listed in the switch falls back to COIN.
			BomType.ITEM_TYPE	itemType	= BomType.ITEM_TYPE.COIN;
			switch(m_coinType)
			{
			default:
				itemType	= BomType.ITEM_TYPE.COIN;
				break;

			case COIN_TYPE.NORMAL:
				itemType	= BomType.ITEM_TYPE.COIN;
				break;

			case COIN_TYPE.BIG:
				itemType	= BomType.ITEM_TYPE.COIN_BIG;
				break;
			}

			//パラメータの設定のみ.
			InitializeParam( itemType );

			// Queued in Awake; InitGameUnit re-queues it only if this category is empty, so a coin
			// never holds two initialize tasks.
			m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, new LORBERIA.TaskManager.Task(Task_Initialize), null );
		}

		/*------------------------------------------------------------------------------------------*/
		/*		更新.																				*/
		/*------------------------------------------------------------------------------------------*/
		protected override void Update()
		{
			lock( this )
			{
				base.Update();

				// 初期化.
				if( !m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) )
				{
					m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE, true );
					// No other category runs until initialization has finished.
					return;
				}

				if( IsPause() )
				{
					return;
				}

				// Runs SYSTEM and then GAME_CLEAR_CHECK each unpaused frame, so the lifetime and
				// clear checks advance side by side.
				for( int i = (int)TASK_TYPE.SYSTEM, ie = (int)TASK_TYPE.MAX_NUM; i < ie; ++i )
				{
					m_taskManager.Execute( (int)i, true );
				}
			}
		}

		/*------------------------------------------------------------------------------------------*/
		/*		ゲームユニット初期化.																*/
		/*------------------------------------------------------------------------------------------*/
		public override void InitGameUnit()
		{
			lock( this )
			{
				base.InitGameUnit();

				if( m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) )
				{
					m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, new LORBERIA.TaskManager.Task(Task_Initialize), null );
				}
			}
		}

		/*------------------------------------------------------------------------------------------*/
		/*		ゲームユニットリセット.																*/
		/*------------------------------------------------------------------------------------------*/
		public override void ResetGameUnit()
		{
			lock( this )
			{
				base.ResetGameUnit();

				// Drops every queued task, including the lifetime timer, so the coin stays idle
				// until InitGameUnit queues a fresh initialization.
				m_taskManager.RemoveAll();
				SystemEffect.EndEffectAll( gameObject );
			}
		}

		/*------------------------------------------------------------------------------------------*/
		/*		ポーズ設定.																			*/
		/*------------------------------------------------------------------------------------------*/
		public override void SetPause( bool enable )
		{
			lock( this )
			{
				base.SetPause( enable );

				// Pausing also pauses the queued tasks, not just the skipped Update loop.
				m_taskManager.PauseAll( enable );
			}
		}

		/*===============================================*/
		/*              タスク.           */
		/*===============================================*/
		/** 初期化. */
		private bool Task_Initialize( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			CommonWork work	= BomGameEngine.GetCommonWork();
			// Returning false keeps initialization pending each frame until the map exists and the
			// game has started.
			if( work == null || work.Map == null || !work.PlayData.isGameStart )
			{
				return false;
			}

			//制限時間.
			if( m_taskManager.IsEmpty( (int)TASK_TYPE.SYSTEM ) )
			{
				// The emptiness checks stop a re-initialization after InitGameUnit from stacking a
				// second timer or clear check.
				m_taskManager.Add( (int)TASK_TYPE.SYSTEM, new LORBERIA.TaskManager.Task(Task_UpdateTimeLimit), null );
			}

			//ゲームクリアチェック.
			if( m_taskManager.IsEmpty( (int)TASK_TYPE.GAME_CLEAR_CHECK ) )
			{
				m_taskManager.Add( (int)TASK_TYPE.GAME_CLEAR_CHECK, new LORBERIA.TaskManager.Task(Task_CheckGameClear), null );
			}

			// Ends any effect left over from before, such as a blink from an earlier run.
			SystemEffect.EndEffectAll( gameObject );

			//完了通知.
			InitializeFinished();
			return	true;
		}

		/** 制限時間. */
		private bool Task_UpdateTimeLimit( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			lock( this )
			{
				// Local data is null before blinking starts and true afterwards; fExecSec is the
				// time this task has been running.
				System.Object	blinking	= m_taskManager.GetLocalData( tThis );
				// Because blinking was read before being set, the frame that starts the blink
				// still returns false below, and the blink-end check begins on the next frame.
				if( blinking == null && m_timeLimit*3.0f / 4.0f <= fExecSec )
				{
					SystemEffect.StartBlinkEffect( gameObject, m_timeLimit-fExecSec, 0.08f );
					m_taskManager.SetLocalData( tThis, (System.Object)(bool)true );
				}

				if( blinking == null )
				{
					//点滅開始時間になっていない場合.
					return	false;
				}

				if( SystemEffect.IsEffect<BlinkEffect>( gameObject ) )
				{
					//まだ点滅中です.
					return	false;
				}

				/*-----------------------------------------*/
				{
					// Task_Destroy is appended to SYSTEM behind this task, which finishes by
					// returning true.
					m_taskManager.Add( (int)TASK_TYPE.SYSTEM, new LORBERIA.TaskManager.Task(Task_Destroy), null );
				}

				return	true;
			}
		}

		/** 削除. */
		private bool Task_Destroy( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			lock( this )
			{
				//ネットワーク削除通知.
				SendNetDestroy();

				//ゲームユニット削除.
				DestroyUnitGameObject();

				return	true;
			}
		}

		/** ゲームクリアチェック. */
		private bool Task_CheckGameClear( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			lock( this )
			{
				CommonWork	work	= BomGameEngine.GetCommonWork();
				// Retries while the player is missing or its object is inactive.
				if( work == null ||
					work.Player == null || !work.Player.gameObject.activeSelf )
				{
					return	false;
				}

				BattleResultData battleResult	= work.PlayData.battleResult;
				if( battleResult.endStatus != BomType.END_STATUS.CLEAR )
				{
					//ゲームクリア条件を満たしていないとき.
					return	false;
				}

				//ゲームクリア演出中は処理をしない.
				if( work.ClearCheckEvent != null && work.ClearCheckEvent.GetRuleType() == BomType.RULE_TYPE.BONUS )
				{
					return	false;
				}

				// While the coin is held, the clear check repeats each frame and does not throw.
				if( IsThrow() )
				{
					//持たれている場合は存在チェックに戻る.
					return	false;
				}

				//ゲームクリアタスクへ移行.
				{
					//存在チェックタスクを抹消.
					m_taskManager.RemoveCategory( (int)TASK_TYPE.SYSTEM );
					//点滅解除.
					SystemEffect.EndEffect( gameObject, typeof(BlinkEffect) );

					//少し遅延させて投擲.
					float	waitTime	= UnityEngine.Random.Range( 0.2f, 1.0f );
					// The random 0.2 to 1.0 seconds reach Task_PlayerThrow as tParam, where they
					// set the flight duration.
					m_taskManager.Add( (int)TASK_TYPE.SYSTEM, new LORBERIA.TaskManager.Task(Task_PlayerThrow), waitTime );
				}
				return true;
			}
		}

		/// <summary>
		/// Eases the coin from its position at first run to param.pos over param.time seconds,
		/// using the sine of the progress times Math2D.R_PI_H. It then hands the item to the player
		/// and destroys the coin. A null tParam ends the task at once.
		/// </summary>
		private bool Task_PositionAnimation( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			lock( this )
			{
				if( tParam == null )
				{
					return true;
				}

				PositionAnimParam	param		= (PositionAnimParam)tParam;

				if( nExecNum == 1 )
				{
					// The start position is captured only on the first execution and read back
					// from local data on later frames.
					m_taskManager.SetLocalData( tThis, (System.Object)transform.position );
				}

				Vector3 pPos	= (Vector3)m_taskManager.GetLocalData( tThis );
				float	time	= fExecSec /param.time;
				if( 1.0f <= time )
				{
					transform.position	= param.pos;

					//プレイヤーにアイテムを引き渡す.
					Player	player		= BomGameEngine.GetCommonWork().Player;
					if( player != null )
					{
						player.SetItem( GetItemType(), GetParam() );
					}

					DestroyUnitGameObject();
					return	true;
				}

				float	ratio	= Mathf.Sin( time * Math2D.R_PI_H );
				transform.position	= pPos +( param.pos - pPos )* ratio;
				return	false;
			}
		}

		/** プレイヤーへ投擲. */
		private bool Task_PlayerThrow( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			// Falls back to 0.5 seconds when no duration is passed.
			float	time	= 0.5f;
			if( tParam != null )
			{
				time	= (float)tParam;
			}

			/*------------------------------------------*/
			CommonWork	work	= BomGameEngine.GetCommonWork();

			Player		player	= work.Player;
			if( player == null )
			{
				// Without a player the task waits, and the start position is not captured yet.
				return	false;
			}

			if( nExecNum == 1 )
			{
				// On the first frame, the coin records its start point and removes itself from
				// every map cell it occupies.
				m_taskManager.SetLocalData( tThis, (System.Object)GetCorePosition() );
				work.Map.RemoveElementAll( this );
			}

			// The stored Vector3 is unboxed as Vector3 before narrowing to Vector2; unboxing it
			// straight to Vector2 would throw.
			Vector2	iPos	= (Vector2)(Vector3)m_taskManager.GetLocalData( tThis );
			Vector2	pPos	= (Vector2)player.GetCorePosition();

			// Direction from player to coin; only the magnitude of its vertical part is used, to
			// scale the coin.
			Vector2	v		= ( iPos - pPos ).normalized;

			float	ratio	= fExecSec / time;
			// Past the full duration, the scale is reset and the player receives the item through
			// ExecutePlayerGetItem.
			if( 1.0f < ratio )
			{
				transform.localScale	= new Vector3( 1.0f, 1.0f, 1.0f );
				ExecutePlayerGetItem( work.Player );
				return	true;
			}

			float	scale1	= 1.0f;
			float	ratio2	= 0.0f;
			// For the first 75 percent, ratio2 runs from 0 to 1 and the scale grows toward 1 +
			// 3·|v.y|; for the last 25 percent, ratio2 runs from 1 to 2 and the scale shrinks
			// back. For example, at ratio 0.875, t is 0.5, ratio2 is 1.5 and the scale is 1 +
			// 1.5·|v.y|.
			if( ratio < 0.75f )
			{
				ratio2	= ratio / 0.75f;
				scale1	= 1.0f + ratio2 *3.0f* Mathf.Abs( v.y );
			}
			else
			{
				float	t		= ( ratio-0.75f ) / 0.25f;
				ratio2	= 1.0f + t;

				scale1	= 1.0f +( 1.0f- t )*3.0f* Mathf.Abs( v.y );
			}

			// The sine of Math2D.R_PI_H times ratio2 gives the arc's lift factor, which add1
			// scales by 3 units upward.
			ratio2	= Mathf.Sin( Math2D.R_PI_H * ratio2 );

			//放物線.
			Vector2	add1	= Vector2.up * 3.0f * ratio2;

			// The straight-line move toward the player's current core position plus the lift gives
			// the arc.
			Vector2	add0	= ( pPos - iPos )* ratio;
			Vector2	pos		= iPos + add0 + add1;

			// The depth is fixed at -45 throughout the flight.
			SetCorePosition( new Vector3( pos.x, pos.y, -45.0f ) );

			transform.localScale	= new Vector3( scale1, scale1, 1.0f );
			return	false;
		}
	};
};
