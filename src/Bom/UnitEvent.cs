/*
 * Runs an event unit whose behavior is split between overridable hooks on itself and
 * UnitEventAttribute components under its attribute object. Start collects the attributes and
 * sends the pre-start notice. Update waits until every attribute's CheckStart passes, starts the
 * event, and then runs the update hooks in each frame where every CheckActive passes. Each notice
 * goes first to the unit and then to each non-null attribute in array order. FinishEvent sends the
 * finish hooks and destroys the main object, and OnDestroy sends the destroy hooks.
 */
using LORBERIA;
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// イベントユニット
	/// </summary>
	public class UnitEvent : GameUnit
	{
		/// <summary>
		/// イベント初期化フラグ
		/// </summary>
		protected bool m_InitializeEvent;

		/// <summary>
		/// 開始済みフラグ
		/// </summary>
		private bool m_isStarted;
		
		/// <summary>
		/// アトリビュートリスト
		/// </summary>
		private UnitEventAttribute[] m_attributes;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public UnitEvent()
		{
		}

		/// <summary>
		/// 開始処理
		/// </summary>
		protected override void Start()
		{
			base.Start();
			
			// アトリビュートの取得
			GameObject attributeObj = GetUnitAttributeObject();
			// The false argument leaves out attributes on inactive objects, and the array is only
			// filled here, so attributes added later receive no notices.
			if (attributeObj != null) {
				// アトリビュートを取得
				m_attributes = attributeObj.GetComponentsInChildren<UnitEventAttribute>(false);

			}
			
			// イベントチェック前の通知
			OnEventStart();
			
			// 属性への通知
			if (m_attributes != null && m_attributes.Length > 0) {
				foreach (UnitEventAttribute attr in m_attributes) {
					if (attr != null) {
						attr.OnEventStart();
					}
				}
			}
		}
		
		/// <summary>
		/// 更新処理
		/// </summary>
		protected override void Update()
		{
			base.Update();
			
			// イベント開始チェック
			if (!m_isStarted) {
				if (m_attributes != null && m_attributes.Length > 0) {
					foreach (UnitEventAttribute attr in m_attributes) {
						if (attr != null) {
							// One attribute whose CheckStart returns false ends Update for this
							// frame, including the update hooks, and the check repeats next frame;
							// with no attributes, the event starts on the first Update.
							if (!attr.CheckStart()) {
								return;
							}
						}
					}
				}
				
				// StartEvent sets m_isStarted and sends the started hooks, and the flag keeps this
				// block from running again.
				StartEvent();
				m_isStarted = true;
			}
			
			// イベント実行可能チェック
			if (m_attributes != null && m_attributes.Length > 0) {
				foreach (UnitEventAttribute attr in m_attributes) {
					if (attr != null) {
						// After the start, any attribute that reports inactive skips that frame's
						// update hooks without ending the event.
						if (!attr.CheckActive()) {
							return;
						}
					}
				}
			}
			
			// 本体への通知
			OnEventUpdate();
			
			// 属性への通知
			if (m_attributes != null && m_attributes.Length > 0) {
				foreach (UnitEventAttribute attr in m_attributes) {
					if (attr != null) {
						// 機能
						attr.OnEventUpdate();
					}
				}
			}
		}
		
		/// <summary>
		/// 解放処理
		/// </summary>
		private void OnDestroy()
		{
			// 本体への通知
			OnEventDestroy();
			
			// 属性への通知
			if (m_attributes != null && m_attributes.Length > 0) {
				foreach (UnitEventAttribute attr in m_attributes) {
					if (attr != null) {
						attr.OnEventDestroy();
					}
				}
			}
			
			// The event hooks run before base.OnDestroy is called.
			base.OnDestroy();
		}

		/// <summary>
		/// イベント開始前
		/// </summary>
		protected virtual void OnEventStart()
		{
		}
		
		/// <summary>
		/// イベント開始
		/// </summary>
		protected virtual void OnEventStarted()
		{
		}
		
		/// <summary>
		/// イベント更新
		/// </summary>
		protected virtual void OnEventUpdate()
		{
		}
		
		/// <summary>
		/// イベント終了
		/// </summary>
		protected virtual void OnEventFinish()
		{
		}
		
		/// <summary>
		/// 解放イベント
		/// </summary>
		protected virtual void OnEventDestroy()
		{
		}
		
		/// <summary>
		/// イベントを開始した状態にする（イベント開始していない）
		/// </summary>
		public void StartEvent()
		{
			// Public, so the event can be started from outside before the attribute start
			// conditions pass; a second call does nothing.
			if (m_isStarted) {
				return;
			}
			
			m_isStarted = true;
			
			OnEventStarted();
	
			// 属性への通知
			if (m_attributes != null && m_attributes.Length > 0) {
				foreach (UnitEventAttribute attr in m_attributes) {
					if (attr != null) {
						// 機能
						attr.OnEventStarted();
					}
				}
			}
		}
		
		/// <summary>
		/// イベントを終了し削除する
		/// </summary>
		public void FinishEvent()
		{
			if (!m_isStarted) {
				return;
			}
			
			// The flag is cleared first, so a repeated FinishEvent does nothing.
			m_isStarted = false;

			OnEventFinish();
	
			// 属性への通知
			if (m_attributes != null && m_attributes.Length > 0) {
				foreach (UnitEventAttribute attr in m_attributes) {
					if (attr != null) {
						// 機能
						attr.OnEventFinish();
					}
				}
			}
			
			GameObject mainObj = GetUnitMainObject();
			if (mainObj != null) {
				// The finish hooks are sent before the main object is destroyed.
				Destroy(mainObj);
			}
		}
		
		/// <summary>
		/// イベントメッセージを送信
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="obj">オブジェクト</param>
		public void SendEventMessage(string message, object obj)
		{
			if (m_attributes != null && m_attributes.Length > 0) {
				foreach (UnitEventAttribute attr in m_attributes) {
					if (attr != null) {
						// Messages reach only the attributes, not this unit's own hooks.
						attr.OnEventMessage(message, obj);
					}
				}
			}
		}

		/// <summary>
		/// イベント初期化しているか？
		/// </summary>
		/// <returns>初期化した場合true</returns>
		public bool IsInitializeEvent()
		{
			return m_InitializeEvent;
		}
		
		/// <summary>
		/// 構築
		/// </summary>
		/// <param name="type">ユニットSubType</param>
		protected override void Construct(BomType.UNIT_TYPE type)
		{
			// CORE is converted to EVENT before the base class sees it.
			if (type == BomType.UNIT_TYPE.CORE) {
				// 互換性　SubType自動変換　※ユニットのインスペクター設定別物を使っているのは防げないが新規作成から新しいものを使ってくれれば問題ない
				type = BomType.UNIT_TYPE.EVENT;
			}
			
			base.Construct(type);
		}

		/// <summary>
		/// レベルプレイヤーを取得
		/// </summary>
		/// <returns>LevelPlayer</returns>
		protected LORBERIA.LevelPlayer GetLevelPlayer()
		{
			return BomGameEngine.GetInstance().GetGameLevelFlow().GetLevelPlayer();
		}

		/// <summary>
		/// 現在のシーンブロックの取得
		/// </summary>
		/// <returns>SceneBlock</returns>
		protected LORBERIA.SceneBlock GetCurrentSceneBlock()
		{
			LORBERIA.LevelPlayer levelPlayer = BomGameEngine.GetInstance().GetGameLevelFlow().GetLevelPlayer();
			return levelPlayer.GetCurrentSceneBlock();
		}

		/// <summary>
		/// 親シーンブロックの取得
		/// </summary>
		/// <returns>SceneBlock</returns>
		protected LORBERIA.SceneBlock GetParentSceneBlock()
		{
			// The search starts at the parent, so a SceneBlock on this object itself is not
			// returned; the nearest ancestor is returned first.
			for (Transform parent=transform.parent; parent!=null; parent=parent.parent) {
				LORBERIA.SceneBlock block = parent.gameObject.GetComponent<LORBERIA.SceneBlock>();
				if (block != null) {
					return block;
				}
			}
			
			return null;
		}

		/// <summary>
		/// シーンブロック子生成
		/// </summary>
		/// <param name="prefab">インスタンスになるプレハブ</param>
		/// <param name="pos">生成座標</param>
		protected T InstantiateSceneBlockChild<T>(GameObject prefab, Vector3 pos)
		{
			GameObject newObj = PrefabPool.Instantiate(prefab, pos);
			
			T eComponent = newObj.GetComponent<T>();
			if (eComponent == null) {
				// When the new object has no T component it is passed to Destroy, and the method
				// still continues and returns the result of that lookup.
				Destroy(newObj);
			}

			LORBERIA.SceneBlock block = GetCurrentSceneBlock();
			if (block != null){
				newObj.transform.parent = block.transform;
			}
			else{
				// When there is no current scene block, the new object is destroyed, but the
				// component is still returned.
				Destroy(newObj);
			}
			
			return eComponent;
		}
		
		/// <summary>
		/// シーンブロック子生成　セル配置
		/// </summary>
		/// <param name="prefab">インスタンスになるプレハブ</param>
		/// <param name="cellPos">生成座標 セル</param>
		protected T InstantiateSceneBlockChildCell<T>(GameObject prefab, MapCell.Position cellPos)
		{
			GameObject newObj = InstantiateCell(prefab, cellPos);
			
			T eComponent = newObj.GetComponent<T>();
			if (eComponent == null) {
				Destroy(newObj);
			}

			// Unlike InstantiateSceneBlockChild, a missing scene block leaves the object alive and
			// without a parent.
			LORBERIA.SceneBlock block = GetCurrentSceneBlock();
			if (block != null){
				newObj.transform.parent = block.transform;
			}
			
			return eComponent;
		}
	}
}
