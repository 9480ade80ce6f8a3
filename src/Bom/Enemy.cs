/*
 * Provides the base for enemy units: it stores the enemy type and level, maps a type to a prefab
 * name, and holds off its own setup until the game starts. InitGameUnit queues a private
 * INITIALIZE task, and Update runs it each frame. The task ends only once the map exists and
 * PlayData reports the game as started. Subclasses such as Dorimogura wait on it through
 * IsEnemyBaseInitialized. On death the unit throws a large coin from its cell and plays its body's
 * destroy sound.
 */
using UnityEngine;

using LORBERIA;

namespace Bom
{
	public class Enemy : Character
	{
		private enum TASK_TYPE
		{
			INITIALIZE,
			MAX_NUM,
		}

		/// <summary>
		/// Serialized per instance. Subclasses such as Dorimogura read enemyLevel to choose their
		/// level tuning.
		/// </summary>
		[System.Serializable]
		protected class EnemyParam
		{
			public BomType.ENEMY_TYPE enemyType;
			public int enemyLevel = 1;
		}
		// メンバー変数
		[SerializeField] protected EnemyParam m_enemyBaseParam = new EnemyParam();
		/// <summary>
		/// Private to Enemy; subclasses keep their own queues, so this one holds only the
		/// initialization task.
		/// </summary>
		TaskManager m_taskManager = new TaskManager( 10, 50, 1000 );

		/// <summary>
		/// The enum value indexes ENEMY_PREFAB_NAME_LIST directly; a value past its end gives
		/// string.Empty.
		/// </summary>
		public static string GetPrefabName( BomType.ENEMY_TYPE type )
		{
			int nIndex = (int)type;
			if( ENEMY_PREFAB_NAME_LIST.Length <= nIndex ){
				return string.Empty;
			}
			return ENEMY_PREFAB_NAME_LIST[nIndex];
		}

		// リソースの名前リスト
		static readonly string[] ENEMY_PREFAB_NAME_LIST = new string[]{
			"en00_Barom",
			"en01_Pass",
			"en02_Daru",
			"en03_Dogun",
			"en04_Handy",
			"en05_Matango",
			"en06_Gasin",
			"en07_Shoberun",
			"en08_Sparky",
			"en09_Bakuda",
			"en10_BakudaRed",
			"en11_Kururin",
			"en12_Senshan",
			"en13_Senshan2",
			"en14_Dorimogura",
			"en15_Kondoria",
			"en16_Bobo",
			"en17_Nezura",
			"en18_MetalX",
			"en19_Dogun2",
			"en20_SuperSparky",
			"en21_Bonus",
		};

		public static readonly Color ANGER_COLOR = new Color( 1.0f, 0.4f, 0.4f );

		protected override void Awake()
		{
			base.Awake();
		}

		protected override void Start()
		{
			base.Start();
		}
		
		protected override void Update()
		{
			base.Update();

			// While initialization is still pending, nothing else runs this frame.
			if( !m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) ){
				m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE );
				return;
			}
			
			if( IsPause() ){
				return;
			}

			const int TASK_MAX = (int)TASK_TYPE.MAX_NUM;
			for( int task = 1; task < TASK_MAX; task ++ ){
				m_taskManager.Execute( task );
			}
		}

		//----------------------------------------------------------
		/*!
			@brief	パーツ同士の当たり判定通知
			@retval	なし
		*/
		//----------------------------------------------------------
		public override void OnUnitCollisionEnter2D( UnitCollisionData colData )
		{
			base.OnUnitCollisionEnter2D( colData );
		}

		//----------------------------------------------------------
		/*!
			@brief	メンバー物を初期化
			@param	なし
			@retval	なし
		*/
		//----------------------------------------------------------
		public override void InitGameUnit()
		{
			base.InitGameUnit();
			// Until this task ends, IsEnemyBaseInitialized stays false and subclass initialization
			// keeps waiting.
			m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, Task_Initialize );

			SystemEffect.EndEffectAll( gameObject );
		}

		//----------------------------------------------------------
		/*!
			@brief	ユニットをリセット
			@param	なし
			@retval	なし
			@note	念のためリセットできるように
		*/
		//----------------------------------------------------------
		public override void ResetGameUnit()
		{
			base.ResetGameUnit();
			SystemEffect.EndEffectAll( gameObject );

			// Brings back the collisions and graphics that a death sequence, such as Dorimogura's
			// Task_AiStateDead, may have switched off.
			SetCollisionEnableAll( true );
			SetGraphicsEnable( true );

			m_taskManager.RemoveAll();
		}

		//----------------------------------------------------------
		/*!
			@brief	死んだときのコールバック
			@param	killerUnit	殺したユニット
			@retval	なし
		*/
		//----------------------------------------------------------
		public override void CallbackCharacterDead( GameUnit killerUnit )
		{
			lock( this ){
				base.CallbackCharacterDead( killerUnit );

				CommonWork commonWork = BomGameEngine.GetCommonWork();
				if( commonWork == null ){
					return;
				}

				// The coin is created at the cell under the core position. It is then removed from
				// the map's elements before Throw launches it from the unit's cell with a random
				// value from 0.2 to 0.5.
				Item coin = Item.CreateItemCell( BomType.ITEM_TYPE.COIN_BIG, commonWork.Map.GetCellPos( GetCorePosition() ) );
				if( coin != null ){
					commonWork.Map.RemoveElement( coin );
					coin.Throw( GetCellPosition(), UnityEngine.Random.Range( 0.2f, 0.5f ), 2, 0.5f );
				}

				SetPositionZ( -45.0f );
				BomGameEngine.GetInstance().GetSoundEngine().Play( GetMainBody().GetSoundInfo().destroy );
			}
		}

		protected override void Construct( BomType.UNIT_TYPE type )
		{
			// NON falls back to ENEMY, so the unit registers as an enemy unless a subclass passes
			// another type.
			if( type == BomType.UNIT_TYPE.NON ){
				type = BomType.UNIT_TYPE.ENEMY;
			}

			base.Construct( type );
		}

		//----------------------------------------------------------
		/*!
			@brief	敵のタイプを取得
			@retval	敵の種類
		*/
		//----------------------------------------------------------
		public BomType.ENEMY_TYPE GetEnemyType()
		{
			return m_enemyBaseParam.enemyType;
		}

		//----------------------------------------------------------
		/*!
			@brief	スピードを変更
			@param	speed	変更後のスピード
			@retval	なし
		*/
		//----------------------------------------------------------
		public virtual void SetSpeed( float speed )
		{
		}

		//----------------------------------------------------------
		/*!
			@brief	スピードを取得
			@param	なし
			@retval	移動スピード
		*/
		//----------------------------------------------------------
		public virtual float GetSpeed()
		{
			return 1.0f;
		}

		//----------------------------------------------------------
		/*!
			@brief	敵レベルを変更
			@param	level	変更後のレベル
			@retval	なし
		*/
		//----------------------------------------------------------
		public void SetEnemyLevel( int level )
		{
			m_enemyBaseParam.enemyLevel = level;
		}

		//----------------------------------------------------------
		/*!
			@brief	初期化済みかどうか
			@param	なし
			@retval	true：初期化済み
		*/
		//----------------------------------------------------------
		protected bool IsEnemyBaseInitialized()
		{
			// True once the initialization task has finished, or if it was never queued.
			return m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE );
		}

		//----------------------------------------------------------
		/*!
			@brief	視線にターゲットがあるかチェックする
			@param	targetPos	ターゲットのセル位置
			@param	range	視線範囲
			@retval	true：視線範囲内にターゲットがある
		*/
		//----------------------------------------------------------
		protected bool IsFireLineEnable( MapCell.Position targetPos, int range = 99 )
		{
			Vector3 dir = GetCharacterDir();
			MapCell.Position playerPos = GetCellPosition();

			// Only the current facing direction is checked; range defaults to 99.
			return IsUtility.IsFireLineEnable( playerPos, targetPos, new Vector3[]{ dir }, range );
		}

		bool Task_Initialize( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// Returning false keeps the task queued until the map exists and the game has started.
			if( IsInitialized() ){
				return true;
			}

			CommonWork commonWork = BomGameEngine.GetCommonWork();
			if( commonWork == null || commonWork.Map == null ){
				return false;
			}
			if( commonWork.PlayData == null || !commonWork.PlayData.isGameStart ){
				return false;
			}

			return true;
		}
	}
}
