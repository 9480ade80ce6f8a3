/*
 * Starts and stops a Google Analytics V4 component according to two saved flags. The ga flag is
 * the user's setting and the gas flag is a server-side stop. Enable instantiates the analytics
 * prefab under the parent given to Initialize only when ga is on and gas is off, then starts a
 * session and sets the user id. Disable ends the session and destroys the object. The static
 * m_googleAnalytics reference is both the handle and the "enabled" state, so it is shared across
 * all instances, and every logging call does nothing while it is null.
 */
using UnityEngine;
using LORBERIA;

namespace Bom
{
	public class GAManager : SystemBase
	{
		public GameObject m_parentObj;
		/// <summary>
		/// Computed once, when the type is first used.
		/// </summary>
		public static readonly string GA_PATH = BomType.ASSET_BUNDLES.BOOT.GetPrefabPath ("GoogleAnalyticsV4Release");

		/// <summary>
		/// Non-null exactly while analytics is running. GetEnable reports this.
		/// </summary>
		public static GoogleAnalyticsV4 m_googleAnalytics = null;

		public void Initialize(GameObject parentObj)
		{
			m_parentObj = parentObj;
			Enable();
		}

		public void Terminate()
		{
			Disable ();
			m_parentObj = null;
		}

		public void Enable(BomSequenceBase sequence = null)
		{
			//すでに有効の場合は何もしない
			if (m_googleAnalytics != null) {
				return;
			}
			SaveData saveData = BomGameEngine.GetCommonWork ().SaveData;
			//設定が有効になっていない場合は何もしない
			if (!saveData.ga) {
				return;
			}
			//サーバー側からの送信コールバックでOFFになっていた場合は何もしない
			if (saveData.gas) {
				return;
			}
			//ガ始動
			var obj = BomGameEngine.GetInstance ().GetResourceManager ().Instantiate (GA_PATH, m_parentObj);
			if (obj == null) {
				return;
			}
			obj.name = "GoogleAnalytics";
			var ga = obj.GetComponent<GoogleAnalyticsV4> ();
			// The instance is destroyed when the component is missing, so no analytics object is
			// left without a handle.
			if (ga == null) {
				Object.Destroy (obj);
				return;
			}
			m_googleAnalytics = ga;

			//バンドルバージョン
			m_googleAnalytics.bundleVersion = GetUtility.GetVersionNameWithServerName();
			m_googleAnalytics.StartSession();

			//ユーザーIDの更新
			EnableUserId();

			// Logs the current screen immediately, so a sequence already on screen when analytics
			// is enabled is still recorded.
			if (sequence != null) {
				LogSequence (sequence);
			}
		}

		public void Disable()
		{
			//無効の場合は何もしない
			if (m_googleAnalytics == null) {
				return;
			}
			//ガ停止
			m_googleAnalytics.StopSession();
			Object.Destroy (m_googleAnalytics.gameObject);
			m_googleAnalytics = null;
		}

		public void SetEnable(bool enabled, BomSequenceBase sequence = null)
		{
			//設定を更新
			SaveData saveData = BomGameEngine.GetCommonWork ().SaveData;
			// Saves only when the value changes. Enable still checks gas, so SetEnable(true)
			// stores ga but stays off while the server stop is set.
			if (saveData.ga != enabled) {
				saveData.ga = enabled;
				saveData.Save ();
			}
			if (enabled) {
				//有効にする
				Enable (sequence);
			} else {
				//無効にする
				Disable ();
			}
		}

		public bool GetEnable()
		{
			return m_googleAnalytics != null;
		}

		public bool GetSending()
		{
			// True only when the instance exists and its component is enabled, which SetSending
			// toggles without ending the session.
			return m_googleAnalytics != null && m_googleAnalytics.enabled;
		}


		//終了シーケンスで使われているのを流用なので
		//もし機能を使う場合は改めて関数名を変える
		public void SetServerStop(bool isStop)
		{
			SaveData saveData = BomGameEngine.GetCommonWork ().SaveData;
			// Nothing happens unless the flag changes. Clearing the stop calls Enable, which still
			// requires ga to be on.
			if (saveData.gas != isStop) {
				saveData.gas = isStop;
				saveData.Save ();
				if (isStop) {
					Disable ();
				} else {
					Enable ();
				}
			}
		}

		public void SetSending(bool isSending)
		{
			if (m_googleAnalytics != null && m_googleAnalytics.enabled != isSending) {
				m_googleAnalytics.enabled = isSending;
			}
		}

		public void LogSequence(BomSequenceBase sequence)
		{
			string sequenceTitle = sequence.ToString();

			// GameSequenceの場合は、対戦タイプを付加.
			if( sequence is GameSequence ) {
				GetUtility.BattleDesc bdata = GetUtility.GetNowBattleDesc();
				// For a GameSequence with type name T, the title becomes the sequence's ToString()
				// followed by "[T]".
				sequenceTitle = string.Format("{0}[{1}]", sequenceTitle, bdata.typeName);
			}

			LogScreen(sequenceTitle);
		}

		//対戦開始イベント送信
		public void LogBeginBattleEvent()
		{
			//送信データ作成
			GetUtility.BattleDesc battleInfo = GetUtility.GetNowBattleDesc();
			// For type name T, the category is "BeginBattle[T]", the action is the scene name, the
			// label is empty and the value is 0.
			string category = string.Format ("BeginBattle[{0}]", battleInfo.typeName);
			string action = battleInfo.sceneName;
			//イベント送信
			LogEvent (category, action, string.Empty, 0);
		}

		//ガにユーザーIDを送信する
		public void EnableUserId()
		{
			if (m_googleAnalytics != null) {
				UserAuthData userAuthData = BomGameEngine.GetCommonWork().ServerData.userAuthData;

				string userId = userAuthData.GetPlayerIdString ();
				if (!string.IsNullOrEmpty (userId)) {
					m_googleAnalytics.SetUserIDOverride (userId);
				}
			}
		}

		public void Dispatch()
		{
			if (m_googleAnalytics != null) {
				m_googleAnalytics.DispatchHits ();
			}
		}

		private void LogScreen(string title)
		{
			if (m_googleAnalytics != null) {
				m_googleAnalytics.LogScreen (title);
			}
		}

		private void LogEvent(string category, string action, string label, long value)
		{
			if (m_googleAnalytics != null) {
				m_googleAnalytics.LogEvent (category, action, label, value);
			}
		}

	}
}
