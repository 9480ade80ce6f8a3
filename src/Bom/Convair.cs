/*
 * Moves the players, bombs and items that stand on one map cell along a fixed conveyor pattern.
 * Awake queues an initialization task. Once the map exists, that task snaps the gimmick to its
 * cell's centre, registers it in that cell, starts the forward or back animation, picks one
 * ExecuteMove_* method as m_execMoveDelegate and queues Task_Move. On each unpaused Update,
 * Task_Move turns elapsed time into a distance and hands it to UpdatePlayer, UpdateBomb and
 * UpdateItem. Each of these asks the delegate for a displacement from a unit's core position and
 * applies it. Afterwards Update runs queue 0 of m_falloutTaskManager, the manager
 * NoClearTask_CharacterFall removes itself from.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// コンベアクラス
	/// </summary>
	public class Convair : Gimmick {
		/// <summary>
		/// コンベアの移動方向
		/// </summary>
		public enum CONVAIR_TYPE {
			NON,						///< 移動しない
			BOTTOM,						///< 下(Y軸のマイナス方向)へ移動
			BOTTOM_LEFT,				///< 左下へ移動(★マス目の中心で上に曲がる)
			BOTTOM_RIGHT,				///< 右下へ移動(★マス目の中心で上に曲がる)
			HORIZONTAL,					///< 水平方向移動
			LEFT,						///< 左移動
			RIGHT,						///< 右移動
			TOP,						///< 上(Y軸のプラス方向)へ移動
			TOP_LEFT,					///< 左上へ移動
			TOP_RIGHT,					///< 右上へ移動
			VERTICAL,					///< 垂直方向移動
			/// <summary>
			/// Count sentinel, not a direction; InitialzeMoveDelegate treats it like NON through
			/// its default case and assigns no delegate.
			/// </summary>
			MAX_NUM,
		};

		/// <summary>
		/// コンベアのパラメータ
		/// </summary>
		[Serializable]
		private class ConvairParam {
			public CONVAIR_TYPE type;	///< コンベアの移動方向
			/// <summary>
			/// Also selects the Back animation in Task_Initialize; every ExecuteMove_* negates its
			/// direction vectors when set, and the straight types then no longer stop at the cell
			/// centre.
			/// </summary>
			public bool isReverse;		///< コンベアの逆再生(BLOCK CHAIN用)
			/// <summary>
			/// Scales both the animator speed and the cells-per-second distance in Task_Move;
			/// Task_Initialize multiplies it by 1.5 on HARD or higher, after the animator has
			/// already taken the value.
			/// </summary>
			public float moveSpeed = 1.0f;	///< 流れる速度
		}

		/// <summary>
		/// 落下パラメータ
		/// </summary>
		private struct FallParam {
			/// <summary>
			/// Passed boxed as tParam to NoClearTask_CharacterFall, which slides unit toward the
			/// world centre of targetCell.
			/// </summary>
			public GameUnit unit;		///< 落下するユニット
			public MapCell targetCell;	///< 落下先のマス目

			public FallParam( GameUnit u, MapCell cell ) {
				unit = u;
				targetCell = cell;
			}
		}

		/// <summary>
		/// タスク識別子
		/// </summary>
		private enum TASK_TYPE {
			/// <summary>
			/// Queue indices: INITIALIZE runs alone until it is empty, then Update runs every queue
			/// from MOVE up to MAX_NUM.
			/// </summary>
			INITIALIZE	= 0,			///< 初期化
			MOVE,						///< Convairの移動
			MAX_NUM,
		};

		/// <summary>
		/// アニメーションハッシュ
		/// </summary>
		private readonly int FORWARD_ANIM_HASH = Animator.StringToHash("Forward");
		/// <summary>
		/// Played by hash in Task_Initialize: FORWARD normally, BACK when isReverse is set.
		/// </summary>
		private readonly int BACK_ANIM_HASH = Animator.StringToHash("Back");

		private Animator m_animCtrl = null;		///< アニメーションパラメータ
		/// <summary>
		/// Found from the snapped core position in Task_Initialize; the move methods read its world
		/// rect centre and UpdateBomb/UpdateItem list its units, so none of them may run before
		/// initialization has set it.
		/// </summary>
		private MapCell m_myCell = null;		///< 自分がいるステージの位置情報

		[SerializeField]
		private ConvairParam m_convairParam = new ConvairParam();	///< コンベアのパラメータ
		/// <summary>
		/// Holds the INITIALIZE and MOVE queues that Update drives.
		/// </summary>
		private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(
			10, 50, 1000
		);

		/// <summary>
		/// フォールアウトタスクマネージャー
		/// </summary>
		private LORBERIA.TaskManager m_falloutTaskManager = new LORBERIA.TaskManager(10, 50, 1000);

		//
		// 移動デリゲート
		//
		private delegate Vector3 ExecuteMoveDelegate(Vector3 pos, float speed);
		/// <summary>
		/// Null until Task_Initialize; it stays null for NON or an out-of-range type, and Task_Move
		/// then does nothing.
		/// </summary>
		private ExecuteMoveDelegate m_execMoveDelegate = null;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public Convair() {
		    return;
		}

		/// <summary>
		/// 起動
		/// </summary>
		protected override void Awake() {
		    // Only initialization is queued here; the MOVE task is added once initialization
		    // succeeds.
		    base.Awake();

			// 初期化タスク
			m_taskManager.Add(
				(int)TASK_TYPE.INITIALIZE,
				new LORBERIA.TaskManager.Task(Task_Initialize)
			);
		}

		/// <summary>
		/// とりあえずオーバーライドしとく
		/// </summary>	
		protected override void Update() {
		    // Order per frame: base update, pending initialization (which blocks everything else),
		    // pause check, move queues, then the fall manager.
		    lock ( this ) {
		        base.Update();

		        // 初期化タスク実行中
		        if ( !m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) ) {
		            // Retried every frame while Task_Initialize returns false, for example before
		            // the map exists.
		            m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE );
		            return;
		        }

		        // 停止中は処理しない
		        if ( IsPause() ) {
		            return;
		        }

		        // 移動
		        for ( int i = (int)TASK_TYPE.MOVE, idxMax = (int)TASK_TYPE.MAX_NUM; i < idxMax; ++i ) {
		            m_taskManager.Execute( i );
		        }

		        // フォールアウトタスクマネージャー
		        m_falloutTaskManager.Execute( 0, false );

		        return;
		    }
		}

		/// <summary>
		/// 移動デリゲート初期化
		/// </summary>
		/// <param name="type">コンベアの種類</param>
		private void InitialzeMoveDelegate( CONVAIR_TYPE type ) {
			// default shares NON's branch, so an unknown value leaves the delegate as it was,
			// which is null on the first call.
			switch ( type ) {
				default :
				case CONVAIR_TYPE.NON :
					break;

				case CONVAIR_TYPE.BOTTOM :
					m_execMoveDelegate = ExecuteMove_Bottom;
					break;

				case CONVAIR_TYPE.BOTTOM_LEFT :
					m_execMoveDelegate = ExecuteMove_BottomLeft;
					break;

				case CONVAIR_TYPE.BOTTOM_RIGHT :
					m_execMoveDelegate = ExecuteMove_BottomRight;
					break;

				case CONVAIR_TYPE.HORIZONTAL :
					m_execMoveDelegate = ExecuteMove_Horizontal;
					break;

				case CONVAIR_TYPE.LEFT :
					m_execMoveDelegate = ExecuteMove_Left;
					break;

				case CONVAIR_TYPE.RIGHT :
					m_execMoveDelegate = ExecuteMove_Right;
					break;

				case CONVAIR_TYPE.TOP :
					m_execMoveDelegate = ExecuteMove_Top;
					break;

				case CONVAIR_TYPE.TOP_LEFT :
					m_execMoveDelegate = ExecuteMove_TopLeft;
					break;

				case CONVAIR_TYPE.TOP_RIGHT :
					m_execMoveDelegate = ExecuteMove_TopRight;
					break;

				case CONVAIR_TYPE.VERTICAL :
					m_execMoveDelegate = ExecuteMove_Vertical;
					break;
			}

			return;
		}

		/// <summary>
		/// コンベア移動処理 (下(Y軸のマイナス方向)へ移動)
		/// </summary>
		/// <param name="pos">移動前の座標</param>
		/// <param name="speed">移動速度</param>
		/// <returns>次の座標更新量</returns>
		private Vector3 ExecuteMove_Bottom( Vector3 pos, float speed ) {
			// Not reversed, the unit moves down until its y drops below the cell centre, then gets
			// zero so it rests near the centre; reversed, it moves up with no stop. Example:
			// centre y 2, speed 0.1, pos y 2.05 gives (0,-0.1,0), pos y 1.95 gives zero.
			var moveVec = Vector3.down;
			if ( m_convairParam.isReverse ) {
				moveVec = -moveVec;
			}

			Rect rect		= m_myCell.GetWorldRect();
			Vector2 cellPos	= rect.center;

			if ( moveVec == Vector3.down && pos.y < cellPos.y ) {
				return Vector3.zero;
			}

			return moveVec * speed;
		}

		/// <summary>
		/// コンベア移動処理 (左下へ移動(★マス目の中心で上に曲がる))
		/// </summary>
		/// <param name="pos">移動前の座標</param>
		/// <param name="speed">移動速度</param>
		/// <returns>次の座標更新量</returns>
		private Vector3 ExecuteMove_BottomLeft( Vector3 pos, float speed ) {
			// Vertical step is down and horizontal step is right (both flipped when reversed); the
			// angle of the unit's offset from the cell centre decides which one applies.
			var moveVecBottom = Vector3.down;
			var moveVecHorizontal = Vector3.right;
			if ( m_convairParam.isReverse ) {
				moveVecBottom = -moveVecBottom;
				moveVecHorizontal = -moveVecHorizontal;
			}

			Rect rect		= m_myCell.GetWorldRect();
			Vector2 cellPos	= rect.center;

			// 下へ移動する時はマス目の中心より下になったら逆方向
			// 右へ移動する時はマス目の中心より右になったら逆方向
			float angle = LORBERIA.Math2D.ConvertAngleRangePI2(
				LORBERIA.Math2D.GetAngle( (Vector2)pos - cellPos )
			);

			// 上半分の時は下方向へ移動
			if ( 45 <= angle && angle <= 225 ) {
				// この移動量であるならば逆の座標よりであるかチェック
				Vector3 moveVec = moveVecBottom * speed;

				// Tests where one vertical step would land; if that leaves the 45..225 range, the
				// step is replaced by a move that snaps to the centre and then takes one
				// horizontal step. Example: centre (2,2), pos (2,2.05), speed 0.1: if (2,1.95) is
				// outside the range, the result is (2,2)-(2,2.05)+(0.1,0) = (0.1,-0.05).
				float checkAngle = LORBERIA.Math2D.ConvertAngleRangePI2(
					LORBERIA.Math2D.GetAngle( (Vector2)(pos + moveVec) - cellPos )
				);

				// 下方向への移動量であるならば移動方向を逆にする
				if ( !(45 <= checkAngle && checkAngle <= 225) ) {
					// 移動方向を逆にするための移動量
					moveVec = (Vector3)cellPos - pos + (moveVecHorizontal * speed);
				}

				return moveVec;
			}

			// 下半分の時は左方向へ移動
			// この移動量であるならば逆の座標よりであるかチェック
			Vector3 moveVec2 = moveVecHorizontal * speed;

			// Outside the range the horizontal step applies, and if that step would enter the
			// range the move snaps to the centre and takes one vertical step instead.
			float checkAngle2 = LORBERIA.Math2D.ConvertAngleRangePI2(
				LORBERIA.Math2D.GetAngle( (Vector2)(pos + moveVec2) - cellPos )
			);

			// 上方向への移動量であるならば移動方向を逆にする
			if ( 45 <= checkAngle2 && checkAngle2 <= 225 ) {
				// 移動方向を逆にするための移動量
				moveVec2 = (Vector3)cellPos - pos + (moveVecBottom * speed);
			}

			return moveVec2;
		}

		/// <summary>
		/// コンベア移動処理 (右下へ移動(★マス目の中心で上に曲がる))
		/// </summary>
		/// <param name="pos">移動前の座標</param>
		/// <param name="speed">移動速度</param>
		/// <returns>次の座標更新量</returns>
		private Vector3 ExecuteMove_BottomRight( Vector3 pos, float speed ) {
			// The vertical step here is Vector3.up (down when reversed) and the horizontal step
			// right; unlike BottomLeft, the raw GetAngle result is tested against -45..135 without
			// ConvertAngleRangePI2.
			var moveVecTop = Vector3.up;
			var moveVecHorizontal = Vector3.right;
			if ( m_convairParam.isReverse ) {
				moveVecTop = -moveVecTop;
				moveVecHorizontal = -moveVecHorizontal;
			}

			Rect rect		= m_myCell.GetWorldRect();
			Vector2 cellPos	= rect.center;

			// 上へ移動する時はマス目の中心より上になったら逆方向
			// 右へ移動する時はマス目の中心より右になったら逆方向
			float angle = LORBERIA.Math2D.GetAngle( (Vector2)pos - cellPos );

			// 右半分の時は下方向へ移動
			if ( -45 <= angle && angle <= 135 ) {
				// この移動量であるならば逆の座標よりであるかチェック
				Vector3 moveVec = moveVecTop * speed;

				// Same snap-and-turn rule as BottomLeft: if one vertical step leaves the -45..135
				// range, the unit is moved to the centre plus one horizontal step.
				float checkAngle = LORBERIA.Math2D.GetAngle( (Vector2)(pos + moveVec) - cellPos );

				// 下方向への移動量であるならば移動方向を逆にする
				if ( !(-45 <= checkAngle && checkAngle <= 135) ) {
					// 移動方向を逆にするための移動量
					moveVec = (Vector3)cellPos - pos + (moveVecHorizontal * speed);
				}

				return moveVec;
			}

			// 左半分の時は左方向へ移動
			// この移動量であるならば逆の座標よりであるかチェック
			Vector3 moveVec2 = moveVecHorizontal * speed;

			// Outside the range the horizontal step is used, and it turns into centre plus one
			// vertical step when it would enter the range.
			float checkAngle2 = LORBERIA.Math2D.GetAngle( (Vector2)(pos + moveVec2) - cellPos );

			// 上方向への移動量であるならば移動方向を逆にする
			if ( -45 <= checkAngle2 && checkAngle2 <= 135 ) {
				// 移動方向を逆にするための移動量
				moveVec2 = (Vector3)cellPos - pos + (moveVecTop * speed);
			}

			return moveVec2;
		}

		/// <summary>
		/// コンベア移動処理 (水平方向移動)
		/// </summary>
		/// <param name="pos">移動前の座標</param>
		/// <param name="speed">移動速度</param>
		/// <returns>次の座標更新量</returns>
		private Vector3 ExecuteMove_Horizontal( Vector3 pos, float speed ) {
			// Constant leftward push (rightward when reversed); pos is ignored, so units are never
			// stopped at the cell centre.
			var moveVec = Vector3.left;
			if ( m_convairParam.isReverse ) {
				moveVec = -moveVec;
			}

			return moveVec * speed;
		}

		/// <summary>
		/// コンベア移動処理 (左移動)
		/// </summary>
		/// <param name="pos">移動前の座標</param>
		/// <param name="speed">移動速度</param>
		/// <returns>次の座標更新量</returns>
		private Vector3 ExecuteMove_Left( Vector3 pos, float speed ) {
			// Not reversed, returns zero once x is left of the centre; reversed, pushes right with
			// no stop. Example: centre x 5, pos x 4.9 gives zero, while pos x 5.0 still gives
			// (-speed,0,0).
			var moveVec = Vector3.left;
			if ( m_convairParam.isReverse ) {
				moveVec = -moveVec;
			}

			Rect rect		= m_myCell.GetWorldRect();
			Vector2 cellPos	= rect.center;

			if ( moveVec == Vector3.left && pos.x < cellPos.x ) {
				return Vector3.zero;
			}

			return moveVec * speed;
		}

		/// <summary>
		/// コンベア移動処理 (右移動)
		/// </summary>
		/// <param name="pos">移動前の座標</param>
		/// <param name="speed">移動速度</param>
		/// <returns>次の座標更新量</returns>
		private Vector3 ExecuteMove_Right( Vector3 pos, float speed ) {
			// Not reversed, stops as soon as x reaches the centre (the <= also stops a unit that
			// is exactly centred); reversed, pushes left with no stop.
			var moveVec = Vector3.right;
			if ( m_convairParam.isReverse ) {
				moveVec = -moveVec;
			}

			Rect rect		= m_myCell.GetWorldRect();
			Vector2 cellPos	= rect.center;

			if ( moveVec == Vector3.right && cellPos.x <= pos.x ) {
				return Vector3.zero;
			}

			return moveVec * speed;
		}

		/// <summary>
		/// コンベア移動処理 (上(Y軸のプラス方向)へ移動)
		/// </summary>
		/// <param name="pos">移動前の座標</param>
		/// <param name="speed">移動速度</param>
		/// <returns>次の座標更新量</returns>
		private Vector3 ExecuteMove_Top( Vector3 pos, float speed ) {
			// Not reversed, stops once y is at or above the centre; reversed, pushes down with no
			// stop.
			var moveVec = Vector3.up;
			if ( m_convairParam.isReverse ) {
				moveVec = -moveVec;
			}

			Rect rect		= m_myCell.GetWorldRect();
			Vector2 cellPos	= rect.center;

			if ( moveVec == Vector3.up && cellPos.y <= pos.y ) {
				return Vector3.zero;
			}

			return moveVec * speed;
		}

		/// <summary>
		/// コンベア移動処理 (左上へ移動)
		/// </summary>
		/// <param name="pos">移動前の座標</param>
		/// <param name="speed">移動速度</param>
		/// <returns>次の座標更新量</returns>
		private Vector3 ExecuteMove_TopLeft( Vector3 pos, float speed ) {
			// Here the first vector is left and the second up (both flipped when reversed); the
			// angle ranges and the snap rule match BottomLeft, including ConvertAngleRangePI2.
			var moveVecTop = Vector3.left;
			var moveVecHorizontal = Vector3.up;
			if ( m_convairParam.isReverse ) {
				moveVecTop = -moveVecTop;
				moveVecHorizontal = -moveVecHorizontal;
			}

			Rect rect		= m_myCell.GetWorldRect();
			Vector2 cellPos	= rect.center;

			// 左へ移動する時はマス目の中心より左になったら逆方向
			// 上へ移動する時はマス目の中心より上になったら逆方向
			float angle = LORBERIA.Math2D.ConvertAngleRangePI2(
				LORBERIA.Math2D.GetAngle( (Vector2)pos - cellPos )
			);

			// 上半分の時は左方向へ移動
			if ( 45 <= angle && angle <= 225 ) {
				// この移動量であるならば逆の座標よりであるかチェック
				Vector3 moveVec = moveVecTop * speed;

				// If one leftward step would leave the 45..225 range, the move snaps to the centre
				// and adds one upward step.
				float checkAngle = LORBERIA.Math2D.ConvertAngleRangePI2(
					LORBERIA.Math2D.GetAngle( (Vector2)(pos + moveVec) - cellPos )
				);

				// 左方向への移動量であるならば移動方向を逆にする
				if ( !(45 <= checkAngle && checkAngle <= 225) ) {
					// 移動方向を逆にするための移動量
					moveVec = (Vector3)cellPos - pos + (moveVecHorizontal * speed);
				}

				return moveVec;
			}

			// 下半分の時は上方向へ移動
			// この移動量であるならば逆の座標よりであるかチェック
			Vector3 moveVec2 = moveVecHorizontal * speed;

			// Outside the range the upward step applies, and it switches to centre plus one
			// leftward step when it would enter the range.
			float checkAngle2 = LORBERIA.Math2D.ConvertAngleRangePI2(
				LORBERIA.Math2D.GetAngle( (Vector2)(pos + moveVec2) - cellPos )
			);

			// 下方向への移動量であるならば移動方向を逆にする
			if ( 45 <= checkAngle2 && checkAngle2 <= 225 ) {
				// 移動方向を逆にするための移動量
				moveVec2 = (Vector3)cellPos - pos + (moveVecTop * speed);
			}

			return moveVec2;
		}

		/// <summary>
		/// コンベア移動処理 (右上へ移動)
		/// </summary>
		/// <param name="pos">移動前の座標</param>
		/// <param name="speed">移動速度</param>
		/// <returns>次の座標更新量</returns>
		private Vector3 ExecuteMove_TopRight( Vector3 pos, float speed ) {
			// First vector left, second down (flipped when reversed); the raw angles and the
			// -45..135 range match BottomRight.
			var moveVecTop = Vector3.left;
			var moveVecHorizontal = Vector3.down;
			if ( m_convairParam.isReverse ) {
				moveVecTop = -moveVecTop;
				moveVecHorizontal = -moveVecHorizontal;
			}

			Rect rect		= m_myCell.GetWorldRect();
			Vector2 cellPos	= rect.center;

			// 左へ移動する時はマス目の中心より左になったら逆方向
			// 下へ移動する時はマス目の中心より下になったら逆方向
			float angle = LORBERIA.Math2D.GetAngle( (Vector2)pos - cellPos );

			// 右半分の時は左方向へ移動
			if ( -45 <= angle && angle <= 135 ) {
				// この移動量であるならば逆の座標よりであるかチェック
				Vector3 moveVec = moveVecTop * speed;

				float checkAngle = LORBERIA.Math2D.GetAngle( (Vector2)(pos + moveVec) - cellPos );

				// 左方向への移動量であるならば移動方向を逆にする
				if ( !(-45 <= checkAngle && checkAngle <= 135) ) {
					// 移動方向を逆にするための移動量
					moveVec = (Vector3)cellPos - pos + (moveVecHorizontal * speed);
				}

				return moveVec;
			}

			// 左半分の時は下方向へ移動
			// この移動量であるならば逆の座標よりであるかチェック
			Vector3 moveVec2 = moveVecHorizontal * speed;

			float checkAngle2 = LORBERIA.Math2D.GetAngle( (Vector2)(pos + moveVec2) - cellPos );

			// 下方向への移動量であるならば移動方向を逆にする
			if ( -45 <= checkAngle2 && checkAngle2 <= 135 ) {
				// 移動方向を逆にするための移動量
				moveVec2 = (Vector3)cellPos - pos + (moveVecTop * speed);
			}

			return moveVec2;
		}

		/// <summary>
		/// コンベア移動処理 (垂直方向移動)
		/// </summary>
		/// <param name="pos">移動前の座標</param>
		/// <param name="speed">移動速度</param>
		/// <returns>次の座標更新量</returns>
		private Vector3 ExecuteMove_Vertical( Vector3 pos, float speed ) {
			// Constant upward push (downward when reversed); pos is ignored.
			var moveVec = Vector3.up;
			if ( m_convairParam.isReverse ) {
				moveVec = -moveVec;
			}

			return moveVec * speed;
		}

		/// <summary>
		/// コンベア移動処理 (プレイヤー)
		/// </summary>
		/// <param name="speed">移動速度</param>
		/// <param name="deltaTime">前回移動時からの差分時間</param>
		private void UpdatePlayer( float speed, float deltaTime ) {
			var CHECK_FLAG = true;

			//
			// 必要なコンポーネントの取得
			//
			var rCommon		= BomGameEngine.GetCommonWork();
			var rMap		= rCommon.Map;

			NetBattleManager	netBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
			// Looked up once per call; used below to skip idle players whose movement is
			// synchronised in a network battle.
			bool				isNetworkBattle	= ( netBattleManager != null && netBattleManager.IsNetworkBattle() == CHECK_FLAG );

			IList<GameUnit>		typeList;
			Player				player;
			Vector3				playerPos;
			MapCell.Position	cellPos;
			Vector3				corePos;
			Vector3				moveVec;
			Vector3				newMoveNormalVec;
			Vector3				charaDir;

			//==========================================
			// 所属しているプレイヤー取得
			//==========================================
			typeList = rCommon.UnitContainer.GetTypeList( BomType.UNIT_TYPE.PLAYER );

			// The foreach header casts each element to Player; inactive, paused and dead players
			// are left alone.
			foreach ( Player unit in typeList ) {
				player = unit as Player;

				if ( player == null || player.gameObject.activeSelf == false || player.IsPause() ) {
					// 存在していないまたは停止中
					continue;
				}

				if ( player.IsDead() ) {
					// 死亡中
					continue;
				}

				//
				// 起動しているプレイヤーからプレイヤーの設置位置を取得
				// 設置位置が範囲外ならば処理しない
				//
				playerPos	= player.GetBombSetPoint();
				// A player is carried only when the cell of its bomb set point is this conveyor's
				// cell.
				cellPos		= rMap.GetCellPos( playerPos );
				if ( cellPos != m_myCell.GetPosition() ) {
					continue;
				}

				//
				// 移動デリゲートで取得した移動量と、すでに移動中であるプレイヤーの移動方向を比較する
				// 移動中で移動方向が直交または斜めならば移動キャンセル
				//
				corePos		= player.GetCorePosition();
				moveVec		= m_execMoveDelegate(corePos, speed );
				newMoveNormalVec = moveVec.normalized;
				charaDir	= player.GetCharacterDir();
				// The component-wise product is zero when the push is perpendicular to the facing
				// direction, or when either vector is zero (a delegate that returned zero).
				// Together with the diagonal test, this lets a walking player be pushed only along
				// its own axis. Example: facing (1,0) with push (0,-1) gives (0,0) and the push is
				// skipped; facing (0,-1) gives (0,1) and the push applies.
				if ( player.IsMove()
					 && ( new Vector2(
								charaDir.x * newMoveNormalVec.x,
								charaDir.y * newMoveNormalVec.y
					      ) == Vector2.zero ||
							newMoveNormalVec.x != 0 && newMoveNormalVec.y != 0
					    )
					) {
					continue;
				} else if ( isNetworkBattle && !player.IsMove() && player.GetPlayData().isMoveSync ) {
					// 対戦モードかつ移動同期中の場合、ユニット移動の必要はない
					continue;
				}

				// 移動情報セット
				player.AddMove( moveVec );
			}

			return;
		}

		/// <summary>
		/// コンベア移動処理 (ボム)
		/// </summary>
		/// <param name="speed">移動速度</param>
		private void UpdateBomb( float speed ) {
			var CHECK_FLAG = true;

			//
			// 必要なコンポーネントの取得
			//
			CommonWork		rCommon		= BomGameEngine.GetCommonWork();
			Map				rMap		= rCommon.Map;
			Map.BaseInfo	rMapBaseInfo= rMap.GetMapBaseInfo();

			float	cellSize	= rMapBaseInfo.cellSize.x;

			Bomb[]		bombList;
			Vector3		corePos;
			Vector3		moveVec;
			Vector3		newPos;
			MapCell		nextCell;
			float		fallRange;
			MapCell.Position	corePosition;

			NetBattleManager	netBattleManager;
			bool				isNetworkBattle;

			//===============================
			// 動く床に置いてあるボムを取得
			//===============================
			bombList = m_myCell.GetUnitAll<Bomb>();
			foreach ( var unit in bombList ) {
				if ( unit == null ) {
					continue;
				}

				// 停止中、爆発中、キック中、投擲中ならば移動しない
				if ( unit.IsPause() || unit.IsExplosion() || unit.IsKick() || unit.IsThrow() ) {
					continue;
				}

				//
				// 移動先のマップセルから移動先にユニットがいるかチェック
				// 移動できないようならば移動しない
				//
				corePos	 = unit.GetCorePosition();
				moveVec	 = m_execMoveDelegate.Invoke( corePos, speed );
				newPos	 = corePos + moveVec;
				// The neighbouring cell is one normalised step from the bomb's cell position; a
				// null cell (off the map) skips all blocking checks.
				nextCell = rMap.GetCell( unit.GetCellPosition() + moveVec.normalized );

				if ( nextCell != null ) {
					// Dividing by 1 keeps the full cell width as the overlap range for the item,
					// bomb and block checks below.
					fallRange	= cellSize / 1;

					// アイテムチェック
					if ( IsUtility.IsCellUnitCollision<Item>( newPos, nextCell, fallRange, unit ) ) {
						continue;
					}

					// ボムチェック
					if ( IsUtility.IsCellUnitCollision<Bomb>( newPos, nextCell, fallRange, unit ) ) {
						continue;
					}

					// ブロック
					if ( IsUtility.IsCellUnitCollision<Block>( newPos, nextCell, fallRange, unit ) ) {
						continue;
					}
				}

				//
				// 移動することによってマスが変わる場合は、
				//  セルポジションを設定
				//  マス目情報からいったん切り離いて再度セットする
				//
				corePosition = rMap.GetCellPos( corePos );
				// Crossing into another cell needs the core position updated and the bomb
				// re-registered with the map, so cell-based lookups find it in its new cell;
				// within the same cell, only the transform is moved.
				if ( corePosition != rMap.GetCellPos( newPos ) ) {
					// セルポジションを設定
					unit.SetCorePosition( newPos );

					// マス目情報から一度切り離して再度くっつける
					rMap.RemoveElementAll( unit );
					rMap.AddElement( unit );

					// 移動先がコンベア以外のマス目ならば通信しない
					if ( nextCell == null || nextCell.IsUnit<Convair>() ) {
						//
						// 移動しているBOMならば通信
						//
						netBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
						// A sync message is sent only when the new cell is off the map or holds
						// another conveyor.
						isNetworkBattle	 = ( netBattleManager != null && netBattleManager.IsNetworkBattle() == CHECK_FLAG );
						if ( isNetworkBattle) {
							netBattleManager.SendMoveObject( unit );
						}
					}
					// Leaves the loop, so the remaining bombs in this cell are not moved on this
					// call.
					break;
				}

				// 移動 (マス目が変わらない場合は直接移動させる)
				unit.transform.position = newPos;
			}

			return;
		}

		/// <summary>
		/// コンベア移動処理 (アイテム)
		/// </summary>
		/// <param name="speed">移動速度</param>
		private void UpdateItem( float speed ) {
			var CHECK_FLAG = true;

			//
			// 必要なコンポーネントの取得
			//
			var rCommon		= BomGameEngine.GetCommonWork();
			var rMap		= rCommon.Map;
			var rMapBaseInfo= rMap.GetMapBaseInfo();

			float		cellSize	= rMapBaseInfo.cellSize.x;
			Item[]		itemList;
			Vector3		corePos;
			Vector3		moveVec;
			Vector3		newPos;
			MapCell		curCell, nextCell;
			float		fallRange;
			MapCell.Position corePosition;

			NetBattleManager	netBattleManager;
			bool				isNetworkBattle;

			//===============================
			// 動く床に置いてあるアイテムを取得
			//===============================
			itemList = m_myCell.GetUnitAll<Item>();
			// Unlike bombs, an item is held back only by pause, and blocking is checked in both
			// the next cell and its current cell.
			foreach ( var unit in itemList ) {
				// 停止中ならば移動しない
				if ( unit.IsPause() ) {
					continue;
				}

				//
				// 移動先のマップセルから移動先にユニットがいるかチェック
				// 移動できないようならば移動しない
				//
				corePos	 = unit.GetCorePosition();
				moveVec	 = m_execMoveDelegate.Invoke( corePos, speed );
				newPos	 = corePos + moveVec;
				curCell  = rMap.GetCell( unit.GetCellPosition() );
				// nextCell is one normalised step from the item's cell; when it is null, all six
				// overlap checks are skipped.
				nextCell = rMap.GetCell( unit.GetCellPosition() + moveVec.normalized );

				if ( nextCell != null ) {
					// Full cell width is used as the overlap range; the curCell checks stop an
					// item from sliding into another unit that shares its current cell.
					fallRange	= cellSize / 1;

					// 新しい位置がアイテムに被っているならば移動しない
					if ( IsUtility.IsCellUnitCollision<Item>( newPos, nextCell, fallRange, unit ) ) {
						continue;
					}

					// 新しい位置がボムに被っているならば移動しない
					if ( IsUtility.IsCellUnitCollision<Bomb>( newPos, nextCell, fallRange, unit ) ) {
						continue;
					}

					// 新しい位置がブロックに被っているならば移動しない
					if ( IsUtility.IsCellUnitCollision<Block>( newPos, nextCell, fallRange, unit ) ) {
						continue;
					}

					// 新しい位置が他のアイテムに被っているならば移動しない
					if ( IsUtility.IsCellUnitCollision<Item>( newPos, curCell, fallRange, unit ) ) {
						continue;
					}

					// 新しい位置が他のボムに被っているならば移動しない
					if ( IsUtility.IsCellUnitCollision<Bomb>( newPos, curCell, fallRange, unit ) ) {
						continue;
					}

					// 新しい位置が他のブロックに被っているならば移動しない
					if ( IsUtility.IsCellUnitCollision<Block>( newPos, curCell, fallRange, unit ) ) {
						continue;
					}
				}

				//
				// 移動することによってマスが変わる場合は、
				//  セルポジションを設定
				//  マス目情報からいったん切り離いて再度セットする
				//
				corePosition = rMap.GetCellPos( corePos );
				if ( corePosition != rMap.GetCellPos( newPos ) ) {
					// セルポジションを設定
					unit.SetCorePosition( newPos );

					// マス目情報から一度切り離して再度くっつける
					rMap.RemoveElementAll( unit );
					rMap.AddElement( unit );

					// 移動先がコンベア以外のマス目ならば投げる
					if ( nextCell != null && !nextCell.IsUnit<Convair>() ) {
						// Leaving the conveyor hands the item to Throw toward the new cell's
						// position instead of sliding it further.
						unit.Throw( nextCell.GetPosition(), 0.3f, 2, 0.2f );
					} else {
						//
						// 移動しているアイテムならば通信
						//
						netBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
						// When the item stays on conveyors or goes off the map, the move is sent
						// instead in a network battle.
						isNetworkBattle	 = ( netBattleManager != null && netBattleManager.IsNetworkBattle() == CHECK_FLAG );
						if ( isNetworkBattle) {
							netBattleManager.SendMoveObject( unit );
						}
					}
					// As in UpdateBomb, the loop ends after the first item that changes cell.
					break;
				}

				// 移動 (マス目が変わらない場合は直接移動させる)
				unit.transform.position = newPos;
			}

			return;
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
			// Returns true when already initialized so the queue can finish; each false return
			// below makes Update retry on the next frame.
			if ( IsInitialized() ) {
				return true;
			}

			//
			// 必要なコンポーネントの取得
			//
			var rCommon	= BomGameEngine.GetCommonWork();
			if ( rCommon == null || rCommon.Map == null ) {
				// Map not ready yet; retry next frame.
				return false;
			}
			Map	rMap = rCommon.Map;

			//
			// 配置情報を元にマス目中央に配置
			//
			MapCell.Position cellPos = GetCellPosition();
			// Snaps to the centre of the placed cell, then derives the cell again from that
			// snapped position to look up m_myCell.
			SetCorePosition( rMap.GetCellCenterWorldPos(cellPos) );
			MapCell.Position corePos = rMap.GetCellPos( GetCorePosition() );

			//
			// 自分のいるステージを取得してセットする
			//
			m_myCell = rMap.GetCell( corePos );
			if ( m_myCell == null ) {
				// Retry while the cell lookup fails.
				return false;
			}

			m_myCell.AddUnit(this);				/// コンベアの情報をマス目情報に仕込む

			GameObject graphicsForward2D = GetUnitGraphics2DObject();
			m_animCtrl = graphicsForward2D.GetComponent<Animator>();
			if ( m_animCtrl != null ) {
				// The animator takes moveSpeed before the HARD adjustment below, so only movement
				// gets the 1.5 factor.
				m_animCtrl.speed = m_convairParam.moveSpeed;

				// 逆再生
				if ( m_convairParam.isReverse ) {
					m_animCtrl.Play( BACK_ANIM_HASH, 0, 0.0f );
				} else {
					m_animCtrl.Play( FORWARD_ANIM_HASH, 0, 0.0f );
				}
			}

			// 移動デリゲート初期化
			InitialzeMoveDelegate(m_convairParam.type);

			//
			// 難易度が高ければ移動速度を変更する
			//
			var rBattleStageData = BomGameEngine.GetInstance()
									.GetGameLevelFlow().GetNowLevelParameter<BattleParameter>().stageData;

			// 難易度が「難しい／かなり難しい」ならば移動速度を 1.5 倍にする
			if ( ComBattleStageDetailData.DIFFICULTY.HARD <= rBattleStageData.difficulty ) {
				// Example: moveSpeed 1.0 becomes 1.5, raising the distance in Task_Move from one
				// cell per second to 1.5 cells.
				m_convairParam.moveSpeed *= 1.5f;
			}

			// Movement starts only after every step above has succeeded.
			m_taskManager.Add(
				(int)TASK_TYPE.MOVE,
				new LORBERIA.TaskManager.Task(Task_Move)
			);

			InitializeFinished();
			return	true;
		}

		/// <summary>
		/// Convairの移動
		/// </summary>
		/// <param name="tThis">タスクID</param>
		/// <param name="nExecNum">タスク実行回数</param>
		/// <param name="fExecSec">タスク総実行時間</param>
		/// <param name="tParam">任意引数</param>
		/// <returns>true:終了 / false:継続</returns>
		private bool Task_Move( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			// No delegate (type NON): nothing moves, but the task stays queued.
			if ( m_execMoveDelegate == null ) {
				return false;
			}

			//
			// 前回実行時からの経過時間を取得する
			//
			var deltaTime		= 0.0f;
			var savedTime	 	= m_taskManager.GetLocalData( tThis );

			if ( savedTime != null ) {
				// Local data keeps the fExecSec of the previous run; the first run only stores it
				// and returns, so no unit moves on that frame.
				deltaTime = fExecSec - (float)savedTime;
				m_taskManager.SetLocalData( tThis, fExecSec );
			} else {
				m_taskManager.SetLocalData( tThis, fExecSec );
				return false;
			}

			//
			// 必要なコンポーネントの取得
			//
			var rCommon = BomGameEngine.GetCommonWork();
			var rMap	= rCommon.Map;
			var rMapBaseInfo = rMap.GetMapBaseInfo();

			// １フレーム前からの経過時間を算出
			float	cellSize	= rMapBaseInfo.cellSize.x;
			// deltaTime / (1/moveSpeed) equals deltaTime * moveSpeed, capped at 0.1 so a long
			// frame moves things at most a tenth of a cell. Example: cellSize 1, moveSpeed 1.5 and
			// deltaTime 0.02 give 0.03; deltaTime 0.2 gives 0.3, capped to 0.1.
			float	clipTime	= deltaTime / (1.0f / m_convairParam.moveSpeed);
			if ( clipTime > 0.1f ) {
				clipTime = 0.1f;
			}
			// Distance per call in world units; each ExecuteMove_* multiplies its unit vectors by
			// it.
			float	baseSpeed	= cellSize * clipTime;

			// プレイヤー、ボム、アイテムを移動させる
			UpdatePlayer( baseSpeed, deltaTime );
			UpdateBomb( baseSpeed );
			UpdateItem( baseSpeed );

			// false keeps the task running every frame.
			return	false;
		}

		/// <summary>
		/// フォールアウトタスク
		/// </summary>
		/// <param name="tThis">タスクID</param>
		/// <param name="nExecNum">タスク実行回数</param>
		/// <param name="fExecSec">タスク総実行時間</param>
		/// <param name="tParam">任意引数</param>
		/// <returns>true:終了 / false:継続</returns>
		private bool NoClearTask_CharacterFall( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			// 引数がおかしい
			if ( tParam == null ) {
				// A missing parameter removes this task from the fall manager and ends it.
				m_falloutTaskManager.Remove( tThis );
				return true;
			}

			var param = (FallParam)tParam;
			if ( param.unit == null || param.targetCell == null ) {
				m_falloutTaskManager.Remove( tThis );
				return true;
			}

			// param.unit must be a Character; the cast throws otherwise.
			Character chara = (Character)param.unit;

			//
			// １回目
			//
			if ( nExecNum == 1 ) {
				// The first run pauses the character and stores its starting core position as the
				// base of the slide.
				chara.SetPause(true);

				// 初期位置設定
				m_falloutTaskManager.SetLocalData( tThis, chara.GetCorePosition() );
			}

			//
			// ２回目以降
			//
			float t = fExecSec / 0.5f;

			// 完了
			if ( 1.0f <= t ) {
				// After 0.5 seconds of task time, the character gets WIN_WAIT control, is unpaused
				// and the task is removed.
				chara.Control( Character.CONTROL_TYPE.WIN_WAIT, null );
				chara.SetPause(false);
				m_falloutTaskManager.Remove( tThis );
				return true;
			}

			// サイズを小さくする
			float scale = 1.0f - (t * 0.6f);
			// Scale shrinks linearly with t, from 1.0 toward 0.4 at t = 1; at t = 0.5 it is 0.7.
			chara.transform.localScale = new Vector3( scale, scale, 1 );

			// 移動 (SinE.InOut)
			float value = Mathf.Sin( t * LORBERIA.Math2D.R_PI_H );
			// For a sine value in 0..1, the 0.4 power raises it (0.5 becomes about 0.76), so the
			// slide covers more of the distance early.
			value = Mathf.Pow( value, 0.4f );

			Vector3 basePos	= (Vector3)m_falloutTaskManager.GetLocalData( tThis );
			Vector3 offset	= (Vector3)(param.targetCell.GetWorldRect().center) - basePos;

			// The core position moves from the stored start toward the target cell's world centre
			// by the eased fraction.
			chara.SetCorePosition( basePos + offset * value );

			return	true;
		}
	};
};
