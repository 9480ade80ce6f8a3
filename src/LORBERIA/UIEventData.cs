using UnityEngine;
using UnityEngine.EventSystems;

namespace LORBERIA
{
	/// <summary>UIイベントデータ</summary>
	/// <description>UIで発生したイベントの情報を集約するクラスです</description>
	public class UIEventData
	{
		/// <summary>イベント種類</summary>
		public UIEvent ev;
		/// <summary>イベント発生オブジェクト</summary>
		public UIComponent sender;
		/// <summary>メッセージ</summary>
		public string message = null;
		/// <summary>Unity UGUIのイベント情報データ</summary>
		public BaseEventData baseEventData = null;

	}// UIEventData
}
