/*
 * Counts game time against a limit by wrapping a Timewatch, and can add time gradually through a
 * task slot. Update advances the watch and then runs the task slots in enum order.
 * AddTimerAnimation queues a task that spreads the added amount over half a second. Remaining time
 * and elapsed ratio come from the watch time and m_timeLimit, clamped at zero and one
 * respectively.
 */
using UnityEngine;
using LORBERIA;

namespace Bom {
	public class GameTimer : ObjectBase
	{
		private enum TASK_TYPE{
			SYSTEM = 0,						// システム
			ANIMATION,						// アニメーション

			MAX_NUM
		}

		private TaskManager m_taskManager = new TaskManager( 10,50,1000);
			
		private Timewatch m_timeWatch = new Timewatch();
		/// <summary>
		/// Seconds, 100 until SetTimeLimit replaces it.
		/// </summary>
		private float m_timeLimit = 100;	// 時間制限 秒
		
		/**
		 * 残り時間で鳴らすSE
		 */
		private struct TimeSound{
			public float remainingTime;
			public System.String label;

			public TimeSound(float time,System.String labelName){
				remainingTime = time;
				label = labelName;
			}
		}
		public GameTimer(){}
		void Start(){}
		/**
		 * 更新処理
		 */
		void Update (){
			m_timeWatch.UpdateSystem ();
			for(int i=0, Max=(int)TASK_TYPE.MAX_NUM; i<Max; ++i){
				m_taskManager.Execute (i);
			}
		}
		/**
		 * タイマースタート
		 */
		public void StartTimer(){
			m_timeWatch.Start ();
		}
		/**
		 * タイマーストップ
		 */
		public void StopTimer(){
			m_timeWatch.Stop ();
		}
		/**
		 * タイマーリセット
		 */
		public void ResetTimer(){
			m_timeWatch.Reset ();
		}
		/**
		 * タイマーリセット(指定時間)
		 */
		public void ResetTimer(float resetTime){
			m_timeWatch.Reset (resetTime);
		}

		/**
		 * タイマートータルの時間のリセット
		 */
		public void ResetTotalTime(){
			m_timeWatch.ResetTotalTime ();
		}
		/**
		 * タイマー加算
		 */
		public void AddTimer(float time){
			m_timeWatch.AddTime (time);
		}
		/**
		 * 加算アニメーション
		 */
		public void AddTimerAnimation(float time){
			m_taskManager.Add ((int)TASK_TYPE.ANIMATION, Task_AddTimerAnimation, time);
		}
		/**
		 * 現時刻の取得
		 */
		public double GetNowTime(){
			return m_timeWatch.GetTime ();
		}
		/**
		 * 現時刻の取得(ミリ秒)
		 */
		public double GetNowTimeInMilliseconds(){
			return this.GetNowTime () * 1000;
		}
		/**
		 * 制限時間の経過割合の取得
		 */
		public float GetNowTimeRatio(){
			// Example: with a limit of 100, 25 seconds gives 0.25, and 130 seconds clamps to 1.
			float time = (float)m_timeWatch.GetTime () / m_timeLimit;
			return 1 < time ? 1 : time;
		}
		/**
		 * 制限時間を設定
		 */
		public void SetTimeLimit(float timeLimit){
			m_timeLimit = timeLimit;
		}
		/**
		 * 制限時間を取得
		 */
		public float GetTimeLimit(){
			return m_timeLimit;
		}
		/**
		 * 制限時間が経過したか
		 */
		public bool IsTimeLimit(){
			// True from the moment elapsed time equals the limit, e.g. 100 of 100.
			return m_timeLimit <= (float)this.GetNowTime ();
		}
		/**
		 * 残り時間の取得
		 */
		public float GetRemainingTime(){
			// Example: with a limit of 100, 130 seconds gives -30, which is returned as 0.
			float time = m_timeLimit - (float)this.GetNowTime ();
			return 0 < time ? time : 0;
		}
		/**
		 * 前回の時刻からの差分の時間を返す
		 */
		public float GetDeltaTime(){
			return m_timeWatch.GetDeltaTime ();
		}

		/**
		 * トータルの経過時間
		 */
		public float GetTotalTime(){
			return m_timeWatch.GetTotalTime ();
		}

		/**
		 * 加算アニメーション
		 */
		private bool Task_AddTimerAnimation( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam){
			if (tParam == null) {
				return true;
			}
			float addTime = (float)tParam;
			// Local data holds the elapsed seconds seen on the previous run, starting from 0.
			if (nExecNum == 1) {
				m_taskManager.SetLocalData (tThis, 0f);
			}

			const float ANIMATION_TIME = 0.5f;
			float time = fExecSec;
			if (ANIMATION_TIME <= time) {
				time = ANIMATION_TIME;
			}
			// Each run adds the share of addTime matching the time since the last run, with
			// elapsed time capped at 0.5. Example: addTime 10 with runs at 0.2 and 0.6 seconds
			// adds 0.2/0.5 × 10 = 4, then (0.5 − 0.2)/0.5 × 10 = 6, for a total of 10.
			float deltaTime = time - (float)m_taskManager.GetLocalData (tThis);

			float deltaTimeRate = deltaTime / ANIMATION_TIME;

			float add = deltaTimeRate * addTime;
			m_timeWatch.AddTime (add);

			// 時間変更
			m_taskManager.SetLocalData(tThis, fExecSec);

			// Returns true once half a second has passed, after the final share has been added.
			if (ANIMATION_TIME <= fExecSec) {
				return true;
			}
			return false;
		}
	}
}
