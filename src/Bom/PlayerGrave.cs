/*
 * Grave gimmick that remembers which player created it and shows face icons above itself. Awake
 * queues Task_Initialize, and Update runs it every frame until it succeeds; after that, when not
 * paused, Update runs the STATE queue. Initialization snaps the grave to its cell centre and
 * instantiates the FaceIcon_Top effect prefab under the configured icon point, and PlayIcon
 * forwards to the ChatIconEffect found on that instance. Ownership is stored as the player's hash
 * code by SetPlayer and compared by IsPlayer.
 */
using System;
using UnityEngine;


namespace Bom {
	/// <summary>
	/// プレイヤーのお墓クラス
	/// </summary>
	public class PlayerGrave : Gimmick {
		/// <summary>
		/// プレイヤーのピボット情報用
		/// </summary>
		[Serializable]
		public class PlayerPivotData {
			/// <summary>
			/// If left unset, the icon is not reparented and stays where InstantiateChild2D placed
			/// it.
			/// </summary>
			public GameObject iconPoint;	//!< アイコンを表示するポイント
		};

		/// <summary>
		/// タスク識別子
		/// </summary>
		private enum TASK_TYPE {
			INITIALIZE	= 0,				///< 初期化
			STATE,							///< 状態
			MAX_NUM,
		};

		/// <summary>
		/// [editable]
		/// プレイヤーのピボット情報
		/// </summary>
		[SerializeField] private PlayerPivotData m_pivotData = new PlayerPivotData();

		/// <summary>
		/// Stays 0 until SetPlayer receives a non-null player.
		/// </summary>
		private int m_playerHash = 0;							///< このお墓を作ったプレイヤーのハッシュ
		private ChatIconEffect m_chatIcon = null;				///< チャットアイコンオブジェクト
		private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager( 10, 50, 1000 );

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public PlayerGrave() {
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

			return;
		}

		/// <summary>
		/// とりあえずオーバーライドしとく
		/// </summary>
		protected override void Update() {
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
				for ( int i = 1, iMax = (int)TASK_TYPE.MAX_NUM; i < iMax; ++i ) {
					m_taskManager.Execute( i );
				}

				return;
			}
		}

		/// <summary>
		/// このお墓を作ったプレイヤーを登録
		/// </summary>
		/// <param name="player">お墓を作ったプレイヤーインスタンス</param>
		public void SetPlayer( Player player ) {
			if ( player == null ) {
				return;
			}

			// Only the hash code is kept, not a reference to the player.
			m_playerHash = player.GetHashCode();
			return;
		}

		/// <summary>
		/// お墓作成者のチェック
		/// </summary>
		/// <param name="player">チェックしたいプレイヤーインスタンス</param>
		/// <returns>true : 登録したプレイヤーである / false : 登録したプレイヤーではない</returns>
		public bool IsPlayer( Player player ) {
			if ( player == null ) {
				return false;
			}

			return	( m_playerHash == player.GetHashCode() ) ? true : false;
		}

		/// <summary>
		/// 指定した顔アイコンに入れ替える
		/// </summary>
		/// <param name="faceId">表示したい顔アイコンの指定</param>
		public void PlayIcon( int faceId ) {
			// Does nothing before initialization, or when the prefab or its ChatIconEffect was not
			// found.
			if ( m_chatIcon == null ) {
				return;
			}

			m_chatIcon.PlayIcon( faceId );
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
				// Map not ready; Update retries next frame.
				return false;
			}
			Map	rMap = rCommon.Map;

			//
			// 配置情報を元にマス目中央に配置
			//
			MapCell.Position cellPos = GetCellPosition();
			SetCorePosition( rMap.GetCellCenterWorldPos(cellPos) );

			// リソースマネージャ取得
			var resourceManager = BomGameEngine.GetInstance().GetResourceManager();

			//
			// アイコンを生成
			//
			var iconInstance = resourceManager.LoadAsset(
				BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("FaceIcon_Top")
			) as GameObject;

			// A missing asset is tolerated: the grave still finishes initialization, only without
			// an icon.
			if ( iconInstance != null ) {
			    GameObject back = InstantiateChild2D(
					iconInstance, Vector3.zero
				);

				if ( back != null ) {
					if ( m_pivotData.iconPoint != null ) {
						back.transform.parent = m_pivotData.iconPoint.transform;
					}

					// A zero local position puts the icon exactly on the pivot once reparented.
					back.transform.localPosition = Vector3.zero;
					m_chatIcon = back.GetComponent<ChatIconEffect>();
				}
			}

			InitializeFinished();
			return true;
		}
	}

};
