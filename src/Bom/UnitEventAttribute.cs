using UnityEngine;

namespace Bom
{
	/// <summary>
	/// イベントアトリビュート
	/// </summary>
	public class UnitEventAttribute : GameUnit
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public UnitEventAttribute()
		{
		}

		/// <summary>
		/// 開始チェック
		/// </summary>
		/// <returns>開始条件を満たした場合true</returns>
		public virtual bool CheckStart()
		{
			// Defaults to true, so an attribute that doesn't override this never holds back the
			// start.
			return true;
		}

		/// <summary>
		/// 実行中チェック
		/// </summary>
		/// <returns>実行条件を満たしている場合true</returns>
		public virtual bool CheckActive()
		{
			// Same for CheckActive: without an override the event is never blocked.
			return true;
		}

		/// <summary>
		/// 開始前
		/// </summary>
		public virtual void OnEventStart()
		{
			// @EVENT
		}
		
		/// <summary>
		/// 開始
		/// </summary>
		public virtual void OnEventStarted()
		{
			// @EVENT
		}
		
		/// <summary>
		/// 更新
		/// </summary>
		public virtual void OnEventUpdate()
		{
			// @EVENT
		}
		
		/// <summary>
		/// 終了
		/// </summary>
		public virtual void OnEventFinish()
		{
			// @EVENT
		}
		
		/// <summary>
		/// 破棄
		/// </summary>
		public virtual void OnEventDestroy()
		{
			// @EVENT
		}

		/// <summary>
		/// メッセージ
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="obj">オブジェクト</param>
		public virtual void OnEventMessage(string message, object obj)
		{
			// @EVENT
		}

		/// <summary>
		/// 構築
		/// </summary>
		/// <param name="type">ユニットSubType</param>
		protected override void Construct(BomType.UNIT_TYPE type)
		{
			// Old attributes set to CORE are built as EVENT.
			if (type == BomType.UNIT_TYPE.CORE) {
				// 互換性　SubType自動変換　※ユニットのインスペクター設定別物を使っているのは防げないが新規作成から新しいものを使ってくれれば問題ない
				type = BomType.UNIT_TYPE.EVENT;
			}

			base.Construct(type);
		}

		/// <summary>
		/// 本体イベントユニットを取得
		/// </summary>
		/// <returns>イベントユニット</returns>
		protected UnitEvent GetUnitEvent()
		{
			GameObject parentObj = GetUnitMainObject();
			if (parentObj == null) {
				return null;
			}
			
			// Null when there is no main object or it carries no UnitEvent.
			UnitEvent unitEvent = parentObj.GetComponent<UnitEvent>();
			if (unitEvent == null) {
				return null;
			}
			
			return unitEvent;
		}
	}
}
