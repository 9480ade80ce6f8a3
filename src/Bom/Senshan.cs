/*
 * Drives a grid-moving enemy tank that wanders one cell at a time. When the player is within three
 * cells on the same row or column, it charges and then fires a particle beam whose three hit boxes
 * switch on one cell further each step. All behaviour runs as tasks: Update runs the INITIALIZE
 * category until it empties, then each frame runs the INPUT to COOL_TIME categories of
 * m_taskManager, then the three per-cell queues of m_damageTaskManager. A task returns false to
 * keep running and true to finish, and AI tasks chain by adding their successor (main → move →
 * main, or main → attack wait → attack → particle end → attack end → main). ExecuteEvent is polled
 * by most AI tasks and, on KILL, swaps everything for the death task.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// Senshan(敵戦車)
	/// </summary>
	public class Senshan : Enemy {

		/// <summary>
		/// 攻撃タスクの数
		/// </summary>
		private const int ATTACK_LEN = 3;
		
		/// <summary>
		/// タスクタイプ
		/// </summary>
		private enum TASK_TYPE {
			/// <summary>
			/// Values are category indices passed to m_taskManager; Update runs INITIALIZE alone
			/// until it is empty, and only then the later categories in ascending order.
			/// </summary>
			INITIALIZE = 0,		//初期化
			INPUT = 1,			//入力
			AI = 2,				//AI
			/// <summary>
			/// Holds Task_BombAttackCheck, which never finishes, so this category is checked every
			/// unpaused frame after initialization.
			/// </summary>
			BOMB_ATTACK = 3,	//攻撃範囲内の爆弾の誘爆チェック
			/// <summary>
			/// While this category holds a Task_CheckCoolTime, Task_AiStateMain will not start an
			/// attack; Task_Initialize adds one, so the first attack also waits coolTime.
			/// </summary>
			COOL_TIME = 4,		//クールタイム
			/// <summary>
			/// Not a category; it is the exclusive upper bound of the task loop in Update.
			/// </summary>
			MAX_NUM,
		}

		/// <summary>
		/// Serializable so each level's values can be edited as elements of m_levelStatusList in
		/// the Unity inspector.
		/// </summary>
		[System.Serializable]
		protected class SenshanStatus {

			/// <summary>
			/// Acts as seconds per path segment rather than units per second: Task_AiStateMove
			/// scales each frame's step by deltaTime / speed, so a larger value moves slower.
			/// </summary>
			public float speed = 1f;			//移動速度

			/// <summary>
			/// Seconds Task_AttackWait holds the charge pose; each hit box also waits this long
			/// plus 0.3 s per cell before switching on.
			/// </summary>
			public float attackWaitTime = 1f;	//攻撃の待ち時間

			/// <summary>
			/// Seconds the particle keeps playing in Task_Attack, and also how long each hit box
			/// stays enabled after it switches on.
			/// </summary>
			public float attackTime = 2f;		//攻撃時間

			/// <summary>
			/// Seconds a Task_CheckCoolTime task stays alive in the COOL_TIME category, blocking
			/// the next attack.
			/// </summary>
			public float coolTime = 1f;			//クールタイム
		}


		
		/// <summary>
		/// 各ステータスリスト
		/// </summary>
		[SerializeField]
		private SenshanStatus[] m_levelStatusList = new SenshanStatus[1];

		/// <summary>
		/// タスクマネージャー
		/// </summary>
		private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);
		
		/// <summary>
		/// ダメージ処理タスクマネージャー
		/// </summary>
		private LORBERIA.TaskManager m_damageTaskManager = new LORBERIA.TaskManager(10, 50, 1000);


		
		
		/// <summary>
		/// アニメーションコントローラー
		/// </summary>
		private EnemyAnimationController m_animCtrl = null;

		/// <summary>
		/// パーティクルシステム
		/// </summary>
		private ParticleSystem m_particleSystem = null;

		/// <summary>
		/// ダメージ当たり判定リスト
		/// </summary>
		private List<DamageCollision> m_damageList = new List<DamageCollision>(ATTACK_LEN);
		

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public Senshan() {
		}

		/// <summary>
		/// 制御関数
		/// </summary>
		protected override void Awake() {
			base.Awake();
		}
		
		/// <summary>
		/// 最初の更新処理
		/// 初期化が終了した時に呼び出されると思って良い
		/// </summary>
		protected override void Start() {
			base.Start();
		}

		/// <summary>
		/// 更新
		/// </summary>
		protected override void Update() {
			// Tasks run inside this lock and also lock(this); C# monitors are reentrant on the
			// same thread, so the nested locks do not block.
			lock(this) {
				//基底処理を呼び出す
				base.Update();

				//初期化タスクが終わるまでは他のタスクは実行しない
				if(!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)) {
					//初期化タスクを実行する
					m_taskManager.Execute((int)TASK_TYPE.INITIALIZE, true);
					// Returning here keeps AI, bomb checks and hit-box tasks from touching objects
					// that Task_Initialize has not yet prepared.
					return;
				}

				//休止中はここで抜ける
				if(IsPause()) {
					return;
				}

				//初期化タスクは除外し、後のタスクを実行する
				for(int task = (int)TASK_TYPE.INPUT ; task < (int)TASK_TYPE.MAX_NUM ; ++task) {
					// Enum order fixes the per-frame order: INPUT, AI, BOMB_ATTACK, then
					// COOL_TIME.
					m_taskManager.Execute(task, true);
				}

				//ダメージタスクを実行
				for(int damage = 0 ; damage < ATTACK_LEN ; ++damage) {
					// Category indices 0..2 match hit boxes 1..3, so the three cell timelines
					// advance independently but in the same frame.
					m_damageTaskManager.Execute(damage, true);
				}
			}
		}
		
		/// <summary>
		/// 接触処理
		/// </summary>
		/// <param name="colData">当たり判定情報</param>
		public override void OnUnitCollisionEnter2D(UnitCollisionData colData) {
			//基底処理を呼び出す
			base.OnUnitCollisionEnter2D(colData);
		}

		/// <summary>
		/// Unityのゲームオブジェクトを破棄する
		/// </summary>
		public override void DestroyUnitGameObject() {
			//プレハブを破棄する
			PrefabPool.DestroyReuse(this.gameObject);
		}


		/// <summary>
		/// ゲームユニットの初期化処理
		/// </summary>
		public override void InitGameUnit() {
			//基底処理を呼び出す
			base.InitGameUnit();

			//当たり判定を一旦無効にする
			SetDamageEnableAll(false);
			
			//初期化を開始する
			if(m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)) {
				// Guarded so repeated InitGameUnit calls do not queue a second initialization
				// task.
				m_taskManager.Add((int)TASK_TYPE.INITIALIZE, new LORBERIA.TaskManager.Task(this.Task_Initialize));
			}
		}

		/// <summary>
		/// ゲームユニットの再設定処理
		/// </summary>
		public override void ResetGameUnit() {
			//基底処理を呼び出す
			base.ResetGameUnit();
			
			//当たり判定を一旦無効にする
			SetDamageEnableAll(false);

			//タスクをクリアする
			m_taskManager.RemoveAll();
		}
		
		/// <summary>
		/// 休止設定
		/// </summary>
		/// <param name="enable">falseで動作再開</param>
		public override void SetPause(bool enable) {
			//基底処理を呼び出す
			base.SetPause(enable);

			//タスク全てに対して設定する
			m_taskManager.PauseAll(enable);
		}

		/// <summary>
		/// キャラクターの方向変更処理
		/// </summary>
		/// <param name="dir">向きたい方向</param>
		/// <param name="move">移動中ならtrue</param>
		/// <returns>方向が変わったらtrue</returns>
		protected override bool ChangeCharacterDir(Vector3 dir, bool move = true) {
			//基底処理を呼び出す
			bool ret = base.ChangeCharacterDir(dir, move);

			//変わったらアニメーションも変える
			if(ret && m_animCtrl != null) {
				// Only turns the sprite when the base call reports a direction change.
				m_animCtrl.SetStateDir(dir);
			}
			
			//移動中かどうかを設定する
			if(m_animCtrl != null) {
				// Walk state and animation refresh run on every call, even when the direction is
				// unchanged, so stopping with move = false switches back to idle.
				m_animCtrl.SetStateWalk(move);
				m_animCtrl.ChangeAnimation(true);
			}
			
			//結果を返す
			return ret;
		}

		/// <summary>
		/// キャラクターが死んだ時のコールバック
		/// </summary>
		/// <param name="killerUnit">死因になったユニット</param>
		public override void CallbackCharacterDead(GameUnit killerUnit) {
			// Re-checking inside the lock stops a second death callback from re-running the base
			// handler once Task_AiStateDead is already queued.
			lock(this) {
				//すでに死亡状態に移行しているなら抜ける
				if(m_taskManager.IsTaskType((int)TASK_TYPE.AI, Task_AiStateDead)) {
					return;
				}
				
				//基底処理を呼び出す
				base.CallbackCharacterDead(killerUnit);

				//コマンド実行
				this.Control(Character.CONTROL_TYPE.DEAD);
			}
		}

		
		/// <summary>
		/// 移動速度を設定する
		/// </summary>
		/// <param name="speed">移動速度</param>
		public override void SetSpeed(float speed) {
			// Non-positive speeds are ignored; Task_AiStateMove cannot move at all when speed is
			// <= 0.
			if(speed <= 0f) {
				return;
			}

			//移動速度の物を使う
			GetStatus().speed = speed;
		}
		
		/// <summary>
		/// 移動速度を取得する
		/// </summary>
		/// <returns>移動速度</returns>
		public override float GetSpeed() {
			//移動速度の物を使う
			return GetStatus().speed;
		}

		/// <summary>
		/// AIリセット処理
		/// </summary>
		public override void ResetAI() {
			// Replaces every AI task, including any attack sequence in progress, with a fresh
			// Task_AiStateMain; the hit-box queues in m_damageTaskManager are left as they are.
			lock(this) {
				//基底処理を呼び出す
				base.ResetAI();
				
				//AI処理を全て除外する
				m_taskManager.RemoveCategory((int)TASK_TYPE.AI);
				
				//Main処理をセットする
				m_taskManager.Add((int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(this.Task_AiStateMain));
			}
		}
		
		/// <summary>
		/// ステータスを取得する
		/// </summary>
		protected SenshanStatus GetStatus() {
			//存在しないなら既定値を返す
			if(m_levelStatusList.Length == 0) {
				// A new default instance is built on each call here, so values written through it,
				// such as by SetSpeed, are not kept.
				return new SenshanStatus();
			}

			//敵強度を取得する
			int level = m_enemyBaseParam.enemyLevel;

			//敵強度はリストから取得する
			if(level < 0) {
				// Level is clamped into the list: with 3 entries, level -1 uses index 0 and level
				// 5 uses index 2.
				level = 0;
			}
			else if(m_levelStatusList.Length <= level) {
				level = m_levelStatusList.Length-1;
			}
			
			//敵強度の物を使う
			return m_levelStatusList[level];
		}

		/// <summary>
		/// 各イベントを実行する
		/// </summary>
		protected bool ExecuteEvent() {
			//死亡イベント
			if(GetNowControl(Character.CONTROL_TYPE.KILL) != 0) {
				// RemoveAll also drops the task that called this, so callers return true
				// immediately and leave the death task alone in the AI category.
				m_taskManager.RemoveAll();
				m_taskManager.Add((int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(this.Task_AiStateDead));
				return true;
			}
			
			//全てのイベントに関してNO_EVENTだった場合は何もしない
			return false;
		}
		

		/// <summary>
		/// 次の移動パスを生成する
		/// </summary>
		protected MapPath CreateNextMovePath() {
			//共有ワークを使用
			CommonWork work = BomGameEngine.GetCommonWork();

			//マップを取得
			Map map = work.Map;
			
			//自身の位置を取得
			MapCell.Position pos = GetCellPosition();
			
			//各マップ位置ターゲットリスト
			Vector3[] dirList = BomType.GAME_BASE_PARAM.DIR_LIST;
			
			//探索開始地点をランダムにする
			int randoum = Random.Range(0, 4);
			
			//次に行くマスを保存する
			MapCell nextCell = null;
			
			//全方位判定する
			for(int i = 0; i < dirList.Length; ++i) {
				//探索地点を修正
				int dir = (randoum + i) % dirList.Length;
				
				//方向を決める
				Vector3 targetDir = dirList[dir];

				//隣のマスの座標を求める
				MapCell.Position targetPos = pos + targetDir;
				
				//マス情報を取得する
				var cell = map.GetCell(targetPos);
				
				//エネミーが移動できないならスキップする
				if(	cell == null			||
					!cell.IsMoveStatus(GetMoveFilter())	||
					 (cell.IsUnit<Enemy>()))
				{
					// Skips edge cells, cells the move filter forbids, and cells already holding
					// an enemy, so tanks never path into each other.
					continue;
				}
				
				//仮なので一応移動できるなら入れておく
				nextCell = cell;
				
				//移動する座標が自分の位置と真反対で無いなら抜ける
				//次がナル以外の場合はループ終了したときに入ってるので抜ける
				if(targetDir != -GetCharacterDir()) {
					// The first usable cell that is not straight back ends the search; backward is
					// kept only when nothing else works. For example, with start 2 and four
					// directions the order is 2, 3, 0, 1.
					break;
				}
			}
			
			//次の移動方向を決められなかった場合はここで抜ける
			if(nextCell == null) {
				// A null result makes Task_AiStateMain retry next frame, and it also skips the
				// attack check while the tank is boxed in.
				return null;
			}
			
			//次の探索データを作る
			MapPath path = new MapPath(map, 10);
			
			//現在地を追加
			path.Add(pos);
			
			//次の目標地点を設定しておく
			path.Add(nextCell.GetPosition());
			
			//次の移動地点を返す
			return path;
		}
		
		/// <summary>
		/// すべての当たり判定オブジェクトの接触判定有効無効を設定する
		/// </summary>
		/// <param name="enable">有効にするならtrue</param>
		protected void SetDamageEnableAll(bool enable) {
			//nullチェック
			if(m_damageList == null) {
				// Disables both the damage flag and the component itself for every created hit
				// box.
				return;
			}

			//全て取り出して設定しなおす
			foreach(var col in m_damageList) {
				//接触判定有効無効設定をする
				col.SetDamageEnable(enable);
				
				//本データの有効無効を設定する
				col.enabled = enable;
			}
		}



		/// <summary>
		/// 初期化タスク
		/// </summary>
		private bool Task_Initialize(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			// Runs every frame from Update until it returns true; each false return below means a
			// prerequisite is not ready yet.
			lock(this) {
				//初期化されていたら、抜ける
				if(IsInitialized()) {
					// A unit that is already initialized finishes at once without creating more
					// hit boxes or tasks.
					return true;
				}
				
				//共有ワークを取得
				CommonWork work = BomGameEngine.GetCommonWork();
				
				//マップの初期化状態を確認する
				if(work == null || work.Map == null) {
					// The map must exist before any cell-based logic or hit-box placement can
					// work.
					return false;
				}
				
				//基礎パラメータの準備が出来ていない場合はまだ初期化できないので失敗とする
				if(!IsEnemyBaseInitialized()) {
					// GetStatus reads m_enemyBaseParam.enemyLevel, so base parameters must be
					// ready first.
					return false;
				}

				//プレハブから生成されていないなら処理しない
				if(!IsPoped()) {
					// Waits until the unit has come out of the prefab pool.
					return false;
				}

				//ゲームが開始していないなら初期化しない
				if(work.PlayData == null || !work.PlayData.isGameStart) {
					// Also waits for the game to have started, so the tank stays idle during any
					// pre-start phase.
					return false;
				}
				
				//ゲームグラフィックを取得する
				GameObject graphics = GetUnitGraphics2DObject();
				
				//アニメーションコントローラーを探す
				if(m_animCtrl == null) {
					// The controller is looked up once and cached; the graphics object is assumed
					// to carry it, since ClearState is called on it unconditionally.
					m_animCtrl = graphics.GetComponent<EnemyAnimationController>();
				}
				
				//デフォルト状態に戻す
				m_animCtrl.ClearState();
				
				//パーティクルシステムを探す（子でもいい）
				if(m_particleSystem == null) {
					// The particle may sit on a child object; it is cached for Task_Attack and
					// Task_AiStateDead.
					m_particleSystem = graphics.GetComponentInChildren<ParticleSystem>();
				}
				
				//パーティクルシステムが取得できた場合はオブジェクトを有効にしておく
				//攻撃する戦車なのでパーティクルシステムが必須
				if(m_particleSystem != null) {
					//必ず有効にする
					m_particleSystem.gameObject.SetActive(true);
				}
				
				//当たり判定オブジェクトを探す
				GameObject colObj = GetUnitCollisionObject();
				
				//当たり判定オブジェクトが取得できた場合はオブジェクトを有効にしておく
				if(colObj != null) {
					
					//3つ分生成して設定しておく
					for(int i = 0 ; i < ATTACK_LEN ; ++i) {
						// Hit box i becomes m_damageList[i], which Task_SetDamageEnable reaches
						// with parameter i + 1 and places i + 1 cells ahead.
						GameObject obj = new GameObject("damage" + i);
						
						//自身のオブジェクトを親にして設定
						obj.transform.parent = colObj.transform;
						
						//当たり判定オブジェクトを追加する
						BoxCollider2D collider = obj.AddComponent<BoxCollider2D>();
						
						//生成時は当たり判定を無効にしておく
						collider.enabled = false;
						
						//バウンディングボックスのスケールを指定
						obj.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
						
						//ダメージ判定コンポーネントを追加する
						DamageCollision damage = obj.AddComponent<PlayerDamageCollision>();
						
						//ダメージを設定しておく
						if(damage != null) {
							//ダメージ量をセット
							damage.SetDamage(1);
							
							//リストに登録する
							m_damageList.Add(damage);
						}
					}
					//当たり判定をすべてオフにする
					SetDamageEnableAll(false);
				}
				
				//非攻撃時はダークスクリーンを無効にする
				SetDarkScreenLightEnable(false);
				
				//キャラクターの方向を設定する
				ChangeCharacterDir(Vector3.down, false);
				
				//メインタスクを追加する
				m_taskManager.Add((int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(this.Task_AiStateMain));
				// Starts a cool time at spawn, so the tank cannot fire during its first coolTime
				// seconds.
				m_taskManager.Add((int)TASK_TYPE.COOL_TIME, new LORBERIA.TaskManager.Task(this.Task_CheckCoolTime));
				// Starts the permanent bomb-detonation check for enabled hit boxes.
				m_taskManager.Add((int)TASK_TYPE.BOMB_ATTACK, new LORBERIA.TaskManager.Task(Task_BombAttackCheck));

				//初期化完了
				InitializeFinished();
				
				//終了を返す
				return true;
			}
		}

		/// <summary>
		/// 待機
		/// パラメータにfloat指定
		/// </summary>
		private bool Task_Wait(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			//待機時間を取得する
			float waitTime = 0f;
			// Without a parameter the wait is zero, so the task ends on its first run unless an
			// event ends it earlier.
			if(tParam != null) {
				// The parameter must be a boxed float; the callers pass float sums.
				waitTime = (float)tParam;
			}
		    
            //各イベントを処理する
            var ret = ExecuteEvent();
            // ExecuteEvent only affects m_taskManager, so when this runs in a hit-box queue a kill
            // just ends this wait step.
            if(ret == true) {
                //次の処理が行われる場合は抜けるだけで良い
                //NO_EVENT以外だった場合は何もしない
                return true;
            }
            
            //待機時間に達していなければ無限ループする
            if(fExecSec < waitTime) {
                // fExecSec is the time this task has been running, compared against the requested
                // wait.
                return false;
            }

			//終了
			return true;
		}

		/// <summary>
		/// パーティクルが完全に停止するまで待機する
		/// </summary>
		private bool Task_WaitParticleEnd(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			//各イベントを処理する
			var ret = ExecuteEvent();
			// On a kill, the death task has already replaced the attack sequence, so this task
			// only needs to finish.
			if(ret == true) {
				//次の処理が行われる場合は抜けるだけで良い
				//NO_EVENT以外だった場合は何もしない
				return true;
			}
				
			//パーティクルシステムが設定されていて、実行中なら待機する
			if(m_particleSystem != null && 0 < m_particleSystem.particleCount) {
				// Holds the sequence until every live particle has expired, so Task_AttackEnd
				// unlocks the animation only after the beam has fully faded.
				return false;
			}
			
			//終了
			return true;
		}
		
		/// <summary>
		/// 色変更処理
		/// </summary>
		private bool Task_SetColor(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			// The parameter must be a boxed Color; without one the task is a no-op.
			if(tParam == null) {
				return true;
			}
			
			//引数から色を受け取る
			Color color = (Color)tParam;
			
			//色設定
			SetGraphicsColor(color);
			// One-shot: the colour is applied once and the task ends.
			return true;
		}

		/// <summary>
		/// 特定の当たり判定を有効にする
		/// パラメータは1からいれる
		/// </summary>
		private bool Task_SetDamageEnable(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			//引数から有効にしたい当たり判定の数を受け取る
			if(tParam == null) {
				// Parameter is a 1-based boxed int selecting the hit box; null does nothing.
				return true;
			}
			// Values 1..ATTACK_LEN are used by Task_AiStateMain.
			int len = (int)tParam;
			
			//存在しない場合は終了する
			if(m_damageList.Count < len) {
				// Ignores indices past the created hit boxes, such as when no collision object
				// existed at initialization.
				return true;
			}
			
			//マップを取得する
			Map map = BomGameEngine.GetCommonWork().Map;
			
			//自身のキャラクター方向を取得する
			Vector2 characdir = GetCharacterDir();
			
			//当たり判定ダメージを取得する
			DamageCollision damage = m_damageList[len - 1];
			
			//位置を設定して有効にしておく
			damage.SetCorePosition(map.GetCellCenterWorldPos(GetCellPosition() + (characdir * len)));
			
			//当たり判定を有効
			damage.SetCollisionEnable(true);
			
			//ダメージ判定も有効
			damage.SetDamageEnable(true);
			// The box is centred on the cell len steps along the facing direction: facing right
			// with len 2 places it two cells to the right of the tank's cell.
			damage.enabled = true;
			// One-shot: placement and enabling happen on a single run.
			return true;
		}

		/// <summary>
		/// 特定の当たり判定を無効にする
		/// </summary>
		private bool Task_SetDamageDisable(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			//引数から無効にしたい当たり判定の数を受け取る
			//パラメータは1からいれること
			if(tParam == null) {
				// Same 1-based index convention as Task_SetDamageEnable.
				return true;
			}
			// Values 1..ATTACK_LEN are used by Task_AiStateMain.
			int len = (int)tParam;
			
			//存在しない場合は終了する
			if(m_damageList.Count < len) {
				// Ignores indices past the created hit boxes.
				return true;
			}
			
			//当たり判定を取得する
			DamageCollision damage = m_damageList[len - 1];
			// Turning off the component also makes Task_BombAttackCheck skip this box.
			damage.SetCollisionEnable(false);
			// The damage flag set on enable is left as is; only the collision and the component
			// are switched off here.
			damage.enabled = false;
			
			// One-shot task.
			return true;
		}
		
		/// <summary>
		/// AI休止設定
		/// </summary>
		private bool Task_PauseAiState(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			//引数からポーズするかどうかを受け取る
			if(tParam == null) {
				// Parameter is a boxed bool: true pauses the AI category, false resumes it.
				return true;
			}
			// Pausing only the AI category leaves bomb checks, cool time and hit boxes running.
			bool pause = (bool)tParam;
			
			//カテゴリー休止設定を反映する
			m_taskManager.PauseCategory((int)TASK_TYPE.AI, pause);
			// One-shot task.
			return true;
		}

		/// <summary>
		/// AI Main
		/// </summary>
		private bool Task_AiStateMain(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			// Decides the next action each time the tank is idle: attack if allowed, otherwise one
			// cell of movement.
			lock(this) {
				//各イベントを処理する
				var ret = ExecuteEvent();
				// A kill has replaced all tasks; finish so the death task runs.
				if(ret == true) {
					//次の処理が行われる場合は抜けるだけで良い
					return true;
				}
	      
                //次に進むべき道を算出する
                MapPath path = CreateNextMovePath();
                // Returning false re-runs this task next frame and tries another random direction.
                if(path == null) {
                    //探索が終わっていない場合は、無限に調べる。
                    return false;
                }

                //攻撃判定が残っているか
                if(!m_damageTaskManager.IsEmpty()) {
                    // Waits until all three hit-box queues have finished, so an attack's damage
                    // timeline is never overlapped by a new move or attack.
                    return false;
                }

			    //攻撃できるなら攻撃優先する
                if(m_taskManager.IsEmpty((int)TASK_TYPE.COOL_TIME)) {
                    //プレイヤーデータを取得
                    CommonWork workdata = BomGameEngine.GetCommonWork();
                    // Only attacks a living player; otherwise the task stays put for a frame.
                    if(workdata.Player == null || workdata.Player.IsDead()) {
                        // Also skips movement for this frame; the next run tries again.
                        return false;
                    }

                    //プレイヤーの位置を取得
                    MapCell.Position playerPos = workdata.Player.GetCellPosition();

                    //自身の位置を取得
                    MapCell.Position enemyPos  = GetCellPosition();

                    //お互いの距離を取得
                    MapCell.Position nearPos   = playerPos - enemyPos;
                    // Length() is taken to be the grid distance; with a straight-line check below,
                    // the player at (0, 3) relative counts as length 3 and can be hit.
                    int length = nearPos.Length();
                    
                    //一定距離以内にプレイヤーがいる場合は攻撃してくる
                    //攻撃は3マスまで
                    if(length <= ATTACK_LEN) {
                        //お互いが直線上にいるか
                        if(nearPos.x == 0 && nearPos.y != 0 ||
                           nearPos.x != 0 && nearPos.y == 0) {

                            //まずエネミーの方向を直線上に向けておく
                            ChangeCharacterDir(nearPos.ToVector3(), false);
		
							//自身のステータスを取得する
							SenshanStatus status = GetStatus();
                            
                            //攻撃準備のタスクを登録
                            m_taskManager.Add((int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(this.Task_AttackWait), status.attackWaitTime);
                            
                            //攻撃タスクを追加
                            m_taskManager.Add((int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(this.Task_Attack), status.attackTime);
                            
                            //パーティクルが消えるまで待機状態に移行
                            m_taskManager.Add((int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(this.Task_WaitParticleEnd));
                            
                            //攻撃終了タスク
                            m_taskManager.Add((int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_AttackEnd));
                            
                            //メインタスクを作る
                            m_taskManager.Add((int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_AiStateMain));
	
							//ダメージオブジェクトはそれぞれ別のタスクを作る 
							for(int i = 0 ; i < ATTACK_LEN ; ++i) {
								// Hit box numbers are 1-based to match the cell offset and
								// Task_SetDamageEnable's parameter.
								int damagenum = i + 1;

								// Delays each cell 0.3 s more than the last: with attackWaitTime
								// 1, cells 1, 2 and 3 turn on at 1.3, 1.6 and 1.9 s.
								m_damageTaskManager.Add(i, new LORBERIA.TaskManager.Task(Task_Wait), status.attackWaitTime + (0.3f * damagenum)); //0.3秒ずつずらして攻撃開始
								// The box is placed when it is enabled, using the facing direction
								// at that moment.
								m_damageTaskManager.Add(i, new LORBERIA.TaskManager.Task(Task_SetDamageEnable), damagenum);

								//攻撃時間が経過したら当たり判定を消す
								m_damageTaskManager.Add(i, new LORBERIA.TaskManager.Task(Task_Wait), status.attackTime);
								// With attackTime 2, cell 1 is live from 1.3 to 3.3 s, cell 3 from
								// 1.9 to 3.9 s.
								m_damageTaskManager.Add(i, new LORBERIA.TaskManager.Task(Task_SetDamageDisable), damagenum);
							}
                            
							//攻撃開始
							return true;
						}
					}
				}
                
                //移動を追加する
                m_taskManager.Add((int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_AiStateMove), path);
                // The path is handed to the move task, which walks it and later queues a new
                // Task_AiStateMain.
                return true;
			}
		}
		
		/// <summary>
		/// AI移動状態
		/// nextVecが明示的に設定されている場合は補正かける感じ。
		/// </summary>
		private bool Task_AiStateMove(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			// Moves along a path each frame; it finishes by queueing its successor with AddNext so
			// the AI category keeps exactly one active step.
			lock(this) {
				//各イベントを処理する
				var ret = ExecuteEvent();
				// A kill has replaced all tasks; finish so the death task runs.
				if(ret == true) {
					//次の処理が行われる場合は抜けるだけで良い
					return true;
				}
				
				//経路情報がなかったら次の探索を行っておく
				if(tParam == null) {
					// A null path, such as when CreateNextMovePath found no cell, falls back to
					// deciding again.
					m_taskManager.AddNext(
						(int)TASK_TYPE.AI,
						new LORBERIA.TaskManager.Task(this.Task_AiStateMain)
					);
					// One-shot fallback.
					return true;
				}
				
				//引数から経路情報受け取る
				MapPath path = (MapPath)tParam;
				// nowInfo describes the segment currently being walked: its start position and
				// offset to the next point.
				MapPath.Info nowInfo = path.GetNowInfo();
				// No current segment means the path is used up.
				if(nowInfo == null) {
					//情報がない場合は終点ついているので、次の探索を行っておく
					m_taskManager.AddNext(
						(int)TASK_TYPE.AI,
						new LORBERIA.TaskManager.Task(this.Task_AiStateMain)
					);
					// One-shot: the main task takes over.
					return true;
				}
						
				//次の移動先情報を取得
				MapPath.Info nextInfo = path.GetNextInfo();
				
				//目標地点がある場合
				if(nextInfo != null)
				{
					//タスクの実行回数によって処理を変える
					if(nExecNum <= 1) {
						//初回の場合は移動可能かを見る
						if(!nextInfo.cell.IsMoveStatus(GetMoveFilter())) {
							//行けない場合は新しい経路情報を作る
							path = CreateNextMovePath();
							
							// Blocked before moving: a new route is tried from the current cell;
							// if it is null, the new move task falls back to Task_AiStateMain.
							m_taskManager.AddNext(
								(int)TASK_TYPE.AI,
								new LORBERIA.TaskManager.Task(this.Task_AiStateMove),
								path
							);
							
							//続行する
							return true;
						}
					}
					else {
						//途中だった場合は目指す場所が通行不可なら折り返しを入れて目的地を再設定する
						if(!nextInfo.cell.IsMoveStatus(GetMoveFilter())) {
							//パスを反転させる
							path.Reverse();
							
							//現在地点が反転した結果違う地点になるので初期化する
							path.Reset();
							
							//反転したパスを取得
							MapPath revPath = path;
							
							// Blocked midway: the same path is walked backwards from its start,
							// returning the tank to the cell it left.
							m_taskManager.AddNext(
								(int)TASK_TYPE.AI,
								new LORBERIA.TaskManager.Task(this.Task_AiStateMove),
								revPath
							);
							
							//続行する
							return true;
						}
					}
				}

				//エネミーステータスを取得する
				SenshanStatus status = GetStatus();

				//移動速度が0.0f以下の場合はズレ補正を行えない
				if(status.speed <= 0.0f) {
					// Speed is the divisor below, so zero or negative would divide by zero or move
					// backwards; the tank just stands still.
					return false;
				}

				//デルタ時間を取得する
				CommonWork work = BomGameEngine.GetCommonWork();
				// Uses the game timer rather than Unity's frame time, so game-side pauses or
				// scaling apply.
				float deltaTime = work.GameTimer.GetDeltaTime();
				
				//デルタ時間が大きすぎる場合は補正が間に合わないので今回は移動しない
				if(0.5f <= deltaTime) {
					// Skips long frames (0.5 s or more) instead of taking one big step that could
					// jump past the target.
					return false;
				}
				
				//ここから先は移動時間と移動速度で移動量を変える
				Vector3 nextVec = nowInfo.nextWorldVec * (deltaTime / status.speed);
						
				//移動ベクトルを一歩先にする
				ChangeCharacterDir(nextVec);
			
				//次の移動位置を保持
				Vector3 nextCorePos = nowInfo.coreWorldPos + nowInfo.nextWorldVec;
				
				//キャラクターを移動させる
				SetCorePosition(GetCorePosition() + nextVec);
				
				//もし移動後に次の座標を越えていた場合、補正をかける
				Vector3 bfPos = nextCorePos - GetCorePosition();
				// Still heading the same way means the target is not yet reached; once the
				// remaining vector flips or hits zero, the tank has arrived or overshot.
				if(GetUtility.GetDirType(nowInfo.nextWorldVec) == GetUtility.GetDirType(bfPos)) {
					//移動前と移動後のキャラの位置方向ベクトルが同じなら続行する
					return false;
				}
				
				//補正の入りすぎは予期しない経路通行を行うので一旦補正を挟ませずに移動先を決め打ちする
                SetCorePosition(nextCorePos);
                
                //先に進む
                bool go = path.Next();
                // Arrived: position is snapped exactly onto the point, then the path advances.
                if(go) {
                    // A new task is queued, so the next segment starts with nExecNum 1 and gets
                    // the blocked-cell check again.
                    m_taskManager.AddNext((int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_AiStateMove), path);
                } else {
                    //最初の移動が終了した場合は、次の探索を開始
                    m_taskManager.AddNext((int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_AiStateMain));
                }
				
				//次のタスクに移行した場合は、ここで抜けて良い
				return true;
			}
		}
		
		/// <summary>
		/// 攻撃待ち状態
		/// 指定時間待機する
		/// </summary>
		private bool Task_AttackWait(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			//待機時間を取得する
			float waitTime = 1f;
			// Defaults to 1 s when no time is passed; the caller passes attackWaitTime.
			if(tParam != null) {
				// Must be a boxed float.
				waitTime = (float)tParam;
			}

			//各イベントを処理する
			var ret = ExecuteEvent();
			// A kill replaces the whole sequence; finish.
			if(ret == true) {
				//次の処理が行われる場合は抜けるだけで良い
				return true;
			}
			
			// First run only: darkening, charge pose and sound happen once, then later runs just
			// wait.
			if(nExecNum == 1) {
				//攻撃状態に入る1度目のみ
				
				//全体的に暗くする
				SetDarkScreenLightEnable(true);
				
				//貯めポーズをとる
				if(m_animCtrl != null) {
					//向いている方向を取得
					BomType.DIR_TYPE dir = GetUtility.GetDirType(GetCharacterDir());
					// Locked so walk updates from ChangeCharacterDir cannot override the charge
					// pose; Task_AttackEnd unlocks it.
					m_animCtrl.PlayAttackWait(dir);
					// Stays locked through Task_Attack and Task_WaitParticleEnd.
					m_animCtrl.SetLock(true);
				}
				
				//貯め音をならす
				BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_TANK_TAME);
				// Always continues after the first run, so even a zero wait lasts at least two
				// frames.
				return false;
			}
			
			//待機時間に達していなければ無限ループする
			if(fExecSec < waitTime) {
				// Elapsed time since this task began, including the first frame.
				return false;
			}
			//終了
			return true;
		}
		
		/// <summary>
		/// 攻撃状態開始
		/// 戻り時はパーティクルが再生されているので処理終了
		/// </summary>
		private bool Task_Attack(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			//パーティクルが存在しないなら攻撃できないので抜ける
			if(m_particleSystem == null) {
				// Without a particle system the attack step is skipped, and no new cool time is
				// added here.
				return true;
			}

			//待機時間を取得する
			float waitTime = 1f;
			// Defaults to 1 s; the caller passes attackTime.
			if(tParam != null) {
				// Must be a boxed float.
				waitTime = (float)tParam;
			}

			//各イベントを処理する
			var ret = ExecuteEvent();
			// A kill replaces the whole sequence; finish.
			if(ret == true) {
				//次の処理が行われる場合は抜けるだけで良い
				return true;
			}

			//起動時のみ実行する処理
			if(nExecNum == 1) {

				//向いている方向を取得
				BomType.DIR_TYPE dir = GetUtility.GetDirType(GetCharacterDir());

				//攻撃ポーズをとる
				if(m_animCtrl != null) {
					// Plays the firing pose for the current facing, which was set toward the
					// player in Task_AiStateMain.
					m_animCtrl.PlayAttack(dir);
					// Keeps the pose locked until Task_AttackEnd.
					m_animCtrl.SetLock(true);
				}

				//横向きの場合はパーティクルの長さを短くしておき、射線と合わせる
				//パーティクルが当たり判定より長くないと、こちらに進むってくることを先読みされてしまうため
				//ちょっとだけ長めにとっておく。
				if(dir == BomType.DIR_TYPE.LEFT || dir == BomType.DIR_TYPE.RIGHT) {
					// Horizontal beams get a 1.2 s lifetime and vertical ones 1.35 s, so the
					// visible beam matches the three-cell reach in each orientation while staying
					// slightly longer than the hit boxes.
					m_particleSystem.startLifetime = 1.2f;
				} else {
					// Vertical firing uses the longer lifetime.
					m_particleSystem.startLifetime = 1.35f;
				}

				//パーティクルの再生を開始する
				m_particleSystem.Play();

				//音を鳴らす
				BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_TANK_FIRE);
				// First run only starts playback; later runs count time.
				return false;
			}

			//待機時間に達していなければ無限ループする
			if(fExecSec < waitTime) {
				// Keeps firing until attackTime has passed.
				return false;
			}
			
			//パーティクルの再生を終了する
			m_particleSystem.Stop();
			
			//攻撃状態解除
			SetDarkScreenLightEnable(false);
			
			//クールタイムを作る
			m_taskManager.Add((int)TASK_TYPE.COOL_TIME, new LORBERIA.TaskManager.Task(Task_CheckCoolTime));
			
			//終了
			return true;
		}
		
		/// <summary>
		/// 攻撃終了
		/// </summary>
		private bool Task_AttackEnd(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			//各イベントを処理する
			var ret = ExecuteEvent();
			// A kill replaces the whole sequence; finish.
			if(ret == true) {
				//次の処理が行われる場合は抜けるだけで良い
				return true;
			}

			//アニメーションのロックを解除する
			if(m_animCtrl != null) {
				// Releases the lock set by the attack tasks so movement animation can resume.
				m_animCtrl.SetLock(false);
				// Refreshes the animation right away so the sprite leaves the attack pose.
				m_animCtrl.ChangeAnimation(false);
			}
			// One-shot task; the queued Task_AiStateMain follows.
			return true;
		}
		
		/// <summary>
		/// 攻撃範囲内の爆弾を誘爆させる
		/// </summary>
		private bool Task_BombAttackCheck(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			//マップを取得する
			Map map = BomGameEngine.GetCommonWork().Map;


			//有効になっている所を取り出して爆発してなかったら、爆発させる
			foreach(var damage in m_damageList) {
				
				//無効なら飛ばす
				if(!damage.enabled) {
					// Only boxes switched on by Task_SetDamageEnable count, so bombs are hit only
					// during their live window.
					continue;
				}
				
				// Uses the box's own cell, so each live cell is checked separately.
				var cell = map.GetCell(damage.GetCellPosition());
				
				//ナルなら飛ばす
				if(cell == null) {
					// A box outside the map has no cell.
					continue;
				}
				
				//爆弾を取得する
				Bomb bomb = cell.GetUnit<Bomb>();
				
				//ナルなら飛ばす
				if(bomb == null) {
					// Cells without a bomb are ignored.
					continue;
				}
				
				//誘爆させる
				bomb.Explosion(bomb.GetParam().pow, true);
			}
			
			//終了
			return false;
		}
		
		/// <summary>
		/// 死亡処理
		/// </summary>
		private bool Task_AiStateDead(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			// Runs in three phases keyed on nExecNum: stop particles, start the death animation,
			// then wait and destroy.
			lock(this) {
				// Phase 1: stops and hides the beam.
				if(nExecNum == 1) {

					//パーティクルが存在する場合は処理を止める
					if(m_particleSystem != null) {
						// Stops any beam in progress, since the attack tasks were removed.
						m_particleSystem.Stop();

						//オブジェクトも無効にする
						m_particleSystem.gameObject.SetActive(false);
					}
					// Continues to phase 2 next frame.
					return false;
				}
				else if(nExecNum == 2) {
					//本処理は2回目のみ実行

					//ダークスクリーンライトを無効にする
					SetDarkScreenLightEnable(false);
					
					//死にモーションした後、Destroyする
					m_animCtrl.PlayDead();
					// Locked so nothing can replace the death animation.
					m_animCtrl.SetLock(true);
					
					//当たり判定オブジェクトを無効にしておく
					SetDamageEnableAll(false);
						
					//通常色に戻しておく
					SetGraphicsColor(Color.white);
					
					//当たり判定をすべて無効にしておく
					SetCollisionEnableAll(false);
					// Continues to the wait phase.
					return false;
				}
						
				//アニメーション終了待機
				if(!m_animCtrl.IsAnimationFinished(false)) {
					// Waits for the death motion to finish before destroying.
					return false;
				}
					
				//破壊終了
				DestroyUnitGameObject();
				
				//終了
				return true;
			}
		}
		
		/// <summary>
		/// クールタイム
		/// </summary>
		private bool Task_CheckCoolTime(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			// The same task object serves as both the spawn delay and the post-attack delay; the
			// COOL_TIME category empties once coolTime seconds pass.
			if(fExecSec < GetStatus().coolTime) {
				// Keeps the category non-empty, which blocks attacks in Task_AiStateMain.
				return false;
			}
			
			//終了
			return true;
		}
	}
}
