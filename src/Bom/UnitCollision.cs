/*
 * Relays 2D trigger contacts to the unit's GameUnit components. Start gathers every GameUnit on
 * the unit's main object. Each Send* method checks the type filter and then hands each target a
 * UnitCollisionData that pairs this collision with the other object's UnitCollision. Other helpers
 * switch physics contacts with registered collision units on or off, force an enter event, and
 * enable or disable colliders.
 */
using UnityEngine;
using System.Collections;

namespace Bom
{
	/// <summary>
	/// 衝突データ
	/// </summary>
	public struct UnitCollisionData
	{
		/// <summary>
		/// ユニットコリジョン
		/// </summary>
		public UnitCollision myUnitCol;

		/// <summary>
		/// ユニットコリジョン
		/// </summary>
		public UnitCollision hitUnitCol;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="myCol">ユニットコリジョン</param>
		/// <param name="hitCol">ユニットコリジョン</param>
		public UnitCollisionData(UnitCollision myCol, UnitCollision hitCol)
		{
			myUnitCol = myCol;
			hitUnitCol = hitCol;
		}
	}

	/// <summary>
	/// ゲームユニットコリジョン
	/// </summary>
	public class UnitCollision : GameUnit
	{
		/// <summary>
		/// ターゲットリスト
		/// </summary>
		[SerializeField]
		protected GameUnit[] m_targetList;

		/// <summary>
		/// コリジョンタイプフィルタ
		/// </summary>
		[SerializeField]
		protected string[] m_collisionTypeFilter;
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public UnitCollision()
		{
		}

		/// <summary>
		/// 開始処理
		/// </summary>
		protected override void Start()
		{
			base.Start();

			GameObject unitObj = GetUnitMainObject();
			if (unitObj == null) {
				return;
			}

			// Overwrites any list set in the inspector; when the main object is null, the
			// serialized list is kept.
			m_targetList = unitObj.GetComponents<GameUnit>();
		}

		/// <summary>
		/// ユニットとの衝突判定（TRIGGER 開始）
		/// </summary>
		/// <param name="hitObj">Hit対象</param>
		protected void SendUnitCollisionEnter2D(GameObject hitObj)
		{
			if (m_targetList == null) {
				return;
			}
			
			if (!IsEnableType(hitObj)) {
				return;
			}
			
			lock (this) {
				for (int i=0; i<m_targetList.Length; i++) {
					// The lookup repeats for each target; if the other object has no
					// UnitCollision, no target is notified.
					UnitCollision hitUnitCol = hitObj.GetComponent<UnitCollision>();
					if (hitUnitCol == null) {
						continue;
					}
					
					// Both this collision and the other one are locked while each handler runs.
					lock (hitUnitCol) {
						m_targetList[i].OnUnitCollisionEnter2D(new UnitCollisionData(this, hitUnitCol));
					}
				}
			}
		}

		/// <summary>
		/// ユニットとの衝突判定（TRIGGER 継続）
		/// </summary>
		/// <param name="hitObj">Hit対象</param>
		protected void SendUnitCollisionStay2D(GameObject hitObj)
		{
			if (m_targetList == null) {
				return;
			}
			
			if (!IsEnableType(hitObj)) {
				return;
			}
			
			lock (this) {
				for (int i=0; i<m_targetList.Length; i++) {
					UnitCollision hitUnitCol = hitObj.GetComponent<UnitCollision>();
					if (hitUnitCol == null) {
						continue;
					}
					
					lock (hitUnitCol) {
						m_targetList[i].OnUnitCollisionStay2D(new UnitCollisionData(this, hitUnitCol));
					}
				}
			}
		}

		/// <summary>
		/// ユニットとの衝突判定（TRIGGER 終了）
		/// </summary>
		/// <param name="hitObj">Hit対象</param>
		protected void SendUnitCollisionExit2D(GameObject hitObj)
		{
			if (m_targetList == null) {
				return;
			}
			
			if (!IsEnableType(hitObj)) {
				return;
			}

			lock (this) {
				for (int i=0; i<m_targetList.Length; i++) {
					UnitCollision hitUnitCol = hitObj.GetComponent<UnitCollision>();
					if (hitUnitCol == null) {
						continue;
					}

					lock (hitUnitCol) {
						m_targetList[i].OnUnitCollisionExit2D(new UnitCollisionData(this, hitUnitCol));
					}
				}
			}
		}
		
		/// <summary>
		/// すべての衝突状態を設定
		/// </summary>
		/// <param name="enable">衝突状態スイッチ</param>
		public void SetAllCollisionTypeSwitch<ColType>(bool enable) where ColType : GameUnit
		{
			CommonWork work = BomGameEngine.GetCommonWork();
			// Only collision-type units of type ColType are affected; work and its unit container
			// are used without a null check.
			System.Collections.Generic.IList<GameUnit> colList = work.UnitContainer.GetTypeListFilter<ColType>(BomType.UNIT_TYPE.COLLISION);
			
			foreach (GameUnit eCol in colList) {
				if (eCol == null) {
					continue;
				}
				
				// IgnoreCollision receives the negation: enable true lets the pair collide again,
				// and false makes them ignore each other.
				Physics2D.IgnoreCollision(GetCollider2D(), eCol.GetCollider2D(), !enable);
			}
		}
		
		/// <summary>
		/// 衝突判定を実行
		/// </summary>
		/// <param name="col">衝突コリジョン</param>
		/// <remarks>OnTriggerEnter2Dを強制的に呼び出し</remarks>
		public void HitCollision(Collider2D col)
		{
			// Goes through the same filter and target loop as a real enter event.
			SendUnitCollisionEnter2D(col.gameObject);
		}
		
		/// <summary>
		/// コリジョンの状態を設定
		/// </summary>
		/// <param name="enable">コリジョンのON/OFFスイッチ</param>
		public void SetCollisionEnable(bool enable)
		{
			// Covers colliders on this object as well as on its children; this overload leaves out
			// inactive child objects.
			Collider2D[] colList = GetComponentsInChildren<Collider2D>();
			foreach (Collider2D col in colList) {
				col.enabled = enable;
			}
		}

		/// <summary>
		/// ターゲットコンポーネントのリストを取得
		/// </summary>
		/// <returns>ターゲットリスト</returns>
		protected GameUnit[] GetTargetList()
		{
			return m_targetList;
		}

		/// <summary>
		/// 判定種類の有効性を検査
		/// </summary>
		/// <returns>判定対象の場合true</returns>
		protected bool IsEnableType(GameObject hitObj)
		{
			// A missing or empty filter accepts every object.
			if (m_collisionTypeFilter == null || m_collisionTypeFilter.Length == 0) {
				return true;
			}
			
			// 相手の要素コンポーネントを合致
			UnitCollision[] hitUnitCols = hitObj.GetComponents<UnitCollision>();
			foreach (string eType in m_collisionTypeFilter) {
				// Example: a filter entry Wall becomes Bom.Wall, which matches only a
				// UnitCollision whose runtime type is exactly Bom.Wall; a subclass has a different
				// type name and does not match.
				string typeDetail = "Bom." + eType;
				foreach (UnitCollision eCol in hitUnitCols) {
					if (typeDetail.Equals(eCol.GetType().ToString())) {
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// 構築
		/// </summary>
		/// <param name="type">ユニットSubType</param>
		protected override void Construct(BomType.UNIT_TYPE type)
		{
			// CORE is converted to COLLISION before the base class sees it.
			if (type == BomType.UNIT_TYPE.CORE) {
				// 互換性　SubType自動変換　※ユニットのインスペクター設定別物を使っているのは防げないが新規作成から新しいものを使ってくれれば問題ない
				type = BomType.UNIT_TYPE.COLLISION;
			}

			base.Construct(type);
		}
	}
}
