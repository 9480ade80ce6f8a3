using LORBERIA;
using USnd;
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// ゲームユニットサウンド
	/// </summary>
	public class UnitSound : GameUnit
	{
		/// <summary>
		/// タスク種類
		/// </summary>
		private enum TASK_TYPE
		{
			SOUND = 0,
			/// <summary>
			/// Update executes every category below this.
			/// </summary>
			MAX_NUM,
		}
		
		/// <summary>
		/// サウンドデータ
		/// </summary>
		[System.Serializable]
		private class SoundData
		{
			/// <summary>
			/// 再生までの時間
			/// </summary>
			public float playDelay = 0.0f;
			
			/// <summary>
			/// サウンドラベル
			/// </summary>
			[SoundSelector.Label]
			public string label = USndDefine.LabelString.NON;

			/// <summary>
			/// フェードイン時間
			/// </summary>
			public int fadeInTime = -1;
			
			/// <summary>
			/// フェードアウト時間
			/// </summary>
			public int fadeOutTime = -1;
		}

		/// <summary>
		/// メインサウンドデータ
		/// </summary>
		[SerializeField]
		private SoundData m_mainSoundData = new SoundData();

		/// <summary>
		/// 開始時にサウンドを再生する
		/// </summary>
		[SerializeField]
		private bool m_autoPlay = true;
		
		/// <summary>
		/// タスクマネージャ
		/// </summary>
		private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public UnitSound()
		{
		}

		/// <summary>
		/// 開始処理
		/// </summary>
		protected override void Start()
		{
			if (m_autoPlay) {
				// Queued only when autoPlay is on; the delay goes in as the task parameter that
				// Task_Play reads.
				m_taskManager.Add((int)TASK_TYPE.SOUND, Task_Play, m_mainSoundData.playDelay, false);
			}
		}

		/// <summary>
		/// 1Frame更新
		/// </summary>
		protected override void Update()
		{
			for (int i=0, iMax=(int)TASK_TYPE.MAX_NUM; i<iMax; i++) {
				m_taskManager.Execute(i, true);
			}
		}

		/// <summary>
		/// 破棄
		/// </summary>
		protected override void OnDestroy()
		{
			// Pending delayed plays are dropped first, so none can start after the stop.
			m_taskManager.RemoveAll();
			FinishSound();
			
			base.OnDestroy();
		}

		/// <summary>
		/// サウンド再生
		/// </summary>
		protected virtual bool PlaySound()
		{
			return PlaySound(-1);
		}
		
		/// <summary>
		/// サウンドを再生
		/// </summary>
		/// <param name="fadeInTime">フェードイン時間</param>
		/// <returns>
		/// サウンド再生に成功した場合:true
		/// 失敗した場合:false
		/// </returns>
		protected virtual bool PlaySound(int fadeInTime)
		{
			SoundEngine sound = BomGameEngine.GetInstance().GetSoundEngine();
			if (sound != null) {
				// Negative means use the stored value: PlaySound(500) fades 500, PlaySound(-1)
				// with fadeInTime 200 fades 200. With the default -1 stored, -1 reaches the
				// engine.
				if (fadeInTime < 0) {
					fadeInTime = m_mainSoundData.fadeInTime;
				}
					
				sound.Play(m_mainSoundData.label, fadeInTime, 0);
				return true;
			}
				
			return false;
		}

		/// <summary>
		/// サウンド停止
		/// </summary>
		protected virtual void StopSound()
		{
			StopSound(-1);
		}
		
		/// <summary>
		/// サウンドを停止
		/// </summary>
		/// <param name="fadeOutTime">フェードアウト時間</param>
		protected virtual void StopSound(int fadeOutTime)
		{
			// OnDestroy reaches here through FinishSound, so with no engine instance nothing is
			// stopped.
			if (BomGameEngine.GetInstance() == null) {
				return;
			}
			
			SoundEngine sound = BomGameEngine.GetInstance().GetSoundEngine();
			if (sound != null) {
				if (fadeOutTime < 0) {
					fadeOutTime = m_mainSoundData.fadeOutTime;
				}
					
				// Stops whatever label is current, so after SetMainSound the new label is the one
				// stopped.
				sound.Stop(m_mainSoundData.label, fadeOutTime);
			}
		}

		/// <summary>
		/// サウンドを一時停止
		/// </summary>
		/// <param name="fadeOutTime">フェードアウト時間</param>
		protected virtual void OnPauseSound(int fadeOutTime)
		{
			if (BomGameEngine.GetInstance() == null) {
				return;
			}
			
			SoundEngine sound = BomGameEngine.GetInstance().GetSoundEngine();
			if (sound != null) {
				// The fade time goes to the engine as given; negatives are not replaced by the
				// stored value.
				sound.OnPause(m_mainSoundData.label, fadeOutTime);
			}
		}
		
		/// <summary>
		/// サウンドを再開
		/// </summary>
		/// <param name="fadeInTime">フェードイン時間</param>
		protected virtual void OffPauseSound(int fadeInTime)
		{
			if (BomGameEngine.GetInstance() == null) {
				return;
			}
			
			SoundEngine sound = BomGameEngine.GetInstance().GetSoundEngine();
			if (sound != null) {
				sound.OffPause(m_mainSoundData.label, fadeInTime);
			}
		}

		/// <summary>
		/// サウンド破棄
		/// </summary>
		protected virtual void FinishSound()
		{
			StopSound();
		}

		/// <summary>
		/// 自動再生か返す
		/// </summary>
		/// <returns>自動再生の場合true</returns>
		protected bool IsAutoPlay()
		{
			return m_autoPlay;
		}
		
		/// <summary>
		/// メインサウンドフェード時間を設定
		/// </summary>
		/// <param name="fadeIn">フェードイン</param>
		/// <param name="fadeOut">フェードアウト</param>
		public void SetMainSoundFeedTime(int fadeIn, int fadeOut)
		{
			m_mainSoundData.fadeInTime = fadeIn;
			m_mainSoundData.fadeOutTime = fadeOut;
		}
		
		/// <summary>
		/// メインサウンドフェードイン時間を設定
		/// </summary>
		/// <param name="fadeIn">フェードイン</param>
		public void SetMainSoundFeedInTime(int fadeIn)
		{
			m_mainSoundData.fadeInTime = fadeIn;
		}
		
		/// <summary>
		/// メインサウンドフェードアウト時間を設定
		/// </summary>
		/// <param name="fadeOut">フェードアウト</param>
		public void SetMainSoundFeedOutTime(int fadeOut)
		{
			m_mainSoundData.fadeOutTime = fadeOut;
		}

		/// <summary>
		/// メインサウンドラベルを設定
		/// </summary>
		/// <param name="label">メインサウンド</param>
		/// <remarks>Resourcesにインスタンスがない場合は再生しない</remarks>
		public void SetMainSound(string label)
		{
			// Takes effect on the next play or stop; a sound already playing under the old label
			// is not stopped.
			m_mainSoundData.label = label;
		}

		/// <summary>
		/// メインサウンドラベルを取得
		/// </summary>
		/// <returns>メインサウンドラベル</returns>
		public string GetMainSound()
		{
			return m_mainSoundData.label;
		}

		/// <summary>
		/// 構築
		/// </summary>
		/// <param name="type">ユニットSubType</param>
		protected override void Construct(BomType.UNIT_TYPE type)
		{
			if (type == BomType.UNIT_TYPE.CORE) {
				// 互換性　SubType自動変換　※ユニットのインスペクター設定別物を使っているのは防げないが新規作成から新しいものを使ってくれれば問題ない
				type = BomType.UNIT_TYPE.SOUND;
			}

			base.Construct(type);
		}

		/// <summary>
		/// 再生完了待ち
		/// </summary>
		/// <remarks>サウンドインスタンス リソース不存在チェック SE存在チェック</remarks>
		private bool Task_Play(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			BomGameEngine inst = BomGameEngine.GetInstance();
			if (inst == null) {
				// False keeps the task waiting: first until the engine exists, then until
				// playDelay seconds pass, then until the sound system is active.
				return false;
			}
			
			if (tParam != null) {
				// The parameter must be a boxed float, as Start supplies.
				float playDelay = (float)tParam;
				if (fExecSec < playDelay) {
					return false;
				}
			}
			
			// 再生要求
			SoundEngine sound = BomGameEngine.GetInstance().GetSoundEngine();
			if (!sound.IsSystemActive()) {
				return false;
			}

			// -1 uses the stored fade-in time.
			PlaySound(-1);

			return true;
		}
	}
}
