/*
 * Drives a wandering enemy through a per-unit task queue. InitGameUnit queues an initialization
 * task, and Update runs that task alone each frame until its category empties; after that, Update
 * runs the INPUT and AI categories unless the unit is paused. Each pass of Task_AiStateMain does
 * one of two things. It either queues a kick at the adjacent bomb with the largest time count,
 * followed by a half-second wait and another main pass, or it queues Task_AiStateMove along a
 * one-step path to a random free neighbour. Move and main tasks hand control back and forth
 * through AddNext, and every AI task first calls ExecuteEvent, which on a KILL control replaces
 * the whole queue with the death task.
 */
using System;

using UnityEngine;

namespace Bom {
	public class Dogun : Enemy {
		// タスクの種類.
		private enum TASK_TYPE{
			INITIALIZE			= 0,
			
			INPUT				= 1,
			AI					,

			MAX_NUM				,
		};

		// コンポーネント.
		private EnemyAnimationController				m_animCtrl		= null;
		
		/// <summary>
		/// Holds one entry per enemy level. GetStatus clamps the level into this array, so a single
		/// entry serves every level.
		/// </summary>
		[SerializeField]
		private DogunStatus[]							m_levelStatusList			= new DogunStatus[1];


		// ステータス.
		[System.Serializable]
		protected class DogunStatus{
			/// <summary>
			/// Divides the per-frame step in Task_AiStateMove, so a larger value moves slower. At
			/// 1.0 the unit covers one full step vector per second of delta time.
			/// </summary>
			public float		speed		= 1.0f;
			public int			kickPow		= 20;
		};


		// タスク用.
		private LORBERIA.TaskManager		m_taskManager		= new LORBERIA.TaskManager(10, 50, 1000);



		public Dogun(){
		}



		// 継承用.
		protected override void Awake(){
			base.Awake();
		}


		// 継承用.
		protected override void Start(){
			base.Start();
		}


		// 更新.
		protected override void Update(){
			// Initialization runs before the pause check, so a paused unit still finishes setup.
			// While the INITIALIZE category holds a task, no other category runs that frame.
			lock(this){
				base.Update();

				// タスク.
				if( !m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) ){
					m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE );
					return;
				}

				if( IsPause() ){
					return;
				}

				for( int taskLoop=(int)TASK_TYPE.INITIALIZE+1; taskLoop<(int)TASK_TYPE.MAX_NUM; ++taskLoop ){
					m_taskManager.Execute( taskLoop );
				}
			}
		}


		// 衝突開始時のコールバック.
		public override void OnUnitCollisionEnter2D( UnitCollisionData colData ){
			base.OnUnitCollisionEnter2D( colData );
		}


		// このユニットのゲームオブジェクトを削除.
		public override void DestroyUnitGameObject(){
			// Called by Task_AiStateDead once the death animation has finished.
			PrefabPool.DestroyReuse( gameObject );
		}


		// 初期化（Bomberから呼ばれる）.
		public override void InitGameUnit(){
			// The queued Task_Initialize keeps returning false until the map, base setup and pop
			// are ready.
			base.InitGameUnit();

			// 初期化タスク.
			m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, Task_Initialize );
		}



		// このゲームオブジェクトを返却.
		public override void ResetGameUnit(){
			base.ResetGameUnit();
			// Drops every queued task, including a pending move or death task, so nothing from the
			// previous use runs after a reset.
			m_taskManager.RemoveAll();
		}


		// ポーズ処理.
		public override void SetPause( bool enable ){
			base.SetPause( enable );
			m_taskManager.PauseAll( enable );
		}


		// キャラクターの方向を変更.
		protected override bool ChangeCharacterDir( Vector3 dir, bool move = true ){
			bool retBool = base.ChangeCharacterDir( dir, move );

			// The animation direction changes only when the base reports that the direction
			// changed. The walk state and animation refresh happen on every call, so a call with
			// move false still clears walking.
			if( retBool && (m_animCtrl != null) ){
				m_animCtrl.SetStateDir( dir );
			}

			if( m_animCtrl != null ){
				m_animCtrl.SetStateWalk( move );
				m_animCtrl.ChangeAnimation( true ); 
			}

			return	retBool;
		}


		// 死亡確定時のコールバック.
		public override void CallbackCharacterDead( GameUnit killerUnit ){
			lock(this){
				// If the death task is already queued in AI, the base callback and the DEAD
				// control are not applied a second time.
				if( m_taskManager.IsTaskType( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateDead ) ) ){
					return;
				}

				// 最後に処理しておく.
				base.CallbackCharacterDead( killerUnit );
				Control( CONTROL_TYPE.DEAD );
			}
		}

		
		// スピードを指定.
		public override void SetSpeed( float speed ){
			// Non-positive values are ignored; Task_AiStateMove also refuses to move while speed
			// is zero or below.
			if( speed <= 0.0f )	return;
			
			// GetStatus returns the array element itself, so this edits that level's entry on this
			// component. With an empty list the value goes into a throwaway object and is lost.
			GetStatus().speed = speed;
		}

		
		// スピードを取得.
		public override float GetSpeed(){
			return	GetStatus().speed;
		}

		
		// AIリセット.
		public override void ResetAI(){
			lock(this){
				base.ResetAI();

				// Discards any move, kick or wait chain and restarts the AI from a fresh main
				// pass.
				m_taskManager.RemoveCategory( (int)TASK_TYPE.AI );
				m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateMain );
			}
		}

		//-----------------------------------------.

		// ステータスを取得する レベルによって取得するステータスを分ける.
		protected DogunStatus GetStatus(){
			// An empty list yields defaults (speed 1, kickPow 20) as a new object on each call.
			if( m_levelStatusList.Length == 0 )	return new DogunStatus();

			var level = m_enemyBaseParam.enemyLevel;
			// Example: with 3 entries, level 5 uses index 2 and level -2 uses index 0.
			if( level < 0 )									level = 0;
			else if( m_levelStatusList.Length <= level )	level = m_levelStatusList.Length-1;

			return	m_levelStatusList[ level ];
		}


		// イベント実行（タスクはすべて除外して実行する）.
		protected bool ExecuteEvent(){
			// Any non-NONE KILL control clears every category and queues only the death task.
			// Callers return true right after.
			if( GetNowControl( CONTROL_TYPE.KILL ) != (int)CONTROL_TYPE.NONE ){
				m_taskManager.RemoveAll();
				m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateDead );
				return	true;
			}

			return	false;
		}


		// 自分の場所 -> ランダムな隣のセルへのパスを作成.
		protected MapPath CreateNextMovePath(){
			CommonWork worker = BomGameEngine.GetCommonWork();
			Map map = worker.Map;

			MapCell.Position basePos = GetCellPosition();
			Vector3[] dirList = BomType.GAME_BASE_PARAM.DIR_LIST;
			
			// The integer Range excludes 4, so the start is 0 to 3. With a four-entry list,
			// starting at 2 tries directions 2, 3, 0, 1, each once.
			int index = UnityEngine.Random.Range( 0, 4 );

			MapCell moveMapCell = null;
			for( int loop=0; loop<dirList.Length; ++loop, ++index ){
				index %= dirList.Length;

				Vector3 dir = dirList[ index ];
				MapCell.Position targetPos = basePos + dir;
				MapCell cell = map.GetCell( targetPos );

				// Rejects cells that are off the map, blocked for this unit's move filter, or
				// already holding an Enemy.
				if( cell == null )					continue;
				if( !cell.IsMoveStatus( GetMoveFilter() ) )	continue;	// 移動できない.
				if( cell.IsUnit<Enemy>() )			continue;	// 敵ユニットがいたら移動できない.

				moveMapCell = cell;
				break;
			}

			if( moveMapCell == null )				return	null;

			// 自分 -> 次のセルのパス.
			MapPath path = new MapPath( map, 10 ); 
			// The path holds just the current cell and the chosen neighbour.
			path.Add( basePos );
			path.Add( moveMapCell.GetPosition() );

			return	path;
		}

		//-----------------------------------------.
		#region タスク群.
		// ユニットとして使えるようにしておく.
		private bool Task_Initialize( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			lock(this){
				if( IsInitialized() )				return	true;

				// ゲームが始まってからの初期化.
				CommonWork commonWork = BomGameEngine.GetCommonWork();
				// Returns false while any prerequisite is missing, so Update keeps executing the
				// INITIALIZE category.
				if( commonWork == null )			return	false;
				if( commonWork.Map == null )		return	false;
				if( !IsEnemyBaseInitialized() )		return	false;	// ベース設定済みになってから.
				if( !IsPoped() )					return	false;	// PopItemされてから.

				GameObject graphics2DObject = GetUnitGraphics2DObject();

				if( m_animCtrl == null ){
					// The controller is looked up only once and then kept for later
					// initializations.
					m_animCtrl = graphics2DObject.GetComponent<EnemyAnimationController>();
				}

				m_animCtrl.ClearState();
				ChangeCharacterDir( Vector3.down, false );	// デフォルトで下向き.

				// AI状態初期に追加.
				m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateMain );

				// 初期化終了.
				InitializeFinished();
				return	true;
			}
		}

		
		// 指定秒待つ.
		private bool Task_Wait( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			float waitTime = 0.0f;
			// tParam must be a boxed float, as Task_AiStateMain passes 0.5f; null means no wait.
			if( tParam != null ) waitTime = (float)tParam;

			// イベント実行.
			bool retBool = ExecuteEvent();
			if( retBool )		return	true;
			// Returns false until fExecSec reaches waitTime.
			if( fExecSec < waitTime )		return	false;
			
			return	true;
		}


		// AI : メイン処理.
		private bool Task_AiStateMain( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			lock(this){
				// イベント実行.
				bool retBool = ExecuteEvent();
				if( retBool )		return	true;
			
				// The path is built up front but used only when no bomb is kicked.
				MapPath path = CreateNextMovePath();

				// 最優先目標：隣に爆弾があれば蹴る.
				Map map = BomGameEngine.GetCommonWork().Map;
				MapCell.Position basePos = GetCellPosition();
			
				Vector3[] dirList = BomType.GAME_BASE_PARAM.DIR_LIST;

				Bomb hitBomb = null;
				foreach( Vector3 dir in dirList ){
					MapCell tCell = map.GetCell( basePos + dir );
					if( tCell == null )					continue;

					Bomb tBomb = tCell.GetUnit<Bomb>();
					if( tBomb == null )					continue;

					// Kicking needs the cell two steps away to exist. That cell is skipped when it
					// holds an Item and is not in bomb status.
					tCell = map.GetCell( basePos + (dir * 2.0f) );
					if( tCell == null )					continue;

					if( !tCell.IsBombStatus() && tCell.IsUnit<Item>() )	continue;	// セルの奥にアイテムがあったら蹴れない.

					// Keeps the bomb with the largest GetBombTimeCount; on a tie the earlier
					// direction in DIR_LIST stays.
					if( hitBomb == null || hitBomb.GetBombTimeCount() < tBomb.GetBombTimeCount() )	hitBomb = tBomb;
				}
			
				// 爆弾を蹴る.
				if( hitBomb != null ){
					// Queued in order: kick, a 0.5 s wait, then a new main pass.
					m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateKick, hitBomb );
					m_taskManager.Add( (int)TASK_TYPE.AI, Task_Wait, 0.5f );
					m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateMain );
					return	true;
				}

				// 移動（移動できない場合は何もしない）.
				if( path != null ){
					m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateMove, path );
					return	true;
				}

				// No free neighbour and no bomb means nothing is queued this pass.
				return	false;
			}
		}


		// AI : 移動.
		private bool Task_AiStateMove( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			lock(this){
				// イベント実行.
				bool retBool = ExecuteEvent();
				if( retBool )		return	true;

				// 移動(通り道がなければまた別の行き先を考える).
				if( tParam == null ){
					// A null path arrives when CreateNextMovePath found no neighbour; control
					// returns to the main task.
					m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMain );
					return	true;
				}
			
				MapPath path = (MapPath)tParam;
				MapPath.Info info = path.GetNowInfo();
				if( info == null ){// これ以降不可(ここに進入した瞬間に、別キャラが道を塞いだなどの場合).
					m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMain );
					return	true;
				}
			
				MapPath.Info nextInfo = path.GetNextInfo();
				if( nextInfo != null ){
					// On the first execution a blocked next cell triggers a fresh random path.
					// That path may be null, which the null branch handles on the next run.
					if( nExecNum <= 1 ){	// 最初の1回の実行で次の行き先が移動できない場合は別ルートを調べる.
						if( !nextInfo.cell.IsMoveStatus( GetMoveFilter() ) ){// これ以降は移動できない.
							MapPath tPath = CreateNextMovePath();
							m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMove, tPath );
							return	true;
						}
					}else{
						// 移動できなくなったら引き返す.
						if( !nextInfo.cell.IsMoveStatus( GetMoveFilter() ) ){
							// Mid-path blocking reverses the path and rewinds it, so the unit
							// walks back the way it came.
							path.Reverse();		// 来た道を戻る.
							path.Reset();
							MapPath tPath = path;
							m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMove, tPath );
							return	true;
						}
					}
				}

				// 移動速度を取得の確認.
				DogunStatus status = GetStatus();
				if( status.speed <= 0.0f )	return	false;

				CommonWork tWork = BomGameEngine.GetCommonWork();
				float dt = tWork.GameTimer.GetDeltaTime();
				// Frames with a delta of 0.5 s or more skip movement instead of jumping far.
				if( 0.5f <= dt )	return	false;

				// Example: speed 2 and dt 0.02 move 0.01 of the step vector this frame.
				Vector3 moveVec = info.nextWorldVec * dt / status.speed;
			
				// キャラクター向き & 動画設定.
				ChangeCharacterDir( moveVec );
			
				// 座標を移動（１フレームで移動できない可能性がある）.
				Vector3 targetPos = info.coreWorldPos + info.nextWorldVec;			// 本来は中心に向かうシーンはないが、確実に指定座標をくぐったことを見る.
				SetCorePosition( GetCorePosition() + moveVec );			
			
				Vector3 tVec = targetPos - GetCorePosition();
				// While the remaining vector still points the same direction type as the step, the
				// target is not reached and the task runs again. Once the two differ, the unit has
				// reached or passed targetPos.
				if( GetUtility.GetDirType( info.nextWorldVec ) == GetUtility.GetDirType( tVec ) )		return	false;
			
				// 目標位置を越えたら目標位置に合わせる.
				SetCorePosition(targetPos);

				// 移動ベクトルを取り出す.
				bool isSuccess = path.Next();
				// True continues along the same path; false ends it and returns to the main task.
				if( isSuccess ){
					m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMove, path );
				}else{
					m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMain );
				}
			
				return	true;
			}
		}

		
		// AI : 爆弾蹴る.
		private bool Task_AiStateKick( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			// イベント実行.
			bool retBool = ExecuteEvent();
			if( retBool )		return	true;

			// The kick happens only on the first execution, which returns false; the next
			// execution returns true, so the task spans two runs.
			if( nExecNum == 1 ){
				// 爆弾を蹴る.
				if( tParam == null ){
					return	true;
				}

				// キック対象が蹴れない状態なら終了.
				Bomb bomb = (Bomb)tParam;
				if( bomb.IsExplosion() || bomb.IsKick() || bomb.IsThrow() ){
					return	true;
				}

				// The result is zero when the bomb shares the unit's cell. In that case the
				// direction falls back to the dominant axis toward the player.
				Vector3 kickNormalDir = (bomb.GetCellPosition() - GetCellPosition()).ToVector3().normalized;
				if( kickNormalDir == Vector3.zero ){
					Player player = BomGameEngine.GetCommonWork().Player;
					kickNormalDir = GetUtility.GetLongDirNormal( player.GetCorePosition() - GetCorePosition() );
				}

				ChangeCharacterDir( kickNormalDir, false );				// 最後に方向指定.
			
				// Uses GetCharacterDir after the turn, so the kick follows whatever direction the
				// base accepted.
				Bomb.KickParam kickParam = new Bomb.KickParam( bomb, GetCharacterDir() );
				kickParam.pow = GetStatus().kickPow;

				bomb.Kick( kickParam );

				BomGameEngine.GetInstance().GetSoundEngine().Play( USnd.USndDefine.LabelString.SE_BOMB_KICK_PLY );	// 音.
				return	false;
			}
			
			return	true;
		}


		// AI : 死亡.
		private bool Task_AiStateDead( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			lock(this){
				if( nExecNum == 1 ){
					// The first execution starts the death animation, locks it and disables
					// collisions.
					m_animCtrl.PlayDead();	// 再生中のアニメが終わったら、Deadに遷移する.
					m_animCtrl.SetLock( true );
				
					SetCollisionEnableAll( false );		// 当たり判定OFF.
					return	false;
				}

				if( !m_animCtrl.IsAnimationFinished( false ) )		return	false;

				// Returns the object to the pool only after the animation reports that it has
				// finished.
				DestroyUnitGameObject();
				return	true;
			}
		}
		#endregion
		//-----------------------------------------.
	}
}
